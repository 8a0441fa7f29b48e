/*
 * Exposes an ice logo texture kept in item slot zero of ResourceScript storage.
 */
using UnityEngine;

public class HomeTeamArenaResourcesScript : ResourceScript
{
	private const int IceLogoIndex = 0;

	public Texture2D IceLogo
	{
		get { return FetchItem<Texture2D>(IceLogoIndex); }
		set { StoreItem(IceLogoIndex, value); }
	}
}
