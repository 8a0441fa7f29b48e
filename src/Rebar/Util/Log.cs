using System;
using UnityEngine;

namespace Rebar.Util {
	/// <summary>
	/// Formatted logging to the Unity console, optionally prefixed with a tag. A message whose
	/// arguments do not fit its format is logged unformatted rather than lost.
	/// </summary>
	public static class Log {
		public static void W(string message, params object[] args) {
			Debug.LogWarning(Format(null, message, args));
		}

		public static void TagD(string tag, string message, params object[] args) {
			Debug.Log(Format(tag, message, args));
		}

		public static void TagW(string tag, string message, params object[] args) {
			Debug.LogWarning(Format(tag, message, args));
		}

		public static void TagE(string tag, string message, Exception e, params object[] args) {
			Debug.LogError(Format(tag, message, args) + (e != null ? "\n" + e : string.Empty));
		}

		private static string Format(string tag, string message, object[] args) {
			string text = message;
			if (args != null && args.Length > 0) {
				try {
					text = string.Format(message, args);
				} catch (FormatException) {
				}
			}
			return tag == null ? text : "[" + tag + "] " + text;
		}
	}
}
