/*
 * A Dictionary that serializes itself as two parallel arrays, "keys" and "values", and rebuilds
 * its entries from them in the deserialization constructor. The pair of arrays stands in for the
 * dictionary's internal state when it is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializable {
	public SerializableDictionary() : base() { }

	public SerializableDictionary(int capacity) : base(capacity) { }

	public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

	public SerializableDictionary(SerializationInfo info, StreamingContext context) {
		TKey[] keys = info.GetValue("keys", typeof(TKey[])) as TKey[];
		TValue[] values = info.GetValue("values", typeof(TValue[])) as TValue[];
		
		// Missing arrays or arrays of different lengths make the stored pairs unmatchable, so
		// loading fails with a SerializationException.
		if (keys == null || values == null || keys.Length != values.Length) {
			throw new SerializationException("Serializable dictionary has invalid data stored.");
		}

		for (int i = 0, length = keys.Length; i < length; i++) {
			// Assigning through the indexer means a repeated key keeps its last value instead of
			// throwing.
			this[keys[i]] = values[i];
		}
	}

	void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
		int count = Count;
		TKey[] keys = new TKey[count];
		TValue[] values = new TValue[count];

		int index = 0;
		// Both arrays are filled in the same enumeration order, so index i in keys pairs with
		// index i in values.
		foreach (KeyValuePair<TKey, TValue> kvp in this) {
			keys[index] = kvp.Key;
			values[index] = kvp.Value;
			index++;
		}

		info.AddValue("keys", keys, typeof(TKey[]));
		info.AddValue("values", values, typeof(TValue[]));
	}

	public override string ToString() {
		StringBuilder builder = new StringBuilder();
		builder.Append("[SerializableDictionary: {");
		foreach (KeyValuePair<TKey, TValue> kvp in this) {
			builder.Append(kvp.Key.ToString());
			builder.Append("=");
			builder.Append(kvp.Value.ToString());
			builder.Append(", ");
		}
		// Drops the trailing ", " left by the last entry. An empty dictionary gives
		// "[SerializableDictionary: {}]".
		if (Count > 0) {
			builder.Remove(builder.Length - 2, 2);
		}
		builder.Append("}]");
		return builder.ToString();
	}
}
