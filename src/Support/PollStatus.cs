namespace Support {

/// <summary>
/// Outcome of one poll of PollingCache.
/// </summary>
internal enum PollStatus {
	Success,
	Error,
}
}
