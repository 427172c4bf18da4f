namespace Support
{
    /// <summary>
    /// File name property ids (TMT_*) of VisualStyleHelper.GetFilename.
    /// </summary>
    internal enum ThemeStringProperty
    {
    }
}
