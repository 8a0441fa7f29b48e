using System;

namespace Rebar.Util
{
	public static class MathUtilities
	{
		/// <summary>n choose k, e.g. Binomial(4, 2) = 6; 0 when k is outside 0..n.</summary>
		public static float Binomial(int n, int k)
		{
			if (k < 0 || k > n)
				return 0;
			k = Math.Min(k, n - k);
			double result = 1;
			for (int i = 1; i <= k; i++)
				result = result * (n - k + i) / i;
			return (float)Math.Round(result);
		}

		/// <summary>
		/// Polynomial ease in and out of t (clamped to 0..1): slow at both ends, faster the higher
		/// the power; power 1 is linear. TweenTime(0.5, p) is 0.5 for every p.
		/// </summary>
		public static float TweenTime(float t, float power)
		{
			if (t <= 0)
				return 0;
			if (t >= 1)
				return 1;
			if (t < 0.5f)
				return 0.5f * (float)Math.Pow(2 * t, power);
			return 1 - 0.5f * (float)Math.Pow(2 * (1 - t), power);
		}
	}
}
