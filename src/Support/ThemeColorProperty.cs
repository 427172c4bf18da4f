namespace Support
{
    /// <summary>
    /// Colour property ids (TMT_*) of VisualStyleHelper.GetColor.
    /// </summary>
    internal enum ThemeColorProperty
    {
    }
}
