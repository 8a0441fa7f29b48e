/*
 * Sets the SpriteRenderer's sprite to the States entry at the given index.
 */
using UnityEngine;

public class IndicatorSprite : MonoBehaviour {

	public enum IndicatorState { Off, On }

	public Sprite[] States;

	public void SetState(int state)
	{
		GetComponent<SpriteRenderer>().sprite = States[state];
	}
}
