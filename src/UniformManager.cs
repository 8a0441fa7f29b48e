/*
 * Builds and caches one uniform texture per player index, 0 or 1. It renders custom text through a
 * reused UniformTextureCreator instance, or falls back to the resource's ready-made texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class UniformManager : MonoBehaviour
{
	public GameSceneController Controller;

	public GameObject UniformTextureCreatorPrefab;

	/// <summary>
	/// Both arrays hold two slots, so any index other than 0 or 1 throws.
	/// </summary>
	Texture[] renderedUniforms = new Texture[2];

	UniformTextureCreator[] uniformCreators = new UniformTextureCreator[2];
	
	public Texture UniformForPlayer(int playerIndex) {
		if (renderedUniforms[playerIndex] == null) {
			UniformResourceScript res = Controller.GetUniformResources(playerIndex);
			// Custom rendering needs exactly one font glyph for each entry in CharacterOrder;
			// anything else uses UniformTexture as is.
			if (res.FontCharacters != null && res.FontCharacters.Length == UniformResourceScript.CharacterOrder.Length) {
				GameObject go;
				if (uniformCreators[playerIndex] == null) {
					go = (GameObject)GameObject.Instantiate(UniformTextureCreatorPrefab);
					uniformCreators[playerIndex] = go.GetComponent<UniformTextureCreator>();
				}else{
					go = uniformCreators[playerIndex].gameObject;
					go.SetActive(true);
				}
				Player player = Controller.Game.Players[playerIndex];
				uniformCreators[playerIndex].SetTeamResources(res, player.Name, player.Number, player.SkinColor);
				renderedUniforms[playerIndex] = uniformCreators[playerIndex].Texture;
				// The creator is switched off once its texture is taken and switched back on when
				// reused.
				go.SetActive(false);
			}else{
				renderedUniforms[playerIndex] = res.UniformTexture;
			}
		}
		return renderedUniforms[playerIndex];
	}
}
