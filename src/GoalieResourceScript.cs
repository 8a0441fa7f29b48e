/*
 * Exposes a goalie pads texture kept in item slot zero of ResourceScript storage.
 */
using UnityEngine;

public class GoalieResourceScript : ResourceScript
{
	private const int PadsIndex = 0;

	public Texture2D GoaliePadsTexture
	{
		get { return FetchItem<Texture2D>(PadsIndex); }
		set { StoreItem(PadsIndex, value); }
	}
}
