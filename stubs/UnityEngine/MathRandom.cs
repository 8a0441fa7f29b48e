// Stand-in for the Unity engine: Random, Unity's static random numbers on a System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random rng = new System.Random();

		// Between 0 and 1, both included.
		public static float value
		{
			get { lock (rng) return (float)(rng.Next(0, 16777217) / 16777216.0); }
		}

		// Both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// The maximum is excluded (so Range(0, n) picks an index); an empty range gives min,
		// a reversed one counts down from min.
		public static int Range(int min, int max)
		{
			if (max == min) return min;
			lock (rng) return max > min ? rng.Next(min, max) : min - rng.Next(0, min - max);
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				// Uniform on the sphere: a uniform height and a uniform angle about the vertical.
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}
	}
}
