/*
 * Exposes a puck texture and two particle prefabs, one general and one for when a goal is made,
 * through fixed ResourceScript item slots.
 */
using UnityEngine;

[System.Serializable]
public class PuckResources : ResourceScript
{
	/// <summary>
	/// These slot numbers fix where each item lives in the underlying storage; changing one changes
	/// which stored item its property reads.
	/// </summary>
	private const int TextureIndex = 0;
	private const int CustomParticlesObjectIndex = 1;
    private const int CustomParticlesWhenGoalMadeIndex = 2;

	public Texture2D Texture 
	{
		get { return FetchItem< Texture2D >( TextureIndex ); }
		set { StoreItem( TextureIndex, value ); }
	}

	public GameObject CustomParticlesObject
	{
		get { return FetchItem< GameObject >( CustomParticlesObjectIndex ); }
		set { StoreItem( CustomParticlesObjectIndex, value ); }
	}

    public GameObject CustomParticlesWhenGoalMade
    {
        get { return FetchItem< GameObject >( CustomParticlesWhenGoalMadeIndex ); }
        set { StoreItem( CustomParticlesWhenGoalMadeIndex, value ); }
    }
}
