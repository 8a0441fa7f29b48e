using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Rebar.Util;

namespace Rebar.Sauron.Util
{
    /// <summary>
    /// A server response object.
    /// </summary>
    public struct ResponseObject
    {
        /// <summary>
        /// The response type for an error message.  The payload may not be fully
        /// parseable from the client, thus, it is treated as raw data.
        /// </summary>
        public const byte ResponseTypeError = 0x01;

        private const byte ResponseTypeEnd = 0x00;

        private int Start;
        private byte[] OriginalData;
        private byte[] payload;

        /// <summary> 
        /// Constructs a response object from the downloaded data.
        /// </summary>
        /// <param name="originalData">Read only buffer containing the total message set from the server.</param>
        /// <param name="start">Where this particular response object starts in the message blob.</param>
        
        public ResponseObject(byte[] originalData, int start)
        {
            Start = start;
            OriginalData = originalData;
            payload = null;
        }

        /// <summary>
        /// The type of response object this is.
        /// </summary>
        public byte Type
        {
            // The first byte is the type. The next 4 bytes are a big-endian length, and the
            // payload follows at offset Start + 5.
            get{ return OriginalData[Start]; }
        }

        /// <summary>
        /// The length of the response object.
        /// </summary>
        public int Length
        {
            get { 
                // The first byte is masked after the shift to 24 bits, so a high byte of 0x80 or
                // more gives a negative length. ReadResponseObjects stops when it sees a negative
                // length.
                return (OriginalData[Start + 1] << 24 & unchecked((int)0xff000000))
                | (OriginalData[Start + 2] << 16 & 0x00ff0000)
                | (OriginalData[Start + 3] << 8 & 0x0000ff00)
                | (OriginalData[Start + 4] & 0x000000ff);
            }
        }

        /// <summary>
        /// Grabs the payload for the response object in a copied array.
        /// Note: This array will only be created if requested.
        /// </summary>
        public byte[] Payload
        {
            get {
                if(payload == null) {
                    // The copy is made once and cached. Because this is a struct, the cache lives
                    // only in the copy that read it.
                    payload = new byte[Length];
                    Array.Copy(OriginalData, Start + 5, payload, 0, Length);
                }
                return payload;
            }
        }

        /// <summary>
        /// Converts the response object to a UTF8 string.
        /// </summary>
        public string PayloadAsString
        {
            get {
                string resultStr;
                using(ExtendedDataInputStream inputStream = OpenStream()){
                    resultStr = inputStream.ReadUTF();
                    inputStream.Close();
                }
                return resultStr;
            }
        }

        /// <summary>
        /// Converts the response object to a stream.
        /// </summary>
        /// <returns>The response object as a stream.</returns>
        public ExtendedDataInputStream OpenStream(){
            return new ExtendedDataInputStream(new MemoryStream(OriginalData, Start + 5, Length, false));
        }

        /// <summary>
        /// Converts the data to an IEnumerable list of response objects, easy for processing.
        /// </summary>
        /// <param name="bytes">The bytes to process and split into response objects.</param>
        /// <returns>An IEnumerable list of response objects.</returns>
        public static IEnumerable<ResponseObject> ReadResponseObjects(byte[] bytes)
        {
            if(bytes == null)
            {
                yield break;   
            }

            int start = 0;
            // Each record takes 5 + Length bytes. For example, a record of length 3 at offset 0
            // moves the next record to offset 8. A type byte of 0 ends the list.
            while(start < bytes.Length){
                ResponseObject response = new ResponseObject(bytes, start);
                if(response.Type == ResponseTypeEnd){
                    yield break;
                }
                else
                {
                    // 5 is the size of the response object type and headers.
                    if(bytes.Length - start < 5){
                        yield break;
                    }
                    int length = response.Length;
                    // A length that is negative or runs past the buffer ends the list, so Payload
                    // and OpenStream never read beyond the array.
                    if(length < 0 || length > bytes.Length - start - 5){
                        yield break;
                    }
                    yield return response;
                    start += length + 5;
                }
            }
        }
    }
}
