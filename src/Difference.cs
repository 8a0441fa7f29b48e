/*
 * Records named changes between two saved games as a dotted path plus an old and a new value, each
 * turned into display text only when asked for with a SaveGame. Each Difference holds two
 * fetchers, one per side, and the caller passes the matching game to GetOriginalValue or
 * GetNewValue. The static helpers compare plain values, sequences or dictionaries, and append a
 * Difference to the caller's list for each mismatch.
 */
using System;
using System.Collections.Generic;

public class Difference
{
	public interface ValueFetcher
	{
		string GetValue(SaveGame value);
	}

	/// <summary>
	/// Keeps a raw value and formats it lazily, so a formatter can use the game that is passed in.
	/// </summary>
	public class GenericValueFetcher<T> : ValueFetcher
	{
		private T value;
		private Func<SaveGame, T, string> valueFormatter;

		public GenericValueFetcher(T value, Func<SaveGame, T, string> valueFormatter)
		{
			this.value = value;
			this.valueFormatter = valueFormatter;
		}

		string ValueFetcher.GetValue(SaveGame game)
		{
			return valueFormatter(game, value);
		}
	}
	public readonly string Path;
	private ValueFetcher originalValueFetcher;
	private ValueFetcher newValueFetcher;

	public Difference(string path, string originalValue, string newValue)
	{
		Path = path;
		// Fixed strings ignore the game and return the stored text unchanged.
		originalValueFetcher = new GenericValueFetcher<string>(originalValue, (SaveGame g, string s) => s);
		newValueFetcher = new GenericValueFetcher<string>(newValue, (SaveGame g, string s) => s);
	}

	public Difference(string path, ValueFetcher originalValue, ValueFetcher newValue)
	{
		Path = path;
		originalValueFetcher = originalValue;
		newValueFetcher = newValue;
	}

	public string GetOriginalValue(SaveGame originalGame)
	{
		return originalValueFetcher.GetValue(originalGame);
	}

	public string GetNewValue(SaveGame newGame)
	{
		return newValueFetcher.GetValue(newGame);
	}

	/// <summary>
	/// Adds nothing when the two values are equal; the same formatter renders both sides.
	/// </summary>
	public static void AddNewIfDifferent<T>(List<Difference> differences, string prefix, string name, T originalValue, T newValue, Func<SaveGame, T, string> formatValue = null) where T : IEquatable<T>
	{
		if(!EqualityComparer<T>.Default.Equals(originalValue, newValue))
		{
			if(formatValue == null)
			{
				formatValue = (SaveGame game, T value) => value.ToString();
			}
			differences.Add(new Difference(prefix + "." + name,
				new GenericValueFetcher<T>(originalValue, formatValue),
				new GenericValueFetcher<T>(newValue, formatValue)
			));
		}
	}

	/// <summary>
	/// Both sequences are walked in step and each pair is compared by its ToString text under the
	/// index path, such as prefix.name.0.
	/// </summary>
	public static void AddForEachListItemDifferent<T>(List<Difference> differences, string prefix, string name, IEnumerable<T> originalValue, IEnumerable<T> newValue) where T : IEquatable<T>
	{
		string elementPrefix = prefix + "." + name;
		IEnumerator<T> originalEnumerator = originalValue.GetEnumerator();
		IEnumerator<T> newEnumerator = newValue.GetEnumerator();

		bool movedOriginal = true;
		bool movedNew = true;
		int index = 0;
		do
		{
			// The && stops MoveNext from being called again on a sequence that has already ended.
			movedOriginal = movedOriginal && originalEnumerator.MoveNext();
			movedNew = movedNew && newEnumerator.MoveNext();

			string id = index.ToString();
			if(movedOriginal && movedNew)
			{
				AddNewIfDifferent(differences, elementPrefix, id, originalEnumerator.Current.ToString(), newEnumerator.Current.ToString());
			}
			else if(movedOriginal)
			{
				differences.Add(new Difference(elementPrefix + "." + id, originalEnumerator.Current.ToString(), (string)null));
			}
			else if(movedNew)
			{
				differences.Add(new Difference(elementPrefix + "." + id, (string)null, newEnumerator.Current.ToString()));
			}
			index++;
		}
		while(movedOriginal || movedNew);
	}

	// Formats an integer by adding one for use with a zero-based index.
	public static string DisplayPlusOne(SaveGame ignoredGame, int value)
	{
		return (value + 1).ToString();
	}

	public static void AddForEachDictionaryEntryDifferent<TKey, TValue>(List<Difference> differences, string prefix, string name, IDictionary<TKey, TValue> originalValue, IDictionary<TKey, TValue> newValue, Func<TKey, string> getKeyName = null, Func<SaveGame, TKey, TValue, string> formatValue = null) where TValue : IEquatable<TValue>
	{
		if(getKeyName == null)
		{
			getKeyName = (TKey k) => k.ToString();
		}

		if(formatValue == null)
		{
			// A value missing on one side is shown as null, as the list differences show it
			formatValue = (SaveGame g, TKey k, TValue v) => v == null ? null : v.ToString();
		}

		string elementPrefix = prefix + "." + name;

		// Keys in the new dictionary are checked first, and keys found only in the original are
		// checked after them.
		foreach(TKey key in newValue.Keys)
		{
			TValue oldValue;
			if(!originalValue.TryGetValue(key, out oldValue))
			{
				// A key missing from the original is compared as default(TValue), so a new value
				// that equals the default adds no difference.
				oldValue = default(TValue);
			}

			// The copy gives each lambda its own key to pass to formatValue when the value is
			// rendered later.
			TKey thisKey = key;
			AddNewIfDifferent(differences, elementPrefix, getKeyName(key), oldValue, newValue[key],
				(SaveGame saveGame, TValue value) => formatValue(saveGame, thisKey, value));
		}

		foreach(TKey key in originalValue.Keys)
		{
			if(!newValue.ContainsKey(key))
			{
				TKey thisKey = key;
				AddNewIfDifferent(differences, elementPrefix, getKeyName(key), originalValue[key], (TValue)default(TValue),
					(SaveGame saveGame, TValue value) => formatValue(saveGame, thisKey, value));
			}
		}
	}
}
