namespace Rebar.Util
{
	/// <summary>
	/// A denser text encoding than Ascii85: 6 bytes become 7 characters of a 116-character
	/// alphabet (116 is the smallest base with 116^7 &gt;= 2^48), the printable ASCII characters
	/// '!' to '~' followed by 'À' to 'Õ'. A last group of n bytes becomes n + 1 characters.
	/// </summary>
	public static class Base116
	{
		private static readonly RadixCodec codec = new RadixCodec(MakeAlphabet(), 6, 7);

		private static string MakeAlphabet()
		{
			var chars = new char[116];
			for (int i = 0; i < 94; i++)
				chars[i] = (char)('!' + i);
			for (int i = 94; i < chars.Length; i++)
				chars[i] = (char)('\u00C0' + i - 94);
			return new string(chars);
		}

		/// <summary>
		/// Writes the encoding of count bytes of data from offset into output, starting at
		/// outputOffset; output becomes an array of exactly outputOffset plus the encoded length,
		/// so the caller can fill a header in front.
		/// </summary>
		public static void Encode(byte[] data, int offset, int count, ref char[] output, int outputOffset)
		{
			codec.Encode(data, offset, count, ref output, outputOffset);
		}

		/// <summary>Decodes text from position pos to the end. Throws FormatException on bad input.</summary>
		public static byte[] Decode(string text, int pos)
		{
			return codec.Decode(text, pos);
		}
	}
}
