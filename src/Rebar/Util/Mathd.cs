using System;

namespace Rebar.Util
{
	/// <summary>Mathf's interpolation helpers for doubles.</summary>
	public static class Mathd
	{
		public static double Clamp(double value, double min, double max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		/// <summary>a + (b - a) * t with t clamped to 0..1.</summary>
		public static double Lerp(double a, double b, double t)
		{
			return a + (b - a) * Clamp(t, 0, 1);
		}

		/// <summary>Where value lies between a and b, clamped to 0..1; 0 when a equals b.</summary>
		public static double InverseLerp(double a, double b, double value)
		{
			return a == b ? 0 : Clamp((value - a) / (b - a), 0, 1);
		}

		/// <summary>t wrapped into 0..length, e.g. Repeat(7, 5) = 2 and Repeat(-1, 5) = 4.</summary>
		public static double Repeat(double t, double length)
		{
			return Clamp(t - Math.Floor(t / length) * length, 0, length);
		}

		/// <summary>t bouncing between 0 and length, e.g. PingPong(7, 5) = 3.</summary>
		public static double PingPong(double t, double length)
		{
			t = Repeat(t, length * 2);
			return length - Math.Abs(t - length);
		}
	}
}
