/*
 * Supplies big-endian order for the shared converter: values are written with the most significant
 * byte first and read back by shifting each byte in from the right.
 */
using System;

namespace MiscUtil.Conversion
{
	/// <summary>
	/// Equivalent of System.BitConverter, but with either endianness.
	/// </summary>
	public sealed class BigEndianBitConverter : EndianBitConverter
	{
		#region implementation rest of abstract members
		public BigEndianBitConverter()
		{
		}
		
		public sealed override bool IsLittleEndian()
		{
			return false;
		}
		
		public sealed override Endianness Endianness
		{
			get { return Endianness.BigEndian; }
		}

		protected override void CopyBytesImpl (long value, int bytes, byte[] buffer, int index)
		{
			int endOffset = index+bytes-1;
			for (int i=0; i < bytes; i++)
			{
				// Fills from the last slot backwards: value 0x0102 with bytes=2 at index 0 writes
				// buffer[1]=0x02, then buffer[0]=0x01.
				buffer[endOffset-i] = (byte)(value&0xff);
				value = value >> 8;
			}
		}
		
		protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
		{
			long ret = 0;
			for (int i=0; i < bytesToConvert; i++)
			{
				ret = unchecked((ret << 8) | buffer[startIndex+i]);
			}
			return ret;
		}
		#endregion
	}
}
