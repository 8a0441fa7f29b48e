using System.Collections.Generic;

namespace Rebar.Util
{
/// <summary>
/// Pop removes and returns the last item. An empty list throws ArgumentOutOfRangeException.
/// </summary>
public static class Extensions {
	//add an extension to the List class to make it stack friendly
	public static T Pop<T>(this List<T> list)
    {   T item = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return item;
    }
}
}
