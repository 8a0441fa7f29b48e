using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cognito
{
	/// <summary>
	/// Reads the arrays that the native bridge returns: a block of pointers ended by a null pointer.
	/// </summary>
	internal static class NativeUtil
	{
		public static IntPtr[] ToIntPtrArray(IntPtr array)
		{
			List<IntPtr> result = new List<IntPtr>();
			if (array != IntPtr.Zero)
			{
				for (int offset = 0; ; offset += IntPtr.Size)
				{
					IntPtr element = Marshal.ReadIntPtr(array, offset);
					if (element == IntPtr.Zero)
					{
						break;
					}
					result.Add(element);
				}
			}
			return result.ToArray();
		}

		/// <summary>Each pointer of the array points to a UTF-16 string.</summary>
		public static string[] ToStringArray(IntPtr array)
		{
			IntPtr[] pointers = ToIntPtrArray(array);
			string[] strings = new string[pointers.Length];
			for (int i = 0; i < pointers.Length; i++)
			{
				strings[i] = Marshal.PtrToStringUni(pointers[i]);
			}
			return strings;
		}
	}
}
