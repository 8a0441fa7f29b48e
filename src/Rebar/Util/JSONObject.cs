/*
 * Stores named JSON values in a Dictionary and turns them into compact JSON text or reads them
 * back from it. Parse hands the text to the nested Parser, which reads by recursive descent:
 * ParseObject and ParseArray call ParseValue for each element, and ParseValue calls back into them
 * for nested containers. Any malformed input ends in a FormatException, and Parse turns that into
 * a null result. Because the indexer returns null for a missing key but stores JSONValue.Null()
 * for a JSON null, callers can tell an absent key from a null value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Rebar.Util
{
	/// <summary>
	/// A JSON object: named values in the order they were added. Parse reads JSON text whose top
	/// level is an object; ToString writes compact JSON.
	/// </summary>
	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		/// <summary>Null for a missing key. Setting a key replaces its value.</summary>
		public JSONValue this[string key]
		{
			get
			{
				JSONValue value;
				return values.TryGetValue(key, out value) ? value : null;
			}
			// Assigning to a key that already exists replaces its value, so when parsed text
			// repeats a key, the last value wins.
			set { values[key] = value ?? JSONValue.Null(); }
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}

		/// <summary>The string under key; null if missing or not a string.</summary>
		public string GetString(string key)
		{
			JSONValue value = this[key];
			return value != null ? value.Str : null;
		}

		/// <summary>The number under key; 0 if missing or not a number.</summary>
		public double GetNumber(string key)
		{
			JSONValue value = this[key];
			return value != null ? value.Number : 0;
		}

		/// <summary>
		/// The object in plain .NET form: nested objects as Dictionary&lt;string, object&gt;, arrays
		/// as List&lt;object&gt;, numbers as double.
		/// </summary>
		public Dictionary<string, object> ToDictionary()
		{
			var dict = new Dictionary<string, object>(values.Count);
			// Each value converts through JSONValue.ToObject; no entry holds a null reference,
			// because the setter stores JSONValue.Null() instead.
			foreach (KeyValuePair<string, JSONValue> entry in values)
				dict[entry.Key] = entry.Value.ToObject();
			return dict;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() { return values.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public override string ToString()
		{
			var builder = new StringBuilder();
			Write(builder);
			return builder.ToString();
		}

		internal void Write(StringBuilder builder)
		{
			builder.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONValue> entry in values)
			{
				if (!first)
					builder.Append(',');
				first = false;
				// Keys are written with the same string escaping as string values, so a quote
				// inside a key stays valid JSON.
				JSONValue.WriteString(builder, entry.Key);
				builder.Append(':');
				entry.Value.Write(builder);
			}
			builder.Append('}');
		}

		/// <summary>Null when the text is null, not valid JSON, or not an object at the top level.</summary>
		public static JSONObject Parse(string text)
		{
			if (text == null)
				return null;
			try
			{
				var parser = new Parser(text);
				parser.SkipWhitespace();
				JSONObject result = parser.ParseObject();
				// Whitespace after the closing brace is allowed, but any other trailing text makes
				// the result null; for example "{} x" parses the object and then fails the AtEnd
				// check.
				parser.SkipWhitespace();
				return parser.AtEnd ? result : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private sealed class Parser
		{
			/// <summary>
			/// Limits how deeply objects and arrays may nest, which also bounds how deep the
			/// parser's recursion can go.
			/// </summary>
			private const int MaxDepth = 512;
			private readonly string text;
			private int pos;
			private int depth;

			public Parser(string text)
			{
				this.text = text;
			}

			public bool AtEnd { get { return pos >= text.Length; } }

			public void SkipWhitespace()
			{
				while (pos < text.Length && char.IsWhiteSpace(text[pos]))
					pos++;
			}

			/// <summary>
			/// Peek throws at the end of the text, so truncated JSON reaches Parse as a
			/// FormatException from whichever step runs out of characters.
			/// </summary>
			private char Peek()
			{
				if (pos >= text.Length)
					throw new FormatException("Unexpected end of JSON");
				return text[pos];
			}

			private void Expect(char c)
			{
				if (Peek() != c)
					throw new FormatException("Expected '" + c + "' at " + pos);
				pos++;
			}

			public JSONObject ParseObject()
			{
				Expect('{');
				// depth rises after the opening brace and falls on each normal return, so it
				// counts the containers currently open.
				if (++depth > MaxDepth)
					throw new FormatException("JSON nested too deeply");
				var obj = new JSONObject();
				SkipWhitespace();
				if (Peek() == '}')
				{
					pos++;
					depth--;
					return obj;
				}
				// Each pass reads one key:value pair. A comma loops back, and anything else must
				// be the closing brace; so with a trailing comma, as in {"a":1,}, ParseString
				// finds '}' where it expects a quote and throws.
				while (true)
				{
					SkipWhitespace();
					string key = ParseString();
					SkipWhitespace();
					Expect(':');
					obj[key] = ParseValue();
					SkipWhitespace();
					if (Peek() == ',')
					{
						pos++;
						continue;
					}
					Expect('}');
					depth--;
					return obj;
				}
			}

			private JSONArray ParseArray()
			{
				Expect('[');
				if (++depth > MaxDepth)
					throw new FormatException("JSON nested too deeply");
				var array = new JSONArray();
				SkipWhitespace();
				if (Peek() == ']')
				{
					pos++;
					depth--;
					return array;
				}
				while (true)
				{
					array.Add(ParseValue());
					SkipWhitespace();
					if (Peek() == ',')
					{
						pos++;
						continue;
					}
					Expect(']');
					depth--;
					return array;
				}
			}

			private JSONValue ParseValue()
			{
				SkipWhitespace();
				char c = Peek();
				switch (c)
				{
					case '{': return new JSONValue(ParseObject());
					case '[': return new JSONValue(ParseArray());
					case '"': return new JSONValue(ParseString());
					case 't': ExpectWord("true"); return new JSONValue(true);
					case 'f': ExpectWord("false"); return new JSONValue(false);
					case 'n': ExpectWord("null"); return JSONValue.Null();
				}
				if (c == '-' || (c >= '0' && c <= '9'))
					return new JSONValue(ParseNumber());
				throw new FormatException("Unexpected '" + c + "' at " + pos);
			}

			private void ExpectWord(string word)
			{
				// CompareOrdinal compares only as much as remains of the text, so a truncated
				// "tru" differs from "true" and throws.
				if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
					throw new FormatException("Expected " + word + " at " + pos);
				pos += word.Length;
			}

			private double ParseNumber()
			{
				int start = pos;
				// Gathers any run of number characters and leaves validation to double.TryParse
				// with the invariant culture, so a run like "1-2" is rejected there.
				while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
					pos++;
				double number;
				if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					throw new FormatException("Bad number at " + start);
				return number;
			}

			private string ParseString()
			{
				Expect('"');
				var builder = new StringBuilder();
				while (true)
				{
					char c = Peek();
					pos++;
					if (c == '"')
						return builder.ToString();
					// Every character other than a backslash is copied unchanged.
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					char escape = Peek();
					pos++;
					switch (escape)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							int code;
							if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
								throw new FormatException("Bad \\u escape at " + pos);
							builder.Append((char)code);
							pos += 4;
							break;
						default:
							throw new FormatException("Bad escape '\\" + escape + "' at " + pos);
					}
				}
			}
		}
	}
}
