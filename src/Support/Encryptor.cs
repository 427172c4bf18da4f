namespace Support {
using System.Numerics;

/// <summary>
/// Raw RSA (no padding) with the key blobs: the first two blocks of a public or a private blob are the
/// modulus and the exponent that key applies.
/// </summary>
internal static class Encryptor {
	// Signs with a private blob; the result is left-padded to the modulus length.
	internal static byte[] Encrypt(byte[] data, byte[] privateKey) {
		PublicKeyBlob key = PublicKeyBlob.ParsePublicKey(privateKey);
		BigInteger modulus = ToInteger(key.Modulus.ToByteArray());
		BigInteger value = ToInteger(data);
		if (value >= modulus) throw new System.ArgumentOutOfRangeException(nameof(data));
		byte[] result = ToBytes(BigInteger.ModPow(value, ToInteger(key.Exponent.ToByteArray()), modulus));
		byte[] padded = new byte[(key.Modulus.BitLength + 7) / 8];
		result.CopyTo(padded, padded.Length - result.Length);
		return padded;
	}

	// Recovers the signed value with a public blob, as unsigned big-endian bytes without leading zeros.
	internal static byte[] Decrypt(byte[] data, byte[] publicKey) {
		PublicKeyBlob key = PublicKeyBlob.ParsePublicKey(publicKey);
		BigInteger modulus = ToInteger(key.Modulus.ToByteArray());
		return ToBytes(BigInteger.ModPow(ToInteger(data), ToInteger(key.Exponent.ToByteArray()), modulus));
	}

	private static BigInteger ToInteger(byte[] bigEndian) {
		byte[] littleEndian = new byte[bigEndian.Length + 1];
		for (int i = 0; i < bigEndian.Length; i++) littleEndian[i] = bigEndian[bigEndian.Length - 1 - i];
		return new BigInteger(littleEndian);
	}

	private static byte[] ToBytes(BigInteger value) {
		byte[] littleEndian = value.ToByteArray();
		int length = littleEndian.Length;
		while (length > 0 && littleEndian[length - 1] == 0) length--;
		byte[] bigEndian = new byte[length];
		for (int i = 0; i < length; i++) bigEndian[i] = littleEndian[length - 1 - i];
		return bigEndian;
	}
}
}
