using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dialog of the game scene, bound to the scene's controller when it is queued.
/// </summary>
public class GameSceneDialog : MonoBehaviour
{
	public GameSceneController Controller { get; private set; }

	/// <summary>What the dialog was queued with (for example the game-over details).</summary>
	public IDictionary<string, object> UserInfo { get; set; }

	public void SetController(GameSceneController controller)
	{
		Controller = controller;
	}
}
