namespace Support
{
    /// <summary>
    /// Options of DrawThemeBackgroundEx (the DTBG_* flags).
    /// </summary>
    [System.Flags]
    internal enum DrawFlags
    {
        DTBG_OMITBORDER = 0x0004,
    }
}
