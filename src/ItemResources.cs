/*
 * Exposes an icon sprite kept in item slot zero of ResourceScript storage.
 */
using UnityEngine;

[System.Serializable]
public class ItemResources : ResourceScript
{
	private const int IconIndex = 0;

	public Sprite Icon
	{
		get { return FetchItem<Sprite>(IconIndex); }
		set { StoreItem( IconIndex, value); }
	}
}
