/*
 * Static helpers that compare objects and byte arrays, and that copy a string's UTF-16 code units
 * to and from raw bytes with no text encoding step.
 */
using System;


namespace Rebar.Util
{
	public class ObjectUtil 
	{
		public static bool IsEqual(object first, object second)
		{
			// Equals is called on first, so a non-null first decides equality by its own override,
			// and a null first matches only a null second.
			return (first == null && second == null) || (first != null && first.Equals(second));
		}

		public static bool ByteArraysAreEqual(byte[] first, byte[] second)
		{
			if((first == null && second != null) || (first != null && second == null))
			{
				return false;
			}
            else if(first == null && second == null)
            {
                return true;
            }
			else if(first.Length != second.Length)
			{
				return false;
			}
			for(int c = 0; c < first.Length; c++)
			{
				if(first[c] != second[c])
				{
					return false;
				}
			}
			
			return true;
		}
		
		public static byte[] GetBytes(string str) 
		{
    		// Each char takes two bytes, so "ab" gives 4 bytes in the machine's native byte order.
    		byte[] bytes = new byte[str.Length * sizeof(char)];
    		Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
    		return bytes;		
		}
		
		public static string GetString(byte[] bytes) 
		{
				// Reverses GetBytes by reading each pair of bytes back as one char.
				char[] chars = new char[bytes.Length / sizeof(char)];
    			Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
    			return new string(chars);			
		}
	}
}
