/*
 * Writes big-endian binary values to a stream, with optional in-memory segments. Writes made
 * through the writer reach the nested wrapper. Outside a segment, the wrapper forwards them to a
 * buffered copy of the target stream. Between BeginSegment and EndSegment, it collects them in a
 * growable byte array instead. Buffered bytes reach the target only when WriteSegment is called,
 * so a block can be measured with GetSegmentLength before it is emitted.
 */
using System;
using System.IO;
using MiscUtil.Conversion;
using MiscUtil.IO;

namespace Rebar.Util
{

    public class ExtendedDataOutputStream : EndianBinaryWriter
    {

        public ExtendedDataOutputStream(Stream outputStream) : this(outputStream, 0)
        {
        }

        /// <summary>
        /// BigEndianBitConverter puts the most significant byte first. A maxSegmentLength of zero
        /// or less leaves segments unbounded, because CheckBufferLength enforces only a positive
        /// limit.
        /// </summary>
        public ExtendedDataOutputStream(Stream outputStream, int maxSegmentLength)
            : base(new BigEndianBitConverter(), new OutputStreamWrapper(outputStream, maxSegmentLength))
        {
        }

        public void WriteUnsignedLong(ulong v)
        {
            Write(v);
        }

        /// <summary>
        /// Only the low 32 bits of v are kept, written as four bytes. For example, 0x1_0000_0005
        /// writes 5.
        /// </summary>
        public void WriteUnsignedInt(long v)
        {
            Write((uint)v);
        }

        /// <summary>
        /// Encodes a timestamp as five bytes: whole seconds (milliseconds divided by 1000,
        /// truncated) as four bytes, then the time type as one byte. For example, 1500 ms writes 1.
        /// A null timestamp writes five zero bytes, so the record keeps the same size.
        /// </summary>
        public void WriteTimestamp(Timestamp timestamp)
        {
            if (timestamp != null)
            {
                WriteUnsignedInt(timestamp.TimestampMillis / 1000);
                WriteByte((int)timestamp.TimeType);
            }
            else
            {
                WriteUnsignedInt(0);
                WriteByte(0);
            }
        }

        /// <summary>
        /// These segment methods cast BaseStream to the wrapper that the constructor installed.
        /// </summary>
        public void BeginSegment()
        {
            ((OutputStreamWrapper)BaseStream).BeginSegment();
        }

        public void EndSegment()
        {
            ((OutputStreamWrapper)BaseStream).EndSegment();
        }

        public int GetSegmentLength()
        {
            return ((OutputStreamWrapper)BaseStream).GetSegmentLength();
        }

        public void WriteSegment()
        {
            ((OutputStreamWrapper)BaseStream).WriteSegment();
        }

        /// <summary>
        /// A write-only stream under the writer that routes each write either to the target or to
        /// the segment buffer. CanRead reports false.
        /// </summary>
        class OutputStreamWrapper : System.IO.Stream
        {

            /// <summary>
            /// segmentLength counts the used bytes of segmentBuffer. The array is kept across
            /// segments, and BeginSegment resets only the count.
            /// </summary>
            private int segmentLength;
            private byte[] segmentBuffer;
            private bool segmented;
            private int maxSegmentLength;

            private BufferedStream wrappedStream;

            public OutputStreamWrapper(Stream outputStream, int maxSegmentLength)
            {
                wrappedStream = new BufferedStream(outputStream);
                this.maxSegmentLength = maxSegmentLength;
            }

            public override void WriteByte(byte b)
            {
                if (segmented)
                {
                    CheckBufferLength(1);
                    segmentBuffer[segmentLength] = b;
                    ++segmentLength;
                }
                else
                {
                    wrappedStream.WriteByte(b);
                }
            }

            public override void Write(byte[] array, int offset, int count)
            {
                if (segmented)
                {
                    CheckBufferLength(count);
                    Array.Copy(array, offset, segmentBuffer, segmentLength, count);
                    segmentLength += count;
                }
                else
                {
                    wrappedStream.Write(array, offset, count);
                }
            }

