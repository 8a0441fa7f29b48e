// Stand-in for Jon Skeet's MiscUtil (MiscUtil.Conversion.EndianBitConverter, Endianness), written from
// its callers: the base of src/MiscUtil/Conversion/BigEndianBitConverter.cs. Converts values to bytes in
// the byte order of the concrete converter.
using System;

namespace MiscUtil.Conversion
{
	public enum Endianness
	{
		LittleEndian,
		BigEndian
	}

	public abstract class EndianBitConverter
	{
		public abstract bool IsLittleEndian();

		public abstract Endianness Endianness { get; }

		/// <summary>Writes the low <paramref name="bytes"/> bytes of value into buffer at index.</summary>
		protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

		/// <summary>Reads bytesToConvert bytes from buffer at startIndex as one value.</summary>
		protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

		public byte[] GetBytes(short value) { return GetBytes(value, 2); }
		public byte[] GetBytes(ushort value) { return GetBytes(value, 2); }
		public byte[] GetBytes(int value) { return GetBytes(value, 4); }
		public byte[] GetBytes(uint value) { return GetBytes(value, 4); }
		public byte[] GetBytes(long value) { return GetBytes(value, 8); }
		public byte[] GetBytes(ulong value) { return GetBytes(unchecked((long)value), 8); }

		private byte[] GetBytes(long value, int bytes)
		{
			byte[] buffer = new byte[bytes];
			CopyBytesImpl(value, bytes, buffer, 0);
			return buffer;
		}
	}
}
