namespace Support {

/// <summary>
/// Byte and text helpers of the licence code: the base32 text form of short (64-bit) keys, grouped
/// with a separator, and a bounds-safe range comparison.
/// </summary>
internal static class CodecHelper {
	private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

	internal static bool IsNullOrEmpty(string value) {
		return value == null || value.Length == 0;
	}

	// False, not an exception, when either range lies outside its array.
	internal static bool CompareBytes(byte[] a, int aOffset, byte[] b, int bOffset, int count) {
		if (a == null || b == null || aOffset < 0 || bOffset < 0 || count < 0) return false;
		if (aOffset + count > a.Length || bOffset + count > b.Length) return false;
		for (int i = 0; i < count; i++) {
			if (a[aOffset + i] != b[bOffset + i]) return false;
		}
		return true;
	}

	// Base32 (RFC 4648) without padding.
	internal static string EncodeBytes(byte[] data) {
		System.Text.StringBuilder text = new System.Text.StringBuilder((data.Length * 8 + 4) / 5);
		int buffer = 0;
		int bits = 0;
		foreach (byte b in data) {
			buffer = (buffer << 8) | b;
			bits += 8;
			while (bits >= 5) {
				bits -= 5;
				text.Append(Alphabet[(buffer >> bits) & 31]);
			}
		}
		if (bits > 0) text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
		return text.ToString();
	}

	// The inverse of EncodeBytes after InsertSeparator; any character outside the alphabet throws
	// FormatException.
	internal static byte[] DecodeKey(string key) {
		string separator = StringTable.GetString(6715);
		if (!IsNullOrEmpty(separator)) key = key.Replace(separator, string.Empty);
		byte[] data = new byte[key.Length * 5 / 8];
		int buffer = 0;
		int bits = 0;
		int index = 0;
		foreach (char c in key) {
			int value = Alphabet.IndexOf(c);
			if (value < 0) throw new System.FormatException();
			buffer = (buffer << 5) | value;
			bits += 5;
			if (bits >= 8) {
				bits -= 8;
				data[index++] = (byte)(buffer >> bits);
			}
		}
		return data;
	}

	// Puts the separator between groups of the given number of characters.
	internal static string InsertSeparator(string text, string separator, int every) {
		if (IsNullOrEmpty(separator)) return text;
		System.Text.StringBuilder result = new System.Text.StringBuilder(text);
		for (int i = every * ((text.Length - 1) / every); i > 0; i -= every) {
			result.Insert(i, separator);
		}
		return result.ToString();
	}
}
}
