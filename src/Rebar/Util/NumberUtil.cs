using System;

namespace Rebar.Util
{
	public static class NumberUtil
	{
		/// <summary>True unless the value is zero or NaN, as an evaluated condition is read.</summary>
		public static bool IsNonZero(double value)
		{
			return Math.Abs(value) > 0.0;
		}
	}
}
