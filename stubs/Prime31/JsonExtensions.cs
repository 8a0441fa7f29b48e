// Stand-in for Prime31's JSON helpers (Prime31.JsonExtensions): serializes dictionaries and lists to JSON.
using System.Collections;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static string toJson(this IDictionary obj) { return System.Text.Json.JsonSerializer.Serialize<object>(obj); }

		public static string toJson(this IList obj) { return System.Text.Json.JsonSerializer.Serialize<object>(obj); }
	}
}
