/*
 * Lets a signed-in player switch accounts: after confirmation it saves the game behind a
 * cancellable wait dialog, then signs out, resets the game and reopens the sign-in dialog.
 * waitMessage doubles as a cancel flag shared by CancelSignOut, the save callback and
 * HideProgressDialog; once it is null, a late save result does nothing. A failed save offers a
 * two-step confirmation before signing out without saving.
 */
using UnityEngine;
using System.Collections;
using Rebar;
using Rebar.Util;
using Rebar.Saving;

public class FacebookSignoutFlow
{
	private ScenePrefabDialogMessage waitMessage;
	private MessageQueue Queue;

	public FacebookSignoutFlow(SaveGame saveGame, MessageQueue queue)
	{
		if (queue == null)
		{
			Queue = MessageQueue.GameMessages;
		}
		else
		{
			Queue = queue;
		}

	}

	public void StartFlow()
	{
		Queue.QueueMessage(new ScenePrefabDialogMessage("SwitchAccountDialog", null), SwitchAccountDialogCallback);
	}

	private void SwitchAccountDialogCallback(MessageQueue.MessageResult result)
	{
		if (result.Result == Dialog.Result.Yes)
		{
			if (TelratraSaveManager.Instance.Backing.SupportsSyncing)
			{
				SaveGameThenSignOut();
			}
			else
			{
				// Even without sync support, sign-out goes ahead once the error is acknowledged.
				ShowUnsupportedErrorBeforeSigningOut();
			}
		}
	}

	private void ShowUnsupportedErrorBeforeSigningOut()
	{
		Queue.QueueMessage(new DialogMessage(
			"Unknown error initializing game saving system. Please contact support@studio.example.",
			"Error", "OK"),
			delegate(MessageQueue.MessageResult r) {
				SaveGameThenSignOut();
			});
	}

	/// <summary>
	/// Saving the user's data and showing the user being signed out is decoupled, but using the sync callback makes it appear
	/// as one big step. Use waitMessage as signal that the user canceled this operation.
	/// </summary>
	private void SaveGameThenSignOut()
	{
		waitMessage = new ScenePrefabDialogMessage("WaitDialog",
			(GameObject loadedObject) => {
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog> ();
			waitDialog.CancelButtonVisible = true;
			waitDialog.TitleText = "Switch Accounts";
			waitDialog.Message = "Saving game...";
		});
		Queue.QueueMessage(waitMessage, CancelSignOut);
		var result = TelratraSaveManager.Instance.SaveData(true, false, delegate(SaveManager<MainData, SaveGame>.SyncResult syncResult) {
			if (waitMessage == null) // This is a flag that the user canceled
				return;
			switch (syncResult)
			{
			case SaveManager<MainData, SaveGame>.SyncResult.Success:
				FinishSignOut();
				break;
			// A conflict only closes the wait dialog and leaves the player signed in.
			case SaveManager<MainData, SaveGame>.SyncResult.Conflict:
				HideProgressDialog();
				break;
			case SaveManager<MainData, SaveGame>.SyncResult.Failed:
			case SaveManager<MainData, SaveGame>.SyncResult.Error:
				// A failed save asks Logout or Cancel, then asks for a second confirmation, before
				// signing out without saving.
				Queue.QueueMessage(
					new DialogMessage(
					"An error occurred while saving and your game was not saved.",
					"Game not saved", "Logout", "Cancel"),
					delegate(MessageQueue.MessageResult r) {
						if (r.Result == Dialog.Result.Yes)
						{
							Queue.QueueMessage(
							new ScenePrefabDialogMessage(
							"ConfirmDialog",
							(GameObject confirmObject) => {
								ConfirmDialog confirmDialog = confirmObject.GetComponent<ConfirmDialog> ();
								confirmDialog.CriticalMessage = "Your unsaved progress will be lost.";
								confirmDialog.Message = "Are you sure you want to continue sign out?";
							}),
							delegate(MessageQueue.MessageResult confirmResult) {
								if (confirmResult.Result == Dialog.Result.Yes)
								{
									FinishSignOut();
								}
							});
						}
					});
				// The wait dialog is dismissed at once, while the queued questions are still
				// pending.
				HideProgressDialog();
				break;
			}
		});
		// When SaveData reports that nothing needs saving, or syncing is unsupported, no sync
		// result is awaited and sign-out finishes immediately.
		if (result == SaveManager<MainData, SaveGame>.SaveResult.NotRequired)
		{
			FinishSignOut();
		}
		else if (!TelratraSaveManager.Instance.Backing.SupportsSyncing)
		{
			FinishSignOut();
		}
	}

	private void CancelSignOut(MessageQueue.MessageResult result)
	{
		// Only an explicit Cancel result clears the flag here; HideProgressDialog removes with
		// Dismissed and clears it itself.
		if (result.Result == Dialog.Result.Cancel)
		{
			waitMessage = null; // This is how we tell the other places not to send any more messages.
		}
	}

	private void HideProgressDialog()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		if (waitMessage != null)
		{
			Queue.Remove(waitMessage, Dialog.Result.Dismissed);
			waitMessage = null;
		}
	}

	private void FinishSignOut()
	{
		// Do the actual sign-out
		HideProgressDialog();

		NotificationCenter.DefaultCenter.RemoveObserver(this);
		// The game is reset first, and the sign-in dialog is then reopened on a deferred call so
		// it is built from the new CurrentSaveGame.
		TelratraSaveManager.Instance.SignOutAndResetGame();

		// Back out of all the dialogs and display the box again

		ThreadingUtil.Instance.RunLater(delegate
			{
				FacebookSigninDialogManager.DisplayFacebookDialog(TelratraSaveManager.Instance.CurrentSaveGame, Queue);
			}, 0);
	}
}
