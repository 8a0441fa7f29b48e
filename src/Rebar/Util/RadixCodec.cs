using System;

namespace Rebar.Util
{
	/// <summary>
	/// The scheme shared by Ascii85 and Base116: each group of bytes, read as a big-endian number,
	/// is written as a fixed count of base-N digits, most significant first. A last group of n
	/// bytes is padded with zero bytes and only its first n + 1 digits are written; decoding pads
	/// those with the highest digit and keeps the first n bytes.
	/// </summary>
	internal sealed class RadixCodec
	{
		private readonly string alphabet;
		private readonly int bytesPerGroup;
		private readonly int charsPerGroup;
		private readonly int[] digitOf = new int[char.MaxValue + 1];
		private readonly ulong maxGroupValue;

		public RadixCodec(string alphabet, int bytesPerGroup, int charsPerGroup)
		{
			this.alphabet = alphabet;
			this.bytesPerGroup = bytesPerGroup;
			this.charsPerGroup = charsPerGroup;
			maxGroupValue = bytesPerGroup == 8 ? ulong.MaxValue : (1UL << (8 * bytesPerGroup)) - 1;
			for (int i = 0; i < digitOf.Length; i++)
				digitOf[i] = -1;
			for (int i = 0; i < alphabet.Length; i++)
				digitOf[alphabet[i]] = i;
		}

		public int EncodedLength(int byteCount)
		{
			int rest = byteCount % bytesPerGroup;
			return byteCount / bytesPerGroup * charsPerGroup + (rest > 0 ? rest + 1 : 0);
		}

		/// <summary>
		/// Encodes count bytes of data from offset into output from outputOffset on. output is
		/// replaced by a new array of exactly outputOffset plus the encoded length, keeping its
		/// first outputOffset characters, unless it already has that length.
		/// </summary>
		public void Encode(byte[] data, int offset, int count, ref char[] output, int outputOffset)
		{
			int length = outputOffset + EncodedLength(count);
			if (output == null || output.Length != length)
			{
				var resized = new char[length];
				if (output != null)
					Array.Copy(output, resized, Math.Min(outputOffset, output.Length));
				output = resized;
			}
			uint radix = (uint)alphabet.Length;
			var digits = new char[charsPerGroup];
			int pos = outputOffset;
			for (int start = 0; start < count; start += bytesPerGroup)
			{
				int n = Math.Min(bytesPerGroup, count - start);
				ulong value = 0;
				for (int i = 0; i < bytesPerGroup; i++)
					value = (value << 8) | (i < n ? data[offset + start + i] : (byte)0);
				for (int i = charsPerGroup - 1; i >= 0; i--)
				{
					digits[i] = alphabet[(int)(value % radix)];
					value /= radix;
				}
				int written = n == bytesPerGroup ? charsPerGroup : n + 1;
				Array.Copy(digits, 0, output, pos, written);
				pos += written;
			}
		}

		/// <summary>Decodes text from position pos to its end. Throws FormatException on bad input.</summary>
		public byte[] Decode(string text, int pos)
		{
			int charCount = text.Length - pos;
			int rest = charCount % charsPerGroup;
			if (rest == 1)
				throw new FormatException("Truncated encoded data.");
			var result = new byte[charCount / charsPerGroup * bytesPerGroup + (rest > 0 ? rest - 1 : 0)];
			ulong radix = (ulong)alphabet.Length;
			int outPos = 0;
			for (int start = pos; start < text.Length; start += charsPerGroup)
			{
				int k = Math.Min(charsPerGroup, text.Length - start);
				ulong value = 0;
				for (int i = 0; i < charsPerGroup; i++)
				{
					int digit = alphabet.Length - 1;
					if (i < k)
					{
						digit = digitOf[text[start + i]];
						if (digit < 0)
							throw new FormatException("Invalid character '" + text[start + i] + "' at " + (start + i) + ".");
					}
					value = value * radix + (ulong)digit;
				}
				if (value > maxGroupValue)
					throw new FormatException("Encoded group out of range at " + start + ".");
				int n = k == charsPerGroup ? bytesPerGroup : k - 1;
				for (int i = 0; i < n; i++)
					result[outPos++] = (byte)(value >> (8 * (bytesPerGroup - 1 - i)));
			}
			return result;
		}
	}
}
