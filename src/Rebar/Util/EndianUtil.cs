namespace Rebar.Util
{
	/// <summary>
	/// Utility class for working with endianness of data.
	/// </summary>
	public class EndianUtil
	{
		public static byte[] Reverse (byte[] data)
		{
			// Works in place and returns the same array. With an odd length, the middle byte stays
			// put.
			for (int i=0; i < data.Length / 2; i++) {
				byte tmp = data[i];
				data[i] = data[data.Length-i-1];
				data[data.Length-i-1] = tmp;
			}
			return data;
		}
	}
}
