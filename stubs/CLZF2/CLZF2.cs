// Stand-in for the CLZF2 compressor (a C# LZF port): working replacement that hands on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes) {
		if (inputBytes == null) {
			return null;
		}
		var output = new MemoryStream();
		using (var z = new ZLibStream(output, CompressionLevel.Optimal)) {
			z.Write(inputBytes, 0, inputBytes.Length);
		}
		return output.ToArray();
	}

	// Null when the bytes are not a compressed block (the zlib header and checksum tell).
	public static byte[] Decompress(byte[] inputBytes) {
		if (inputBytes == null || inputBytes.Length == 0) {
			return null;
		}
		try {
			var output = new MemoryStream();
			using (var z = new ZLibStream(new MemoryStream(inputBytes), CompressionMode.Decompress)) {
				z.CopyTo(output);
			}
			return output.ToArray();
		}
		catch (InvalidDataException) {
			return null;
		}
	}
}
