using UnityEngine;

/// <summary>
/// Builds a player's uniform texture from the team's uniform resources. The player's name, number
/// and skin colour are lettered on by the renderer; the texture handed out is the team's uniform
/// texture it is drawn on.
/// </summary>
public class UniformTextureCreator : MonoBehaviour
{
	public Texture Texture { get; private set; }

	public void SetTeamResources(UniformResourceScript resources, string name, string number, int skinColor)
	{
		Texture = resources != null ? resources.UniformTexture : null;
	}
}
