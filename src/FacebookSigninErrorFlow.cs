/*
 * Runs the recovery dialogs shown when the save is tied to a Facebook account that is not the one
 * signed in. A sign-back-in prompt comes first; if the player refuses, a confirmation follows
 * whose wording and outcome depend on switchAccount. Accepting sign-in hands over to
 * FacebookSigninFlow, skipping its explanation dialog, while confirming a switch resets the game
 * and reopens the sign-in dialog.
 */
using UnityEngine;
using System.Collections;
using Rebar;
using Rebar.Util;
using System.Collections.Generic;

public class FacebookSigninErrorFlow
{
	private SaveGame saveGame;
	private bool switchAccount;
	private MessageQueue Queue;
	private IEnumerable<string> loginPermissions;

	public FacebookSigninErrorFlow(SaveGame saveGame, bool switchAccount, MessageQueue queue, IEnumerable<string> loginPermissions = null)
	{
		this.loginPermissions = loginPermissions;

		this.saveGame = saveGame;
		this.switchAccount = switchAccount;
		this.Queue = queue;
		if (Queue == null)
			Queue = MessageQueue.GameMessages;
	}

	public void StartFlow()
	{
		Queue.QueueMessage(new ScenePrefabDialogMessage("SignBackInDialog",
			delegate(GameObject loadedObject)
			{
				var signInErrorDialog = loadedObject.GetComponent<SignInErrorDialog> ();
				signInErrorDialog.ProfileName = saveGame.Identity.IdentityName ?? "Unknown Profile";
				signInErrorDialog.LastSynced = TelratraSaveManager.Instance.LastSync;
				// Relabels the refusal button for the two cases that ConfirmCallback handles
				// differently.
				signInErrorDialog.DontLoginOptionTitle = switchAccount ? "Switch Account" : "Continue without saving";
			}),
		SignBackInCallback);

	}

	private void SignBackInCallback(MessageQueue.MessageResult result)
	{
		if (result.Result == Dialog.Result.Yes)
		{
			new FacebookSigninFlow(saveGame, Queue, FacebookSigninFlow.Style.Normal, loginPermissions).StartFlowAfterUserChoosesToSignIn();
		}
		else
		{
			Queue.QueueMessage(new ScenePrefabDialogMessage("ConfirmDialog",
				delegate(GameObject loadedObject)
				{
					var confirmDialog = loadedObject.GetComponent<ConfirmDialog>();
					if (switchAccount)
					{
						confirmDialog.CriticalMessage = "Your unsaved progress will be lost.";
						confirmDialog.Message = "Are you sure you want to switch accounts?";
					}
					else
					{
						confirmDialog.CriticalMessage = "Your data won't be backed up.";
						confirmDialog.Message = "Are you sure you want to continue without saving?";
					}
				}), ConfirmCallback);
		}
	}

	private void ConfirmCallback(MessageQueue.MessageResult result)
	{
		if (result.Result == Dialog.Result.Yes)
		{
			// Confirming a switch signs out and resets the game, then reopens the dialog on a
			// deferred call so it uses the new CurrentSaveGame.
			if (switchAccount)
			{
				TelratraSaveManager.Instance.SignOutAndResetGame();
				ThreadingUtil.Instance.RunLater(delegate
					{
						FacebookSigninDialogManager.DisplayFacebookDialog(TelratraSaveManager.Instance.CurrentSaveGame, Queue);
					}, 0);
			}
		}
		else
		{
			// Declining the continue-without-saving confirmation loops back to the sign-back-in
			// prompt; declining a switch just closes.
			if (!switchAccount)
			{
				StartFlow();
			}
		}
	}
}
