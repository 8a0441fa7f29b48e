namespace Rebar.Util
{
	/// <summary>
	/// java.util.Random's generator (48-bit linear congruential), so a seed gives the same
	/// sequence as on a Java server.
	/// </summary>
	public class JavaRandom
	{
		private const long Multiplier = 0x5DEECE66DL;
		private const long Addend = 0xBL;
		private const long Mask = (1L << 48) - 1;

		private long seed;

		public JavaRandom(long seed)
		{
			SetSeed(seed);
		}

		public void SetSeed(long seed)
		{
			this.seed = (seed ^ Multiplier) & Mask;
		}

		/// <summary>The next value of the given number of random bits (1 to 32).</summary>
		protected int Next(int bits)
		{
			unchecked
			{
				seed = (seed * Multiplier + Addend) & Mask;
				return (int)(seed >> (48 - bits));
			}
		}

		/// <summary>The next of all 2^32 int values, each about equally likely.</summary>
		public int NextInt()
		{
			return Next(32);
		}
	}
}
