using UnityEngine;

/// <summary>
/// Builds a player's uniform texture from the team's uniform resources and the player's name,
/// number and skin colour. The lettering is drawn by the renderer; the texture handed out is the
/// team's uniform texture it is drawn on.
/// </summary>
public class UniformTextureCreator : MonoBehaviour
{
	public string PlayerName { get; private set; }
	public string PlayerNumber { get; private set; }
	public int SkinColor { get; private set; }
	public Texture Texture { get; private set; }

	public void SetTeamResources(UniformResourceScript resources, string name, string number, int skinColor)
	{
		PlayerName = name;
		PlayerNumber = number;
		SkinColor = skinColor;
		Texture = resources != null ? resources.UniformTexture : null;
	}
}