            /// <summary>
            /// Runs before each segmented write. Example with a limit of 10: 8 bytes are buffered
            /// and a 4-byte write arrives, giving 12 &gt; 10. The segment is ended and
            /// SegmentException is thrown, nothing of that write is stored, and later writes go
            /// straight to the target. The first buffer holds at least 1000 bytes.
            /// </summary>
            void CheckBufferLength(int writeLength)
            {
                if (maxSegmentLength > 0 && (segmentLength + writeLength) > maxSegmentLength)
                {
                    EndSegment();
                    throw new SegmentException("The max length of the segment has been exceeded.");
                }

                if (segmentBuffer == null)
                {
                    segmentBuffer = new byte[Math.Max(writeLength, 1000)];
                }
                else if (segmentLength + writeLength > segmentBuffer.Length)
                {
                    Grow(segmentLength + writeLength);
                }
            }

            /// <summary>
            /// Doubles the capacity, or uses minCapacity if doubling falls short. From 1000,
            /// needing 1500 gives 2000, and needing 2500 gives 2500. A negative doubled value means
            /// overflow and is clamped to Int32.MaxValue. A negative minCapacity throws instead.
            /// Only the used prefix is copied.
            /// </summary>
            void Grow(int minCapacity)
            {
                int oldCapacity = segmentBuffer.Length;
                int newCapacity = oldCapacity << 1;
                if (newCapacity - minCapacity < 0)
                {
                    newCapacity = minCapacity; 
                }
                if (newCapacity < 0)
                {
                    if (minCapacity < 0)
                    {
                        throw new OutOfMemoryException();
                    }
                    newCapacity = Int32.MaxValue;
                }
                byte[] data = new byte[newCapacity];

                if (segmentLength > 0)
                {
                    Array.Copy(segmentBuffer, 0, data, 0, segmentLength);
                }
                segmentBuffer = data;
            }

            public int GetSegmentLength()
            {
                return segmentLength;
            }

            /// <summary>
            /// Nested segments are rejected. Resetting the count drops any bytes buffered by an
            /// earlier segment that was never written.
            /// </summary>
            public void BeginSegment()
            {
                if (segmented)
                {
                    throw new SegmentException("Already segmented");
                }
                segmentLength = 0;
                segmented = true;
            }

            public void EndSegment()
            {
                if (!segmented)
                {
                    throw new SegmentException("Not segmented during endSegment call.");
                }
                segmented = false;
            }

            /// <summary>
            /// Copies the buffered bytes to the target without changing segmentLength or the
            /// segmented flag.
            /// </summary>
            public void WriteSegment()
            {
                if (segmentLength > 0)
                {
                    wrappedStream.Write(segmentBuffer, 0, segmentLength);
                }
            }

            public override void Close()
            {
                wrappedStream.Close();
            }

            /// <summary>
            /// Unsegmented bytes can sit in the BufferedStream until Flush or Close reaches it.
            /// </summary>
            public override void Flush()
            {
                wrappedStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return wrappedStream.Read(buffer, offset, count);
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                return wrappedStream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                wrappedStream.SetLength(value);
            }

            #region read only properties

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return wrappedStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override long Length
            {
                get { return wrappedStream.Length; }
            }

            public override long Position
            {
                get
                {
                    return wrappedStream.Position;
                }
                set
                {
                    wrappedStream.Position = value;
                }
            }

            #endregion
        }

        // Helper methods for common types

        public void WriteByte(int value)
        {
            // Keeps the low eight bits, so 300 writes 44.
            Write((byte)value);
        }

        public void WriteShort(int value)
        {
            // Keeps the low sixteen bits, so 70000 writes 4464.
            Write((short)value);
        }

        public void WriteUTF(string value)
        {
            // The prefix counts UTF-8 bytes, and a count above 65535 keeps only its low 16 bits.
            // The characters are then written with the writer's own encoding.
            ushort bytecount = (ushort) new System.Text.UTF8Encoding().GetByteCount(value);
            Write(bytecount);
            Write(value.ToCharArray());
        }

        public void WriteInt(int value)
        {
            Write(value);
        }

        public void WriteLong(long value)
        {
            Write(value);
        }
    }
}
