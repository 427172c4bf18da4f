namespace Support {

/// <summary>
/// Streaming MD5 digest: Update per block, then DoFinal writes the 16-byte digest.
/// </summary>
internal class Md5Hasher {
	private readonly System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();

	internal void Update(byte[] input, int offset, int length) {
		md5.TransformBlock(input, offset, length, null, 0);
	}

	// Returns the number of bytes written; the hasher starts over afterwards.
	internal int DoFinal(byte[] output, int offset) {
		md5.TransformFinalBlock(new byte[0], 0, 0);
		byte[] hash = md5.Hash;
		hash.CopyTo(output, offset);
		md5.Initialize();
		return hash.Length;
	}
}
}
