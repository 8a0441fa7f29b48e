using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rebar.Util
{
	/// <summary>Reads arrays handed over by native code: pointers in a row, ended by a null pointer.</summary>
	public static class NativeUtil
	{
		public static IntPtr[] ToIntPtrArray(IntPtr array)
		{
			var result = new List<IntPtr>();
			if (array == IntPtr.Zero)
				return result.ToArray();
			for (int i = 0; ; i++)
			{
				IntPtr element = Marshal.ReadIntPtr(array, i * IntPtr.Size);
				if (element == IntPtr.Zero)
					break;
				result.Add(element);
			}
			return result.ToArray();
		}

		/// <summary>The elements as UTF-16 strings, as the native side passes them.</summary>
		public static string[] ToStringArray(IntPtr array)
		{
			IntPtr[] pointers = ToIntPtrArray(array);
			var result = new string[pointers.Length];
			for (int i = 0; i < pointers.Length; i++)
				result[i] = Marshal.PtrToStringUni(pointers[i]);
			return result;
		}
	}
}
