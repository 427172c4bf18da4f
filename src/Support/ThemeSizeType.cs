namespace Support
{
    /// <summary>
    /// Size kind (THEMESIZE) of VisualStyleHelper.GetPartSize.
    /// </summary>
    internal enum ThemeSizeType
    {
    }
}
