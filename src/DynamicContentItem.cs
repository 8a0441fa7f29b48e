/*
 * Base for one scroll-view cell: the view pushes the save game, Belvaren and extra context into
 * it, then calls SetItem.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public abstract class DynamicContentItem : MonoBehaviour
{
	public SaveGame SaveGame;
	public Belvaren Belvaren;
	public Dictionary<string, object> OtherContext;

	public abstract void SetItem(object item);

	protected T GetContext<T>(string name) where T : class
	{
		return OtherContext.Get<T, string, object>(name, null);
	}
}
