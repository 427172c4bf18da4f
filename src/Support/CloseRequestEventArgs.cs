namespace Support {

/// <summary>
/// Why the drop-down must close. A close because focus left the popup does not validate the value.
/// </summary>
internal class CloseRequestEventArgs : System.EventArgs {
	internal CloseRequestEventArgs(bool reasonLostFocus, System.Windows.Forms.Control wndTakingFocus) : this(!reasonLostFocus) {}
	internal CloseRequestEventArgs(bool toBeValidated) {
		ValidateValue = toBeValidated;
	}
	// True when the content's value is written back to the pack.
	public bool ValidateValue { get; }
}
}
