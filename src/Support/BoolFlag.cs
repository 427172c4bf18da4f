namespace Support {

/// <summary>
/// Base of the key blobs: the flag records whether the private parts are present.
/// </summary>
internal class BoolFlag : ControlUtils.NullableBoolean {
	internal BoolFlag(bool isPrivate) : base(isPrivate) {}
}
}
