using System;
using System.IO;
using System.Text;

namespace Rebar.Util
{
	/// <summary>
	/// Reads what ExtendedDataOutputStream writes: big-endian numbers, UTF strings with a 2-byte
	/// length, timestamps, and segments. A segment of a declared length bounds the reads inside it:
	/// reading past its end, or ending it with bytes unread, throws SegmentException after moving
	/// to the segment's end, so the record that follows can still be read.
	/// </summary>
	public class ExtendedDataInputStream : IDisposable
	{
		private readonly Stream input;
		private readonly byte[] buffer = new byte[8];
		private bool segmented;
		private int segmentRemaining;

		public ExtendedDataInputStream(Stream input)
		{
			if (input == null)
				throw new ArgumentNullException("input");
			this.input = input;
		}

		public void BeginSegment(int length)
		{
			if (segmented)
				throw new SegmentException("Already segmented");
			if (length < 0)
				throw new SegmentException("Negative segment length " + length);
			segmented = true;
			segmentRemaining = length;
		}

		/// <summary>Throws SegmentException if bytes of the segment were left unread (they are skipped).</summary>
		public void EndSegment()
		{
			if (!segmented)
				throw new SegmentException("Not segmented during endSegment call.");
			int left = segmentRemaining;
			SkipToEndOfSegment();
			segmented = false;
			if (left > 0)
				throw new SegmentException(left + " bytes of the segment were not read.");
		}

		public void SkipToEndOfSegment()
		{
			if (!segmented)
				throw new SegmentException("Not segmented during skipToEndOfSegment call.");
			var skip = new byte[Math.Min(segmentRemaining, 4096)];
			while (segmentRemaining > 0)
				ReadFully(skip, 0, Math.Min(skip.Length, segmentRemaining));
		}

		public int GetSegmentLengthRemaining()
		{
			return segmented ? segmentRemaining : 0;
		}

		public void ReadFully(byte[] data)
		{
			ReadFully(data, 0, data.Length);
		}

		public void ReadFully(byte[] data, int offset, int count)
		{
			if (segmented)
			{
				if (count > segmentRemaining)
				{
					SkipToEndOfSegment();
					segmented = false;
					throw new SegmentException("Read past the end of the segment.");
				}
				segmentRemaining -= count;
			}
			while (count > 0)
			{
				int read = input.Read(data, offset, count);
				if (read <= 0)
					throw new EndOfStreamException();
				offset += read;
				count -= read;
			}
		}

		private byte[] ReadBytes(int count)
		{
			ReadFully(buffer, 0, count);
			return buffer;
		}

		public byte ReadByte()
		{
			return ReadBytes(1)[0];
		}

		public int ReadUnsignedByte()
		{
			return ReadByte();
		}

		public bool ReadBoolean()
		{
			return ReadByte() != 0;
		}

		public short ReadShort()
		{
			byte[] b = ReadBytes(2);
			return (short)((b[0] << 8) | b[1]);
		}

		public int ReadUnsignedShort()
		{
			return (ushort)ReadShort();
		}

		public int ReadInt()
		{
			byte[] b = ReadBytes(4);
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		public int ReadInt32()
		{
			return ReadInt();
		}

		public long ReadUnsignedInt()
		{
			return (uint)ReadInt();
		}

		public long ReadLong()
		{
			long high = (uint)ReadInt();
			long low = (uint)ReadInt();
			return (high << 32) | low;
		}

		public long ReadInt64()
		{
			return ReadLong();
		}

		public ulong ReadUnsignedLong()
		{
			return (ulong)ReadLong();
		}

		public ulong ReadUInt64()
		{
			return ReadUnsignedLong();
		}

		public string ReadUTF()
		{
			int length = ReadUnsignedShort();
			var bytes = new byte[length];
			ReadFully(bytes);
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>Reads the 5 bytes WriteTimestamp writes; the all-zero form of a missing timestamp gives null.</summary>
		public Timestamp ReadTimestamp()
		{
			long seconds = ReadUnsignedInt();
			var type = (TimestampType)ReadByte();
			if (type == TimestampType.None)
				return null;
			return new Timestamp(type, seconds * 1000);
		}

		public void Close()
		{
			input.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
