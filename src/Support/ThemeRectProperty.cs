namespace Support
{
    /// <summary>
    /// Margin property ids (TMT_*) of VisualStyleHelper.GetMarginRectangle.
    /// </summary>
    internal enum ThemeRectProperty
    {
    }
}
