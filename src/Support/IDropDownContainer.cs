namespace Support {

/// <summary>
/// Receives the messages caught by ControlMessageHook; returning true swallows the message.
/// </summary>
internal interface IDropDownContainer {
	bool OnMessageHooked(System.Windows.Forms.Control control, uint message, System.IntPtr wParam, System.IntPtr lParam);
}
}
