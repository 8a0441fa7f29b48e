using System;
using System.Collections.Generic;
using System.IO;

namespace Rebar.Util
{
    /// <summary>
    /// A file that can store a limited number of entries (currently no delete support), overwriting earlier entries when full
    /// </summary>
    public class LimitedEntryFile
    {
        /// <summary>
        /// Layout: tag, next-entry index (int32), maxEntries pairs of (position, length) int32, tag
        /// again, then data. Ints use platform byte order. With the 8-byte tag (4 UTF-16 chars) and
        /// 10 entries, the header is 8*2+4+10*8 = 100 bytes.
        /// </summary>
        private const int headerNextEntrySize = 4;
        private const int headerSizePerEntry = 8;
        // For a little extra protection, store the header twice - one at the beginning of the file and one at the end of the header
        private static readonly byte[] headerTag = ObjectUtil.GetBytes("\0LEF");
        /// <summary>
        /// Static, so every instance and thread shares this one scratch buffer.
        /// </summary>
        private static readonly byte[] singleIntBuffer = new byte[4];

        private int maxEntries;
        private FileStream fileStream;
        private int nextEntryIndex;
        private List<KeyValuePair<int, int>> sortedEntries = new List<KeyValuePair<int, int>>();

        // ctor

        public LimitedEntryFile(string filePath, int maxEntries)
        {
            this.maxEntries = maxEntries;
            // An existing file opens only if both tags match and the stored index is in
            // 0..maxEntries-1. Reopening with a different maxEntries moves the second tag, so the
            // file is reset and all entries are lost.
            if (maxEntries < 1)
            {
                throw new ArgumentException("Invalid max entries parameter");
            }

            // open the file and see if it exists
            int headerLength = GetTotalHeaderLength();
            try
            {
                fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                fileStream.Position = 0;

                nextEntryIndex = -1;

                if (fileStream.Length >= headerLength)
                {
                    byte[] header = new byte[headerTag.Length];
                    fileStream.Position = 0;
                    fileStream.Read(header, 0, header.Length);
                    if (ObjectUtil.ByteArraysAreEqual(headerTag, header))
                    {
                        fileStream.Position = headerLength - header.Length;
                        fileStream.Read(header, 0, header.Length);
                        if (ObjectUtil.ByteArraysAreEqual(headerTag, header))
                        {
                            // it's a valid file! Lets load the next entry index
                            fileStream.Position = header.Length;
                            fileStream.Read(singleIntBuffer, 0, 4);
                            nextEntryIndex = BitConverter.ToInt32(singleIntBuffer, 0);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // probably means it's not a valid file, but it will be overwritten
                if (fileStream == null)
                {
                    throw;
                }
            }

            // is it a new file, or invalid for some reason?
            if (nextEntryIndex < 0 || nextEntryIndex >= maxEntries)
            {
                // make a new header
                byte[] header = new byte[headerLength];
                // Zero positions mark slots that were never written, because real data always
                // starts after the header.
                for (int i = 0; i < header.Length; ++i)
                {
                    header[i] = 0;
                }
                int offsetToSecondTag = headerLength - headerTag.Length;
                for (int i = 0; i < headerTag.Length; ++i)
                {
                    header[0 + i] = headerTag[i];
                    header[offsetToSecondTag + i] = headerTag[i];
                }

                // write and truncate
                fileStream.Position = 0;
                fileStream.Write(header, 0, header.Length);
                // Truncation drops any data left over from an invalid file.
                fileStream.SetLength(header.Length);
                fileStream.Flush();
            }
        }

        // API

        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            // The position is chosen before the slot is updated, so the search can reuse the space
            // of the entry being replaced. That entry is lost.
            int nextWritePosition = FindPositionForNextWrite(count);

            // set the next entry header
            fileStream.Position = headerTag.Length + headerNextEntrySize + nextEntryIndex * headerSizePerEntry;
            byte[] data = BitConverter.GetBytes(nextWritePosition);
            fileStream.Write(data, 0, 4);
            data = BitConverter.GetBytes(count);
            fileStream.Write(data, 0, 4);

            // write the data
            fileStream.Position = nextWritePosition;
            fileStream.Write(buffer, offset, count);

            // advance
            nextEntryIndex = (nextEntryIndex + 1) % maxEntries;
            fileStream.Position = headerTag.Length;
            data = BitConverter.GetBytes(nextEntryIndex);
            fileStream.Write(data, 0, 4);

            fileStream.Flush();
        }

        /// <summary>
        /// Entry numbers are slot indexes, not age order. Returns null for an out-of-range number
        /// or an unused slot.
        /// </summary>
        public byte[] ReadEntry(int entryNumber)
        {
            if (entryNumber >= 0 && entryNumber < maxEntries)
            {
                int entryPosition = GetPositionOfEntry(entryNumber);
                if (entryPosition >= GetTotalHeaderLength())
                {
                    byte[] data = new byte[GetLengthOfEntry(entryNumber)];
                    fileStream.Position = entryPosition;
                    fileStream.Read(data, 0, data.Length);
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Flushes any remaining writes to the disk and closes the file
        /// </summary>
        public void FlushAndClose()
        {
            fileStream.Flush();
            fileStream.Close();
        }
        
        // internals

        int FindPositionForNextWrite(int dataLength)
        {
            int result;
            int entryPositionAtNextIndex = GetPositionOfEntry(nextEntryIndex);
            if (entryPositionAtNextIndex == 0)
            {
                // ok its a brand new entry
                if (nextEntryIndex == 0)
                {
                    // it's the first element, easy
                    result = GetTotalHeaderLength();
                }
                else
                {
                    // add right after the previous one
                    result = GetPositionOfEntry(nextEntryIndex - 1) + GetLengthOfEntry(nextEntryIndex - 1);
                }
            }
            else
            {
                // this is the hard part. We have to find a spot where our element fits!
                result = FindWrappingPositionOfSize(dataLength);
            }
            return result;
        }

        int GetPositionOfEntry(int entryNumber)
        {
            fileStream.Position = headerTag.Length + headerNextEntrySize + entryNumber * headerSizePerEntry;
            fileStream.Read(singleIntBuffer, 0, 4);
            return BitConverter.ToInt32(singleIntBuffer, 0);
        }

        int GetLengthOfEntry(int entryNumber)
        {
            fileStream.Position = headerTag.Length + headerNextEntrySize + entryNumber * headerSizePerEntry + 4;
            fileStream.Read(singleIntBuffer, 0, 4);
            return BitConverter.ToInt32(singleIntBuffer, 0);
        }

        int GetTotalHeaderLength()
        {
            return headerTag.Length * 2 + headerNextEntrySize + maxEntries * headerSizePerEntry;
        }

        /// <summary>
        /// Skips the slot being replaced and sorts the others by position. It then takes the first
        /// gap, scanning from the header, that is strictly larger than dataLength. Example: header
        /// 100, entries at (100,50) and (200,10), data 40: the gap at 150 is used because 150+40 &lt;
        /// 200. If no gap is found, data goes at the end of the file.
        /// </summary>
        int FindWrappingPositionOfSize(int dataLength)
        {
            sortedEntries.Clear();
            for (int i = 0; i < maxEntries; ++i)
            {
                if (i != nextEntryIndex)
                {
                    sortedEntries.Add(new KeyValuePair<int, int>(GetPositionOfEntry(i), GetLengthOfEntry(i)));
                }
            }
            sortedEntries.Sort((x, y) => x.Key.CompareTo(y.Key));

            // find the first gap big enough
            int gapStart = GetTotalHeaderLength();
            foreach (var entry in sortedEntries)
            {
                int start = entry.Key;
                int length = entry.Value;
                if ((gapStart + dataLength) < start)
                {
                    return gapStart;
                }
                gapStart = start + length;
            }

            // none found, insert it at the end
            return (int)fileStream.Length;
        }

        /// <summary>
        /// Becomes false after FlushAndClose.
        /// </summary>
        public bool CanWrite()
        {
            return fileStream.CanWrite;
        }
    }
}
