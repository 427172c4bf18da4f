namespace Support {
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RenbeTra.SmartFieldPackEditor;
using RenbeTra.SmartFieldPackEditor.LatitudeLongitude;

internal partial class PollingCache {

public bool IsAvailable {
	get {
		bool loaded = EnsureLoaded();
		return (Flags & StateFlags.Available) != 0;
	}
	set {
		// All setters require IsReady and throw InvalidOperationException otherwise.
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		if (value) {
			Flags |= StateFlags.Available;
		} else {
			Flags &= ~StateFlags.Available;
		}
	}
}
[ComVisibleAttribute (false) ]
public bool IsRefreshing {
	get {
		EnsureLoaded();
		return (Flags & StateFlags.Refreshing) != 0;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		if (value) {
			Flags |= StateFlags.Refreshing;
		} else {
			Flags &= ~StateFlags.Refreshing;
		}
	}
}

// Stores a value under the given key.
public void SetValue(string key, string value) {
	if (key == null) {
		throw new System.ArgumentNullException(StringTable.GetString(9352));
	}
	// Values are saved at once.
	State.Values[key] = value;
	State.Save();
}
// Gets the value stored under the given key.
public bool TryGetValue(string key, out string value) {
	if (key == null) {
		throw new System.ArgumentNullException(StringTable.GetString(9352));
	}
	value = null;
	if (State.Values.ContainsKey(key)) {
		value = (State.Values[key] as string);
		return true;
	}
	return false;
}
// Removes the value stored under the given key.
public void RemoveValue(string key) {
	if (key == null) {
		throw new System.ArgumentNullException(StringTable.GetString(9352));
	}
	State.Values.Remove(key);
	State.Save();
}
// Removes all stored values.
public void ClearValues() {
	State.Values.Clear();
	State.Save();
}

public event PollEventHandler Polled {
	[MethodImpl(MethodImplOptions.Synchronized)]
	add {
		pollHandler += value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	remove {
		pollHandler -= value;
	}
}
internal void OnPolled(PollEventArgs e) {
	if (pollHandler != null) pollHandler(this, e);
}

// Polling period in minutes. Should not exceed 35790.
public int PollInterval {
	get {
		EnsureLoaded();
		return IntervalMinutes;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		// Larger values would overflow the millisecond period computed in PollLoop.
		if (value > 35790) {
			throw new System.ArgumentOutOfRangeException(StringTable.GetString(9359), StringTable.GetString(9370));
		}
		IntervalMinutes = value;
		// Zero turns polling off by clearing the Active flag.
		if (IntervalMinutes == 0) {
			Flags &= ~StateFlags.Active;
		} else {
			Flags |= StateFlags.Active;
		}
	}
}
public bool IsActive {
	get {
		bool loaded = EnsureLoaded();
		return (Flags & StateFlags.Active) != 0;
	}
}
private void StopWorker() {
	if (stopSignal != null) {
		bool signaled = stopSignal.Set();
		// Joining before nulling keeps the loop from reading a null stopSignal while it is still
		// running.
		workerThread.Join();
		stopSignal.Close();
		stopSignal = null;
		workerThread = null;
	}
}
private void PollLoop() {
	// Create the event args dedicated for this task.
	PollEventArgs args = new PollEventArgs( );
	int period;
	// Poll period in minutes transformed to milliseconds. Subtract up to its 10%.
	period = IntervalMinutes * 1000;
	period *= 60;
	Random random = new Random(System.DateTime.Now.Millisecond);
	// The wait falls in [period − jitter, period). For 10 minutes: period 600000 ms, jitter 60000,
	// so each wait is 540000 to 599999 ms.
	int jitter = period / 10;

	// Last start time.
	args.StartTime = System.DateTime.Now;
	// Last checked time.
	args.EndTime = System.DateTime.Now;
	// Last poll status.
	PollStatus lastStatus = PollStatus.Success;
	while (true) {
		try {
			// How many milliseconds to wait until the next poll.
			int wait = period + random.Next(-jitter, 0);
			// Wait for either the stop event (returns true) or until the period expires.
			if (stopSignal.WaitOne(wait, false)) {
				// If stop was requested, break out of the cycle.
				break;
			}
			// Attempt to refresh.
			if (!RefreshContent()) {
				// If the refresh failed, throw.
				throw new System.Exception(StringTable.GetString(9489));
			}
			// Clear the exception upon success.
			args.Exception = null;
			args.StatusCode = PollStatus.Success;
			args.EndTime = System.DateTime.Now;
		} catch (System.Exception ex) {
			// The refresh failed.
			args.Exception = ex;
			// Set the appropriate reason.
			args.StatusCode = PollStatus.Error;
			// On failure StartTime is stamped and EndTime keeps the last success time.
			args.StartTime = System.DateTime.Now;
		}

		// If some info changed, fire the event.
		try {
			// Every success is reported, but an error is reported only when the status changes, so
			// repeated failures raise one event.
			if (lastStatus != args.StatusCode || args.StatusCode == PollStatus.Success) {
				lastStatus = args.StatusCode;
				// The same args instance is passed on every poll, so handlers see its fields
				// overwritten by later polls.
				OnPolled(args);
			}
		} catch {
			// It is pretty bad to let exception go into the thread exit.
		}
	}
}

public bool AutoRefresh {
	get {
		bool loaded = EnsureLoaded();
		return (Config & ConfigFlags.AutoRefresh) != 0;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		if (value) {
			Config |= ConfigFlags.AutoRefresh;
		} else {
			Config &= ~ConfigFlags.AutoRefresh;
		}
	}
}
private void StopMonitor(bool waitForExit) {
	if (wakeSignal != null) {
		bool signaled = wakeSignal.Set();
		if (waitForExit) {
			monitorThread.Join();
		}
		wakeSignal.Close();
		wakeSignal = null;
		monitorThread = null;
	}
}
internal void OnElapsed() {
	if (changedHandler != null) {
		changedHandler(this, System.EventArgs.Empty);
	}
}

public event System.EventHandler Elapsed {
	[MethodImpl(MethodImplOptions.Synchronized)]
	add {
		changedHandler += value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	remove {
		changedHandler -= value;
	}
}
private void WaitForDeadline() {
	while (true) {
		try {
			int timeout;
			// Check at least once a minute.
			timeout = 1000;
			timeout *= 60;
			if (IsDeadlinePassed()) {
				// The deadline has passed. Break out.
				StopMonitor(false);
				ExpireContent();
				OnElapsed();
				break;
			} else {
				TimeSpan remaining = this.deadline - System.DateTime.Now;
				// Waits at most one minute, or less when the deadline is sooner, so expiry is
				// noticed promptly.
				if (remaining.TotalMilliseconds < timeout) {
					timeout = (int)remaining.TotalMilliseconds;
				}
			}

			if (wakeSignal.WaitOne(timeout, false)) {
				// Stop was requested. Break out, thread will terminate.
				break;
			}
		} catch (System.Exception) {
		}
	}
}

public System.DateTime Deadline {
	get {
		bool loaded = EnsureLoaded();
		return deadline;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		deadline = value;
		// DateTime.MaxValue means no deadline.
		if (deadline < System.DateTime.MaxValue) {
			Config |= ConfigFlags.HasDeadline;
		} else {
			Config &= ~ConfigFlags.HasDeadline;
		}
	}
}
public bool HasDeadline {
	get {
		bool loaded = EnsureLoaded();
		return (Config & ConfigFlags.HasDeadline) != 0;
	}
}
internal bool IsDeadlinePassed() {
	return Deadline < System.DateTime.Now;
}

public byte[] Content {
	get {
		bool loaded = EnsureLoaded();
		return ContentBytes;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		// An empty array is stored as null, so HasContent is false for both null and empty input.
		if (value == null || value.Length == 0) {
			ContentBytes = null;
			Config &= ~ConfigFlags.HasContent;
		} else {
			ContentBytes = value;
			Config |= ConfigFlags.HasContent;
		}
	}
}

public string ContentBase64 {
	get {
		bool loaded = EnsureLoaded();
		if (HasContent) {
			return System.Convert.ToBase64String(ContentBytes);
		}
		return string.Empty;
	}
	set {
		if (!IsReady) {
			throw new System.InvalidOperationException(StringTable.GetString(7251));
		}
		// Unlike Content, null or empty leaves the current content as it is; invalid Base64 throws
		// FormatException.
		if (value == null || value.Length == 0) {
			return;
		}
		byte[] bytes = System.Convert.FromBase64String(value);
		Content = bytes;
	}
}
public bool HasContent {
	get {
		bool loaded = EnsureLoaded();
		return (Config & ConfigFlags.HasContent) != 0;
	}
}

/// <summary>
/// Returns true only when the read bytes have the same length and match the stored bytes; any
/// exception gives false.
/// </summary>
public virtual bool ContentChanged() {
	try {
		byte[] current = ReadContent();
		if (this.ContentBytes.Length != current.Length) {
			return false;
		}
		
		for (int i = 0; i < this.ContentBytes.Length; i++) {
			if (current[i] != this.ContentBytes[i]) {
				return false;
			}
		}
		return true;
	} catch (Exception) {
		return false;
	}
}
} // PollingCache
} // namespace
