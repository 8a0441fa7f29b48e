/*
 * Typed lookups and helpers for dictionaries, mostly string-to-object maps. The Get overloads with
 * a result type R, and TryGetValue, share one path: a null dictionary or missing key gives the
 * default, a value already of type R is cast, and any other value goes through Convert.ChangeType,
 * with a failed conversion falling back to the default. GetChildDictionary walks nested maps
 * through Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rebar.Util
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// For example, a stored int 5 read as string comes back as "5" via ChangeType, while a
		/// stored "abc" read as int throws inside ChangeType and defaultValue is returned.
		/// </summary>
		public static R Get<R, K, V>(this IDictionary<K, V> dict, K key, [Optional] R defaultValue) where R : V where K : class
		{
			if (dict == null) {
				return defaultValue;
			}

			V v;
			if (dict.TryGetValue(key, out v)) {
				if (v is R) {
					return (R)v;
				}

				try {
					return (R)Convert.ChangeType(v, typeof(R));
				} catch (Exception ex) {
					// pass
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// The priority attribute makes string-to-object lookups resolve to this form when other
		/// Get overloads also fit.
		/// </summary>
		[System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
		public static R Get<R>(this IDictionary<string, object> dict, string key, [Optional] R defaultValue)
		{
			return Get<R, string, object>(dict, key, defaultValue);
		}

		/// <summary>
		/// This form does no conversion. defaultValue is used only when it already is a V, so a
		/// default of 0 on a long-valued map is a boxed int, fails the check, and default(V) is
		/// returned.
		/// </summary>
		public static V Get<K, V>(this IDictionary<K, V> dict, K key, object defaultValue = null)
		{
			V v;
			if (dict != null && dict.TryGetValue(key, out v)) {
				return v;
			}
			return defaultValue is V ? (V)defaultValue : default(V);
		}

		/// <summary>A copy of the dictionary with the entries of each of the others put over it, in order.</summary>
		public static Dictionary<string, object> MergeDictionary(this Dictionary<string, object> dict, IDictionary<string, object>[] others)
		{
			var merged = new Dictionary<string, object>(dict);
			foreach (var other in others) {
				if (other == null) {
					continue;
				}
				foreach (var entry in other) {
					merged[entry.Key] = entry.Value;
				}
			}
			return merged;
		}

		/// <summary>
		/// This form exists for int keys, which the first form's K : class constraint rules out.
		/// </summary>
		public static R Get<R, V>(this IDictionary<int, V> dict, int key, [Optional] R defaultValue) where R : V
		{
			if (dict == null) {
				return defaultValue;
			}

			V v;
			if (dict.TryGetValue(key, out v)) {
				if (v is R) {
					return (R)v;
				}

				try {
					return (R)Convert.ChangeType(v, typeof(R));
				} catch (Exception ex) {
					// pass
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// value stays default(R) whenever false is returned, including after a failed conversion.
		/// </summary>
		public static bool TryGetValue<R, K, V>(this IDictionary<K, V> dict, K key, out R value) where R : V
		{
			value = default(R);
			if (dict == null) {
				return false;
			}

			V v;
			if (dict.TryGetValue(key, out v)) {
				if (v is R) {
					value = (R)v;
					return true;
				}

				try {
					value = (R)Convert.ChangeType(v, typeof(R));
					return true;
				} catch (Exception ex) {
					// pass
				}
			}

			return false;
		}

		/// <summary>
		/// A stored List&lt;object&gt; is returned itself, not copied. A string is split only when
		/// a separator other than '\0' is given, so "a,b" with ',' gives two items. Other values
		/// become a one-item list, and a missing key gives null.
		/// </summary>
		public static List<object> GetList<K>(this IDictionary<K, object> dict, K key, char separator = '\0')
		{
			object value;
			if (dict.TryGetValue(key, out value)) {
				if (value is List<object>) {
					return (List<object>) value;
				}
				if (value is string && separator != '\0') {
					return new List<object>(((string)value).Split(separator));
				}
				return new List<object>() { value };
			}
			return null;
		}

		/// <summary>
		/// A missing or non-dictionary level yields a fresh empty dictionary that is not stored
		/// back, so later keys find nothing and the result is empty. With no keys, dict itself is
		/// returned.
		/// </summary>
		public static Dictionary<string, object> GetChildDictionary (this Dictionary<string, object> dict, params string[] keys)
		{
			Dictionary<string, object> child = dict;
			for (int i=0; i<keys.Length; i++) {
				child = child.Get(keys[i], new Dictionary<string, object>());
			}
			return child;
		}

		/// <summary>
		/// XOR makes the result independent of enumeration order, and a null value contributes 13
		/// in place of a hash code.
		/// </summary>
		public static long DeepHashCode<K,V>(this Dictionary<K,V> dict)
		{
			long hash = 0;
			foreach (K key in dict.Keys) {
				hash = hash ^ key.GetHashCode() ^ (dict[key] != null ? dict[key].GetHashCode() : 13);
			}
			return hash;
		}

		/// <summary>
		/// Removing the key first keeps Add from throwing on a key that already exists.
		/// </summary>
		public static void Put<K,V>(this Dictionary<K,V> dict, K key, V value)
		{
			if (dict.ContainsKey(key)) {
				dict.Remove(key);
			}
			dict.Add(key, value);
		}

		/// <summary>
		/// Equal counts plus every key of dict being found in otherDict means the key sets match.
		/// Without a comparer, object.Equals treats two nulls as equal.
		/// </summary>
		public static bool DictionaryEquals<K,V>(this Dictionary<K,V> dict, Dictionary<K,V> otherDict, System.Collections.Generic.IEqualityComparer<V> comparer = null)
		{
			if (otherDict == null) {
				return false;
			}
			if (dict.Count != otherDict.Count) {
				return false;
			}

			foreach (KeyValuePair<K,V> kvp in dict) {
				V otherValue;
				if (!otherDict.TryGetValue(kvp.Key, out otherValue)) {
					return false;
				}
				if (comparer != null) {
					if (!comparer.Equals(kvp.Value, otherValue)) {
						return false;
					}
				} else if (!object.Equals(kvp.Value, otherValue)) {
					return false;
				}
			}
			return true;
		}
	}
}
