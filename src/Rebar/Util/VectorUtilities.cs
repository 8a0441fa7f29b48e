using System;
using System.Globalization;
using UnityEngine;

namespace Rebar.Util
{
	public static class VectorUtilities
	{
		/// <summary>The distance from point to the nearest point of the segment from start to end.</summary>
		public static float DistanceFromPointToSegment(Vector3 start, Vector3 end, Vector3 point)
		{
			Vector3 segment = end - start;
			float lengthSquared = segment.sqrMagnitude;
			if (lengthSquared == 0)
				return (point - start).magnitude;
			float t = Mathf.Clamp01(Vector3.Dot(point - start, segment) / lengthSquared);
			return (point - (start + segment * t)).magnitude;
		}

		/// <summary>v turned a quarter turn counterclockwise.</summary>
		public static Vector2 Perpendicular(Vector2 v)
		{
			return new Vector2(-v.y, v.x);
		}

		/// <summary>
		/// Reads "x, y, z" (or "x, y" with z = 0), optionally in parentheses, with invariant
		/// number format. On failure result is zero and false is returned.
		/// </summary>
		public static bool TryParse(this string text, out Vector3 result)
		{
			result = Vector3.zero;
			if (string.IsNullOrEmpty(text))
				return false;
			string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
			if (parts.Length < 2 || parts.Length > 3)
				return false;
			var values = new float[3];
			for (int i = 0; i < parts.Length; i++)
			{
				if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
					return false;
			}
			result = new Vector3(values[0], values[1], values[2]);
			return true;
		}

		/// <summary>Where segment a1-a2 crosses segment b1-b2; null when they do not cross or are parallel.</summary>
		public static Vector2? FindIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			Vector2 r = a2 - a1;
			Vector2 s = b2 - b1;
			float denominator = r.x * s.y - r.y * s.x;
			if (denominator == 0)
				return null;
			Vector2 d = b1 - a1;
			float t = (d.x * s.y - d.y * s.x) / denominator;
			float u = (d.x * r.y - d.y * r.x) / denominator;
			if (t < 0 || t > 1 || u < 0 || u > 1)
				return null;
			return a1 + r * t;
		}
	}
}
