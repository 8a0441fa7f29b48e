/*
 * Registers this object as the MessageQueue dialog root, and on destroy clears it only if it is
 * still registered.
 */
using UnityEngine;

public class DialogRoot : MonoBehaviour
{
	public RectTransform NewUIRoot;

	private void Start()
	{
		MessageQueue.SetDialogRoot(gameObject, NewUIRoot);
	}

	private void OnDestroy()
	{
		if(MessageQueue.DialogRoot == gameObject)
		{
			MessageQueue.SetDialogRoot(null, null);
		}
	}
}
