/*
 * Keeps JSON values in the order added and stores JSONValue.Null() in place of a null, both on Add
 * and on indexed set, so ToList and Write can call each element without a null check. ToString
 * builds compact JSON through Write, which appends into a StringBuilder passed in by the caller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Rebar.Util
{
	/// <summary>An ordered list of JSON values.</summary>
	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public void Add(JSONValue value)
		{
			values.Add(value ?? JSONValue.Null());
		}

		public int Length { get { return values.Count; } }

		public JSONValue this[int index]
		{
			get { return values[index]; }
			set { values[index] = value ?? JSONValue.Null(); }
		}

		public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>The values in their plain .NET form (see JSONValue.ToObject).</summary>
		public List<object> ToList()
		{
			var list = new List<object>(values.Count);
			foreach (JSONValue value in values)
				list.Add(value.ToObject());
			return list;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			Write(builder);
			return builder.ToString();
		}

		internal void Write(StringBuilder builder)
		{
			builder.Append('[');
			// A comma goes before every element but the first, so two values come out as [a,b]
			// with no trailing comma.
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
					builder.Append(',');
				values[i].Write(builder);
			}
			builder.Append(']');
		}
	}
}
