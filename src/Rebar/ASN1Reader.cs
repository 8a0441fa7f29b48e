using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace Rebar
{
    /// <summary>
    /// Reads ASN.1 elements from a byte array with a cursor. StartSequence narrows reading to one
    /// element's contents, and FinishSequence jumps past that element and restores the outer
    /// window, so the two calls must be paired.
    /// </summary>
    public class ASN1Reader
    {
        private byte[] myData;
        private int pos;
        private int maxLength;
        private int end;

        Stack<int> prevLengths;
        Stack<int> prevEnds;

        public ASN1Reader(byte[] data)
        {
            myData = data;
            maxLength = myData.Length;
            end = maxLength;

            prevLengths = new Stack<int>();
            prevEnds = new Stack<int>();
        }

        // ASN.1 tags. These are based on the names OpenSSL used.
        public const int V_ASN1_INTEGER = 2;
        public const int V_ASN1_OCTET_STRING = 4;
        public const int V_ASN1_UTF8STRING = 12;
        public const int V_ASN1_SEQUENCE = 16;
        public const int V_ASN1_SET = 17;
        public const int V_ASN1_IA5STRING = 22;

        // These also come from OpenSSL
        private const int V_ASN1_CONSTRUCTED = 0x20;
        private const int V_ASN1_PRIVATE = 0xc0;

        private const int V_ASN1_PRIMITIVE_TAG = 0x1f;


        int length;
        public int ReadTag()
        {
            int read_length;
            int read_tag;
            int read_class;
            // The return value is ignored. A header that cannot be read leaves pos unchanged and
            // length at 0.
            ASN1_get_object(myData, ref pos, out read_length, out read_tag, out read_class, end - pos);
            // Rejects lengths that run past the current window, so reads of the contents stay
            // inside it.
            if (read_length < 0 || read_length > end - pos)
            {
                throw new FormatException("ASN.1 length exceeds the available data.");
            }
            length = read_length;
            // Only the tag number is returned. The class and constructed bits are dropped, so a
            // SEQUENCE reads as 16.
            return read_tag;
        }

        public int ReadInteger()
        {
            int ret = 0;

            int tag = ReadTag();
            // For any other tag, 0 is returned and pos stays at the start of that element's
            // contents.
            if (tag == V_ASN1_INTEGER)
            {
                for (int i = 0; i < length; i++)
                {
                    // Read big-endian with no sign extension. A single 0xFF byte reads as 255, and
                    // bytes beyond the fourth shift the earlier ones out.
                    ret = (ret << 8) | myData[pos++];
                }
            }
            return ret;
        }

        public int StartSequence()
        {
            // The tag is not checked, so any element can be entered.
            int tag = ReadTag();
            prevLengths.Push(maxLength);
            prevEnds.Push(end);
            maxLength = length;
            end = pos + length;
            return tag;
        }

        public void FinishSequence()
        {
            pos = end;
            maxLength = prevLengths.Pop();
            end = prevEnds.Pop();
        }

        public byte[] GetSequenceData()
        {
            // Copies from the cursor to the end of the window without moving the cursor.
            byte[] ret = new byte[Remaining];
            Array.Copy(myData, pos, ret, 0, ret.Length);
            return ret;
        }

        public string ReadString(int expectedTag, Encoding encoding)
        {
            int tag = ReadTag();
            if (tag == expectedTag)
            {
                // pos is left at the start of the contents, so reading the string does not advance
                // the cursor.
                return encoding.GetString(myData, pos, length);
            }
            return null;
        }

        public string ReadUTF8String()
        {
            return ReadString(V_ASN1_UTF8STRING, Encoding.UTF8);
        }
        public string ReadIA5String()
        {
            return ReadString(V_ASN1_IA5STRING, Encoding.ASCII);
        }

        public long Remaining
        {
            get
            {
                return end - pos;
            }
        }

        /*
         * ASN1_get_object
         * 
         * Arguments:
         * byte[] pp - the data we're reading from, not modified at all
         * ref ppos - the offset to begin reading from, incremented to point to after the end of the object read
         * out length - the length of the object
         * out tag - the tag of the object
         * out clazz - the 'class' of the object, all the uses of it just assumed it would be 0
         * long max - the number of bytes that may be read from pp starting at ppos
         */
        private static int ASN1_get_object(byte[] pp, ref int ppos, out int length, out int tag, out int clazz, long max)
        {
            // pos corresponds to p in the C code
            int pos = ppos;

            length = 0;
            tag = 0;
            clazz = 0;

            // Returns 0x80 when the data ends early. Otherwise it returns the constructed bit
            // combined with the indefinite-length flag.
            if (max <= 0)
                return (0x80);


            int ret = (pp[pos] & V_ASN1_CONSTRUCTED);
            clazz = (pp[pos] & V_ASN1_PRIVATE);

            // the lowest 5 bits indicate how this tag is going to be interpreted
            int primitiveTag = (pp[pos] & V_ASN1_PRIMITIVE_TAG);

            // When the low five bits are all set, the tag number follows in base-128 bytes, with
            // the high bit marking that more follow. For example, 0x81 0x01 gives 129.
            if (primitiveTag == V_ASN1_PRIMITIVE_TAG)
            {
                // pos++
                pos++;
                // check that we haven't reached the end of the data
                if (--max == 0)
                    return (0x80);

                // is there more data in this tag?
                long tagval = 0;
                while ((pp[pos] & 0x80) != 0)
                {
                    tagval <<= 7;
                    tagval |= (byte)(pp[pos++] & 0x7f);
                    if (--max == 0)
                        return (0x80);
                }
                // the low 7 bits of the last byte of the data as part of the tag
                tagval <<= 7;
                tagval |= (byte)(pp[pos++] & 0x7f);

                tag = (int)tagval;
            }
            else
            {
                tag = primitiveTag;
                pos++;
                if (--max == 0)
                    return (0x80);
            }

            int inf;
            if (!asn1_get_length(pp, ref pos, out inf, out length, (int)max))
                return (0x80);


            ppos = pos;
            return (byte)(ret | inf);
        }

        /// <summary>
        /// Decodes the specified length value at pp[*ppos]
        /// </summary>
        /// <param name="pp">The value to be read from</param>
        /// <param name="ppos">Index of the start of the data.</param>
        /// <param name="inf">1 if the length is indefinite, otherwise 0.</param>
        /// <param name="rl">The length of the data that was read</param>
        /// <param name="max">The number of bytes that may be read.</param>
        /// <returns>false if the data ended before the length was read.</returns>
        private static bool asn1_get_length(byte[] pp, ref int ppos, out int inf, out int rl, int max)
        {
            // don't want to modify the index given to me, so make a place to hold it while we decode this length
            int pos = ppos;

            // the length of the something
            int ret = 0;
            rl = 0;
            inf = 0;
            // equivalent to !(--max)
            if (max-- < 1) return false;
            // A lone 0x80 marks an indefinite length and yields a length of 0.
            if (pp[pos] == 0x80)
            {
                inf = 1;
                ret = 0;
                pos++;
            }
            else
            {
                inf = 0;
                int lowSevenBits = pp[pos] & 0x7F;
                
                // In the long form, the low seven bits count the length bytes, at most four. For
                // example, 0x82 0x01 0x00 gives 256. The short form stores lengths 0 to 127
                // directly.
                if ((pp[pos++] & 0x80) != 0)
                {
                    if (max-- == 0)
                    {
                        return false;
                    }
                    if (lowSevenBits > sizeof(int))
                    {
                        return false;
                    }
                    while (lowSevenBits-- > 0)
                    {
                        ret <<= 8;
                        ret |= pp[pos++];

                        // if max != 0, loop again
                        if (max-- == 0)
                        {
                            return false;
                        }
                    }
                    // A fourth byte with its top bit set makes the int negative, and it is
                    // rejected.
                    if (ret < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    ret = lowSevenBits;
                }
            }

            ppos = pos;
            rl = ret;
            
            return true;
        }
    }
}
