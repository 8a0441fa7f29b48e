// Stand-in for Jon Skeet's MiscUtil (MiscUtil.IO.EndianBinaryWriter), written from its caller
// src/Rebar/Util/ExtendedDataOutputStream.cs: a binary writer that writes numbers in the byte order of
// its EndianBitConverter and characters as UTF-8.
using System;
using System.IO;
using System.Text;
using MiscUtil.Conversion;

namespace MiscUtil.IO
{
	/// <summary>
	/// Writes numbers to a stream as the bytes its EndianBitConverter gives, byte arrays as they
	/// are, and characters as UTF-8 without a byte order mark. Every write or flush after Dispose
	/// throws ObjectDisposedException.
	/// </summary>
	public class EndianBinaryWriter : IDisposable
	{
		private readonly EndianBitConverter bitConverter;
		private readonly Encoding encoding = new UTF8Encoding(false);
		private bool disposed;

		public EndianBinaryWriter(EndianBitConverter bitConverter, Stream stream)
		{
			if (bitConverter == null)
				throw new ArgumentNullException("bitConverter");
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanWrite)
				throw new ArgumentException("Stream isn't writable", "stream");
			this.bitConverter = bitConverter;
			BaseStream = stream;
		}

		public Stream BaseStream { get; private set; }

		public void Write(byte value) { WriteInternal(new[] { value }); }
		public void Write(short value) { WriteInternal(bitConverter.GetBytes(value)); }
		public void Write(ushort value) { WriteInternal(bitConverter.GetBytes(value)); }
		public void Write(int value) { WriteInternal(bitConverter.GetBytes(value)); }
		public void Write(uint value) { WriteInternal(bitConverter.GetBytes(value)); }
		public void Write(long value) { WriteInternal(bitConverter.GetBytes(value)); }
		public void Write(ulong value) { WriteInternal(bitConverter.GetBytes(value)); }

		public void Write(byte[] value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			WriteInternal(value);
		}

		public void Write(char[] value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			WriteInternal(encoding.GetBytes(value));
		}

		public void Flush()
		{
			CheckDisposed();
			BaseStream.Flush();
		}

		public void Close()
		{
			Dispose();
		}

		/// <summary>Flushes and closes the underlying stream; a second call does nothing.</summary>
		public void Dispose()
		{
			if (disposed)
				return;
			Flush();
			disposed = true;
			BaseStream.Close();
		}

		private void WriteInternal(byte[] bytes)
		{
			CheckDisposed();
			BaseStream.Write(bytes, 0, bytes.Length);
		}

		private void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException("EndianBinaryWriter");
		}
	}
}
