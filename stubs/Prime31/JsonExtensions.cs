// Stand-in for Prime31's JSON helpers (Prime31.JsonExtensions): serializes dictionaries to JSON.
using System.Collections;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static string toJson(this IDictionary obj) { return System.Text.Json.JsonSerializer.Serialize<object>(obj); }
	}
}
