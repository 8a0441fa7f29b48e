/*
 * Records an event by its ID plus a count and a pre-serialized blob of typed parameters. The
 * constructor encodes the parameters once into a byte array. WriteContent copies that array after
 * the ID and count, and ReadContent takes every byte left in the segment back as the same blob
 * without decoding it.
 */
using System;
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics
{
    public class EventAction : AnalyticsAction
    {
        private long eventID;
        private int parameterCount;
        /// <summary>
        /// Holds the encoded parameters with no length prefix; their extent is known only from the
        /// enclosing segment length.
        /// </summary>
        private byte[] parameterData;

        public EventAction(AppInstance appInstance)
            : base(ActionEvent, appInstance)
        {
        }

        public EventAction(long eventID, string[] parameterTypes, object[] parameterValues, AppInstance appInstance)
            : this(appInstance)
        {
            this.eventID = eventID;
            this.parameterCount = parameterTypes.Length;
            SerializeParameterData(parameterTypes, parameterValues);
        }

        /// <summary>
        /// Each value must be boxed as exactly its declared type. Unboxing to long or int throws
        /// InvalidCastException, for example for an int passed as a long parameter. On a length
        /// mismatch or an unknown type, the error is logged and the blob is left empty.
        /// </summary>
        private void SerializeParameterData(string[] parameterTypes, object[] parameterValues)
        {
            if (parameterTypes.Length != parameterValues.Length)
            {
                AnalyticsLog.E("ParameterTypes length doesn't ParameterValues length in EventAction.", false, null);
                this.parameterData = new byte[0];
                return;
            }

            using (var ms = new MemoryStream())
            using (var serializer = new ExtendedDataOutputStream(ms))
            {
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    string parameterType = parameterTypes[i];
                    if (parameterType.Equals(EventMetadata.StringType))
                    {
                        string currentString = (string)parameterValues[i];
                        if (currentString != null)
                        {
                            // A non-null string that looks like the null marker gets a leading
                            // slash. So "null" is written as "/null" and "//null" as "///null",
                            // while "anull" is written unchanged.
                            serializer.WriteUTF(CheckForNull(currentString) ? "/" + currentString : currentString);
                        }
                        else
                        {
                            serializer.WriteUTF("null");
                        }
                    }
                    else if (parameterType.Equals (EventMetadata.LongType))
                    {
                        serializer.WriteLong ((long)parameterValues[i]);
                    }
                    else if (parameterType.Equals (EventMetadata.IntType))
                    {
                        serializer.WriteInt ((int)parameterValues[i]);
                    }
                    else
                    {
                        AnalyticsLog.E("Illegal parameter type in EventAction: " + parameterType, false, null);
                        this.parameterData = new byte[0];
                        return;
                    }
                }
                // Flushes so any bytes still held by the serializer reach the memory stream before
                // ToArray copies its contents.
                serializer.Flush();
                ms.Flush();
                this.parameterData = ms.ToArray();
            }
        }

        protected override object ReadContent(ExtendedDataInputStream input)
        {
            this.eventID = input.ReadUnsignedInt();
            this.parameterCount = input.ReadUnsignedByte();
            // Whatever remains after the ID and count is the parameter blob, so this read ends
            // exactly at the segment end.
            int parameterDataSize = input.GetSegmentLengthRemaining();
            this.parameterData = new byte[parameterDataSize];
            input.ReadFully(this.parameterData);
            return null;
        }

        protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
        {
            output.WriteUnsignedInt(this.eventID);
            // The count is read back with ReadUnsignedByte, so only values 0 to 255 survive the
            // round trip.
            output.WriteByte(this.parameterCount);
            output.Write(this.parameterData);
            return null;
        }

        public override string ToString()
        {
            return "Event: " + this.eventID;
        }

        protected override long CheckContent(object checkInfo)
        {
            // Example: event ID 70 with a 16-byte blob gives 10 + 2 = 12. The value 72 is used
            // only when parameterData is null.
            return this.eventID / 7 + (this.parameterData != null ? this.parameterData.Length / 8 : 72);
        }

        //A null string is written as "null", so any string made of slashes followed by "null"
        //gets an extra slash prepended to keep it distinct from a null string
        private static bool CheckForNull(string s)
        {
            if (!s.EndsWith("null"))
                return false;

            // Checks that every character before the trailing "null" is a slash. A string that is
            // just "null" skips the loop and returns true.
            for (int i = 0; i < s.Length - 4; i++)
            {
                if (s.ToCharArray()[i] != '/')
                    return false;
            }
            return true;
        }
    }
}
