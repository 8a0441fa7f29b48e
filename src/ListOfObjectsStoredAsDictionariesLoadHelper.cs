/*
 * Maps the dictionary entries of a loosely typed list through a selector and skips every other
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ListOfObjectsStoredAsDictionariesLoadHelper
{
	public static IEnumerable<T> SelectDictionariesInList<T>(this IEnumerable<object> list, Func<Dictionary<string, object>, T> selector)
	{
		// A null list becomes an empty sequence.
		if (list == null)
		{
			return new T[0];
		}
		return list.OfType<Dictionary<string, object>>().Select(
			(Dictionary<string, object> d) => selector(d)
		);
	}
}
