/*
 * Hands the dialog prefabs assigned in the inspector to Dialog, so ShowAlert can instantiate them.
 */
using UnityEngine;

public class DialogInitialization : MonoBehaviour
{
	public GameObject[] DialogPrefabs;

	private void DoInitialization()
	{
		Dialog.InitializeWithDialogPrefab(DialogPrefabs);
	}
}
