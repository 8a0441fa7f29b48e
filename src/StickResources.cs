/*
 * Exposes a texture and a custom stick object stored in fixed slots 0 and 1 of ResourceScript's
 * serialized storage.
 */
using UnityEngine;

public class StickResources : ResourceScript
{
	private const int TextureIndex = 0;
	private const int CustomStickObjectIndex = 1;
	
	public Texture2D Texture {
		get { return FetchItem<Texture2D>(TextureIndex); }
		set { StoreItem(TextureIndex, value); }
	}
	
	public GameObject CustomStickObject {
		get { return FetchItem<GameObject>(CustomStickObjectIndex); }
		set { StoreItem(CustomStickObjectIndex, value); }
	}
}
