namespace Support {

/// <summary>
/// PollLoop reuses one instance, so fields keep their last values between polls.
/// </summary>
internal class PollEventArgs : System.EventArgs {
	internal System.Exception Exception;
	// Last status.
	internal PollStatus StatusCode;
	// Last start date/time.
	internal System.DateTime StartTime;
	// Last check date/time.
	internal System.DateTime EndTime;
	internal PollEventArgs() : base() {}
	// Last poll status.
	public PollStatus Status {
		get {
			return StatusCode;
		}
	}
	// Last poll exception, set when the poll failed.
	public System.Exception Error {
		get {
			return Exception;
		}
	}
}
}
