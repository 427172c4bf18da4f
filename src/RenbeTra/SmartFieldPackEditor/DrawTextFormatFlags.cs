namespace RenbeTra.SmartFieldPackEditor
{
    /// <summary>
    /// The DT_* flags with which a field draws its text through Win32Calls.DrawText.
    /// </summary>
    internal enum DrawTextFormatFlags
    {
        Left = 0x0000,
        Center = 0x0001,
        Right = 0x0002,
        VerticalCenter = 0x0004,
        SingleLine = 0x0020,
        RightToLeft = 0x00020000,
    }
}
