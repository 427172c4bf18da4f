namespace Support {

/// <summary>
/// Reads a merged resource's bytes as they are stored. This build embeds nothing, so nothing is decoded.
/// </summary>
internal static class ResourceDecompressor {
	internal static byte[] DecodeResource(System.IO.Stream stream) {
		using (System.IO.MemoryStream buffer = new System.IO.MemoryStream()) {
			stream.CopyTo(buffer);
			return buffer.ToArray();
		}
	}
}
}
