/*
 * Holds an inspector-assigned array of team logo sprites for UI.
 */
using UnityEngine;

public class TeamLogos : MonoBehaviour 
{
	public Sprite[] UILogos;
}
