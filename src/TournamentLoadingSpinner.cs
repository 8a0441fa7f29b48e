/*
 * Shows or hides the spinner by toggling its own GameObject's active state.
 */
using UnityEngine;

public class TournamentLoadingSpinner : MonoBehaviour
{
	public bool Loading
	{
		get
		{
			return gameObject.activeSelf;
		}
		set
		{
			gameObject.SetActive(value);
		}
	}
}
