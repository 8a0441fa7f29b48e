/*
 * Holds one JSON value as a type tag plus one field, set only by the constructors and implicit
 * conversions, since every setter is private. A null string, object or array becomes a Null value.
 * ToObject turns the value into plain .NET values by calling the object's and array's own
 * conversions. ToString and Write produce JSON text: nested objects and arrays are written by
 * their own Write methods, and strings are escaped by WriteString.
 */
using System;
using System.Globalization;
using System.Text;

namespace Rebar.Util
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null,
	}

	/// <summary>
	/// One JSON value of any type. The accessor of another type than the value's gives null
	/// (Str, Obj, Array) or the default (Number, Boolean).
	/// </summary>
	public class JSONValue
	{
		public JSONValue(string str)
		{
			// A null string is stored as the Null type, so Write emits null instead of handing a
			// null string to WriteString.
			Type = str == null ? JSONValueType.Null : JSONValueType.String;
			Str = str;
		}

		public JSONValue(double number)
		{
			Type = JSONValueType.Number;
			Number = number;
		}

		public JSONValue(bool boolean)
		{
			Type = JSONValueType.Boolean;
			Boolean = boolean;
		}

		public JSONValue(JSONObject obj)
		{
			Type = obj == null ? JSONValueType.Null : JSONValueType.Object;
			Obj = obj;
		}

		public JSONValue(JSONArray array)
		{
			Type = array == null ? JSONValueType.Null : JSONValueType.Array;
			Array = array;
		}

		private JSONValue()
		{
			Type = JSONValueType.Null;
		}

		/// <summary>
		/// Null is the only way to build a Null value without passing a typed null; the private
		/// constructor leaves every accessor at its default.
		/// </summary>
		public static JSONValue Null() { return new JSONValue(); }

		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public bool Boolean { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }

		/// <summary>
		/// These conversions let a plain value be passed wherever a JSONValue is expected; a null
		/// reference converted this way still yields a Null value.
		/// </summary>
		public static implicit operator JSONValue(string str) { return new JSONValue(str); }
		public static implicit operator JSONValue(double number) { return new JSONValue(number); }
		public static implicit operator JSONValue(bool boolean) { return new JSONValue(boolean); }
		public static implicit operator JSONValue(JSONObject obj) { return new JSONValue(obj); }
		public static implicit operator JSONValue(JSONArray array) { return new JSONValue(array); }

		/// <summary>The plain .NET form: string, double, bool, null, Dictionary&lt;string, object&gt; or List&lt;object&gt;.</summary>
		public object ToObject()
		{
			switch (Type)
			{
				case JSONValueType.String: return Str;
				case JSONValueType.Number: return Number;
				case JSONValueType.Boolean: return Boolean;
				case JSONValueType.Object: return Obj.ToDictionary();
				case JSONValueType.Array: return Array.ToList();
				default: return null;
			}
		}

		/// <summary>The value as JSON text.</summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			Write(builder);
			return builder.ToString();
		}

		internal void Write(StringBuilder builder)
		{
			switch (Type)
			{
				case JSONValueType.String: WriteString(builder, Str); break;
				case JSONValueType.Number:
					// JSON has no literal for NaN or infinity, so they are written as null. "R"
					// with the invariant culture always uses a dot and round-trips, e.g. 0.1
					// prints as 0.1.
					if (double.IsNaN(Number) || double.IsInfinity(Number))
						builder.Append("null");
					else
						builder.Append(Number.ToString("R", CultureInfo.InvariantCulture));
					break;
				case JSONValueType.Boolean: builder.Append(Boolean ? "true" : "false"); break;
				case JSONValueType.Object: Obj.Write(builder); break;
				case JSONValueType.Array: Array.Write(builder); break;
				default: builder.Append("null"); break;
			}
		}

		/// <summary>
		/// Wraps s in quotes and copies characters from space upward unchanged, including non-ASCII
		/// ones; s must not be null, or the loop throws.
		/// </summary>
		internal static void WriteString(StringBuilder builder, string s)
		{
			builder.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					default:
						if (c < ' ')
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
			builder.Append('"');
		}
	}
}
