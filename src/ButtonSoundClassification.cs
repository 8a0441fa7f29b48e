/*
 * Enumerates the sound categories a button can play; None is zero and so the default.
 */
using UnityEngine;

public enum ButtonSoundClassification
{
	None,
	Standard,
	Back,
	Start,
	Purchase
}
