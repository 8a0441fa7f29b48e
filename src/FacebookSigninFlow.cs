/*
 * Drives a Facebook sign-in from the explanation dialog through login to linking the save to the
 * account. StartFlow shows the dialog for the chosen Style. A Yes with internet leads to
 * StartFlowAfterUserChoosesToSignIn, which logs in directly when signed out; when already signed
 * in, it logs out and back in so the requested permissions are asked for again.
 * DoLoginWithProgressDialog keeps a wait dialog up over the login and LinkAccount calls and
 * reopens the explanation dialog if login fails. waitMessage holds the one wait dialog so that
 * HideProgressDialog can dismiss it.
 */
using UnityEngine;
using System.Collections;
using Rebar;
using Rebar.Util;
using Rebar.Saving;
using System;
using Facebook.Unity;
using System.Collections.Generic;

/// <summary>
/// This is in charge of showing the user the Facebook sign-in dialog, which includes the login flow and possibly requesting permissions.
/// </summary>
public class FacebookSigninFlow
{
	public enum Style
	{
		Normal,
		ConnectWithFriends
	}

	private SaveGame saveGame;
	private ScenePrefabDialogMessage waitMessage;
	private MessageQueue Queue;
	private Style MyStyle;
	private IEnumerable<string> loginPermissions;

	public FacebookSigninFlow(SaveGame saveGame, MessageQueue queue, Style style, IEnumerable<string> loginPermissions)
	{
		this.loginPermissions = loginPermissions;

		this.saveGame = saveGame;
		Queue = queue;
		MyStyle = style;
		if (Queue == null)
			Queue = MessageQueue.GameMessages;
	}

	public void StartFlow()
	{
		if (MyStyle == Style.Normal)
		{
			Queue.QueueMessage(new ScenePrefabDialogMessage("SignInDialog", null), SignInDialogCallback);
		}
		else
		{
			Queue.QueueMessage(new ScenePrefabDialogMessage("NewConnectDialog", null, true), SignInDialogCallback);
		}
	}

	public void StartFlowAfterUserChoosesToSignIn()
	{
		var state = IdentityProviderFacebook.Instance.AuthenticationState;
		switch (state)
		{
		case IdentityProvider.State.NotAuthenticated:
			DoLoginWithProgressDialog(delegate
				{
					// Re-display the sign-in explanation
					FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, Queue, MyStyle);
				});
			break;
		case IdentityProvider.State.Authenticated:
			// Permissions are re-checked only for the account the save belongs to; otherwise the
			// player is simply logged out and back in.
			if (loginPermissions != null && ! FacebookSigninDialogManager.SignedIntoWrongAccount(saveGame))
			{
				ShowProgressDialog();
				FacebookPermissions.RefreshPermissions(delegate(FacebookPermissions.Permission[] permissions)
				{
					bool hasDeclinedPermission = false;
					// One declined permission among those requested is enough to trigger the
					// reset.
					foreach (string permission in loginPermissions)
					{
						var permissionStatus = FacebookPermissions.GetStatus(permission);
						if (permissionStatus == FacebookPermissions.Status.Declined)
							hasDeclinedPermission = true;
					}
					if (hasDeclinedPermission)
					{
						// Clear all declined permissions before asking the user for permissions.
						FB.API("/me/permissions", HttpMethod.DELETE, delegate(Facebook.Unity.IGraphResult result) {
							HideProgressDialog();
							// The logout and new login go ahead even when the DELETE fails; the
							// error is only logged.
							if (result.Error != null)
								Debug.LogError(result.Error);

							LogoutAndLogBackIn();
						}, null);
					}
					else
					{
						HideProgressDialog();
						LogoutAndLogBackIn();
					}
				});
			}
			else
			{
				LogoutAndLogBackIn();
			}
			break;
		default:
			Queue.QueueMessage(new DialogMessage("Unexpected error. Try again later.", "Error", "OK"));
			break;
		}
	}

	private void LogoutAndLogBackIn()
	{
		IdentityProviderFacebook.Instance.Logout (delegate(IdentityProvider provider, IdentityProviderError? error) {
			// Login is attempted only from a clean NotAuthenticated state after logout.
			if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.NotAuthenticated)
			{
				Queue.QueueMessage(new DialogMessage("Unexpected error. Try again later.", "Error", "OK"));
				return;
			}

			DoLoginWithProgressDialog(delegate
				{
					// Re-display the sign-in explanation
					FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, Queue, MyStyle);
				});
		});
	}

	private void SignInDialogCallback(MessageQueue.MessageResult result)
	{
		if (result.Result == Dialog.Result.Yes)
		{
			// Without reachability the flow stops after the notice, and the player must start it
			// again.
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				StartFlowAfterUserChoosesToSignIn();
			}
			else
			{
				Queue.QueueMessage(new DialogMessage("Please check your connection and try again.", "No internet", "ok"));
			}
		}
		else if (result.Result == Dialog.Result.No)
		{

		}
	}

	private void DoLoginWithProgressDialog(Action reshowLastDialog)
	{
		//show that we're saving the user's progress
		TelratraSaveManager.Instance.SaveData(false, false, null);
		ShowProgressDialog();
		// Set before Login so the login call sees this flow's permissions, which may be null.
		IdentityProviderFacebook.Instance.LoginPermissions = loginPermissions;
		IdentityProviderFacebook.Instance.Login (delegate(IdentityProvider provider, IdentityProviderError? error) {
			if (!IdentityProviderFacebook.Instance.Authenticated)
			{
				HideProgressDialog();
				string errorMessage = null;
				// A user cancel reopens the explanation silently, and any other error code shows
				// its message first. A failed sign-in with no error value is reported as
				// unexpected.
				if (error.HasValue)
				{
					if(error.Value != IdentityProviderError.UserCanceled)
					{
						errorMessage = IdentityProviderErrorMethods.GetErrorMessage(error.Value);
					}
					else
					{
						errorMessage = null;
					}
				}
				else
				{
					errorMessage = "Unexpected error. Try again later.";
				}
				if (errorMessage != null)
				{
					Queue.QueueMessage(new DialogMessage(errorMessage, "Error", "OK"),
								       delegate(MessageQueue.MessageResult result) {
							reshowLastDialog();
						});
				}
				else
				{
					reshowLastDialog();
				}
			}
			else
			{
				// Once signed in, the save is linked to the account, and the wait dialog stays up
				// until the link's sync result arrives.
				TelratraSaveManager.Instance.LinkAccount(IdentityProviderFacebook.Instance,
							    delegate(SaveManager<MainData, SaveGame>.SyncResult result) {
						HideProgressDialog();

						if (result == SaveManager<MainData, SaveGame>.SyncResult.Error || result == SaveManager<MainData, SaveGame>.SyncResult.Failed)
						{
							// Sent to SystemMessages rather than to this flow's Queue.
							MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
								"Sign in was successful, but there was an error communicating with the sync server. Check your internet connection and try again.",
								"Error", "OK"));
						}
					}
				);
			}
		});
	}

	private void ShowProgressDialog()
	{
		waitMessage = new ScenePrefabDialogMessage("WaitDialog",
			delegate(GameObject loadedObject)
			{
				WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
				waitDialog.CancelButtonVisible = false;
			});
		Queue.QueueMessage(waitMessage);
	}

	private void HideProgressDialog()
	{
		if (waitMessage != null)
		{
			// Clearing waitMessage makes a second call a no-op.
			Queue.Remove(waitMessage, Dialog.Result.Dismissed);
			waitMessage = null;
		}
	}
}
