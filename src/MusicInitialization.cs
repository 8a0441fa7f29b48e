using UnityEngine;

/* Blank music manager, loads a generic Music script in Awake, so it can be accessed from anywhere.
 * Is example of how needed should become more specific. Should have an array of AssetRef for each game that is needed (namely Play and Tournament) */

public class MusicInitialization : MonoBehaviour
{
	public MenuMusic.SituationalMusic[] Music;
	
	/// <summary>
	/// The assets are assigned right after AddComponent, so MenuMusic's Awake runs before
	/// MusicAssets is set.
	/// </summary>
	void DoInitialization()
	{
		// then create MusicPlayer for placing on
		GameObject musicPlayer = new GameObject("MusicPlayer", new System.Type[]{typeof(MenuMusic)});
		musicPlayer.GetComponent<MenuMusic>().MusicAssets = Music;	// assign assetrefs in Unity3D
	}
}
