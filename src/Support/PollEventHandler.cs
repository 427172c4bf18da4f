namespace Support {

/// <summary>
/// Handler of PollingCache.Polled.
/// </summary>
internal delegate void PollEventHandler(object sender, PollEventArgs e);
}
