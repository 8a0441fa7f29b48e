/*
 * Every frame, copies the sharp-shot score into the counter's character text field.
 */
using UnityEngine;

public class SharpShotUpdateHud : MonoBehaviour
{
	public SharpShotGameSceneAdditions Controller;
	public GameObject ScoreCounter;

	void Update()
	{
		var textField = ScoreCounter.GetComponent<CharacterArrayTextField>();
		textField.Text = Controller.SharpShotGame.CurrentScore.ToString();
	}
}
