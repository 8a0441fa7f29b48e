namespace Rebar.Util
{
	/// <summary>
	/// Ascii85 text encoding: 4 bytes become 5 characters from '!' to 'u'; a last group of n
	/// bytes becomes n + 1 characters.
	/// </summary>
	public static class Ascii85
	{
		private static readonly RadixCodec codec = new RadixCodec(MakeAlphabet(), 4, 5);

		private static string MakeAlphabet()
		{
			var chars = new char[85];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)('!' + i);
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
