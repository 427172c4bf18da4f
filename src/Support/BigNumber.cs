namespace Support {
using System;
using System.Numerics;
using System.Security.Cryptography;

/// <summary>
/// Immutable big integer for the RSA key generator and the key blobs, over System.Numerics.BigInteger.
/// Byte arrays are big-endian. BitCount is the bit length, which the blobs store as their size.
/// </summary>
internal class BigNumber {
	internal static readonly BigNumber One = new BigNumber(BigInteger.One);
	private static readonly RNGCryptoServiceProvider defaultRandom = new RNGCryptoServiceProvider();
	private readonly BigInteger value;

	private BigNumber(BigInteger value) {
		this.value = value;
	}

	// A sign and an unsigned big-endian magnitude; leading zeros are allowed and all zeros is zero.
	internal BigNumber(int sign, byte[] magnitude) {
		this.value = Math.Sign(sign) * FromMagnitude(magnitude);
	}

	// A random probable prime of exactly bitLength bits.
	internal BigNumber(int bitLength, int certainty, RNGCryptoServiceProvider random) {
		if (bitLength < 2) throw new ArithmeticException();
		byte[] bytes = new byte[(bitLength + 7) / 8];
		int excess = bytes.Length * 8 - bitLength;
		do {
			random.GetBytes(bytes);
			bytes[0] &= (byte)(0xFF >> excess);
			bytes[0] |= (byte)(0x80 >> excess);
			bytes[bytes.Length - 1] |= 1;
			this.value = FromMagnitude(bytes);
		} while (!IsProbablePrime(this.value, certainty, random));
	}

	internal static BigNumber ValueOf(long value) {
		return new BigNumber(new BigInteger(value));
	}

	internal int BitLength {
		get {
			BigInteger magnitude = value.Sign < 0 ? -(value + 1) : value;
			int bits = 0;
			byte[] bytes = magnitude.ToByteArray();
			for (int i = bytes.Length - 1; i >= 0; i--) {
				if (bytes[i] != 0) {
					bits = i * 8;
					for (int b = bytes[i]; b != 0; b >>= 1) bits++;
					break;
				}
			}
			return bits;
		}
	}

	internal int BitCount {
		get { return BitLength; }
	}

	internal BigNumber Mod(BigNumber m) {
		BigInteger result = BigInteger.Remainder(value, m.value);
		return new BigNumber(result.Sign < 0 ? result + m.value : result);
	}

	internal BigNumber Remainder(BigNumber n) {
		return new BigNumber(BigInteger.Remainder(value, n.value));
	}

	internal BigNumber Subtract(BigNumber other) {
		return new BigNumber(value - other.value);
	}

	internal BigNumber Multiply(BigNumber other) {
		return new BigNumber(value * other.value);
	}

	internal BigNumber Gcd(BigNumber other) {
		return new BigNumber(BigInteger.GreatestCommonDivisor(value, other.value));
	}

	internal BigNumber Max(BigNumber other) {
		return CompareTo(other) >= 0 ? this : other;
	}

	internal int CompareTo(BigNumber other) {
		return value.CompareTo(other.value);
	}

	// The inverse modulo m by the extended Euclidean algorithm; ArithmeticException when there is none.
	internal BigNumber ModInverse(BigNumber m) {
		BigInteger a = Mod(m).value, b = m.value;
		BigInteger x0 = BigInteger.One, x1 = BigInteger.Zero;
		while (!b.IsZero) {
			BigInteger q = BigInteger.DivRem(a, b, out BigInteger r);
			a = b;
			b = r;
			BigInteger x = x0 - q * x1;
			x0 = x1;
			x1 = x;
		}
		if (!a.IsOne) throw new ArithmeticException();
		return new BigNumber(x0).Mod(m);
	}

	internal bool IsProbablePrime(int certainty) {
		return IsProbablePrime(value, certainty, defaultRandom);
	}

	// Big-endian two's complement, with a leading zero byte when the top bit would read as a sign.
	internal byte[] ToByteArray() {
		byte[] bytes = value.ToByteArray();
		Array.Reverse(bytes);
		return bytes;
	}

	public override bool Equals(object obj) {
		BigNumber other = obj as BigNumber;
		return other != null && value.Equals(other.value);
	}

	public override int GetHashCode() {
		return value.GetHashCode();
	}

	private static BigInteger FromMagnitude(byte[] magnitude) {
		byte[] littleEndian = new byte[magnitude.Length + 1];
		for (int i = 0; i < magnitude.Length; i++) littleEndian[i] = magnitude[magnitude.Length - 1 - i];
		return new BigInteger(littleEndian);
	}

	// Trial division by small odd numbers, then (certainty + 1) / 2 Miller-Rabin rounds with random bases.
	private static bool IsProbablePrime(BigInteger n, int certainty, RNGCryptoServiceProvider random) {
		if (certainty <= 0) return true;
		n = BigInteger.Abs(n);
		if (n < 4) return n > 1;
		if (n.IsEven) return false;
		for (int d = 3; d < 256; d += 2) {
			if (n == d) return true;
			if ((n % d).IsZero) return false;
		}
		BigInteger nMinusOne = n - 1;
		BigInteger odd = nMinusOne;
		int twos = 0;
		while (odd.IsEven) {
			odd >>= 1;
			twos++;
		}
		byte[] bytes = new byte[n.ToByteArray().Length + 1];
		for (int round = 0; round < (certainty + 1) / 2; round++) {
			random.GetBytes(bytes);
			bytes[bytes.Length - 1] = 0;
			BigInteger x = BigInteger.ModPow(new BigInteger(bytes) % (n - 3) + 2, odd, n);
			if (x.IsOne || x == nMinusOne) continue;
			int s = 1;
			for (; s < twos; s++) {
				x = BigInteger.ModPow(x, 2, n);
				if (x == nMinusOne) break;
			}
			if (s == twos) return false;
		}
		return true;
	}
}
}
