namespace Support {

/// <summary>
/// A generated key pair: First is the public key blob, Second the private one.
/// </summary>
internal class FlagPair : ControlUtils.ObjectPair {
	internal FlagPair(BoolFlag publicKey, BoolFlag privateKey) : base(publicKey, privateKey) {}
}
}
