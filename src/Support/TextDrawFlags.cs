namespace Support
{
    /// <summary>
    /// DT_* text format flags of VisualStyleHelper.DrawText (DrawThemeText).
    /// </summary>
    internal enum TextDrawFlags
    {
    }
}
