/*
 * Sends log and error messages to Unity's Debug console.
 */
using UnityEngine;

namespace Rebar.Util
{
	internal static class JSONLogger
	{
		public static void Log(string str)
		{
			Debug.Log(str);
		}

		public static void Error(string str)
		{
			Debug.LogError(str);
		}
	}
}
