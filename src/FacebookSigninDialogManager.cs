using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Saving;
using System;
using Facebook.Unity;
using Rebar;

/// <summary>
/// Routes the player to the sign-in, sign-out or error dialog according to the current Facebook
/// authentication state and whether the save is linked to a different account.
/// </summary>
public static class FacebookSigninDialogManager
{
	/// <summary>
	/// This prevents notification receipts from disappearing, since notification order is
	/// undefined.
	/// </summary>
	static List<object> retainedNotificationReceipts = new List<object>();

	public static void DisplayFacebookDialog(SaveGame saveGame, MessageQueue queue, FacebookSigninFlow.Style style = FacebookSigninFlow.Style.Normal, IEnumerable<string> requiredPermissions = null)
	{
		switch (IdentityProviderFacebook.Instance.AuthenticationState)
		{
			case IdentityProvider.State.Authenticated:
				// Authenticated as someone other than the account the save is linked to, so offer
				// to sign back in or switch instead of signing out.
				if (SignedIntoWrongAccount(saveGame))
				{
					Debug.Log("Signed into the wrong account.");
					new FacebookSigninErrorFlow(saveGame, true, queue, requiredPermissions).StartFlow();
				}
				else
				{
					new FacebookSignoutFlow(saveGame, queue).StartFlow(); // Option to switch accounts
				}
				break;
			case IdentityProvider.State.NotAuthenticated:
				// A non-null save identity with no session means the save belongs to an account
				// that is no longer signed in.
				if (saveGame.Identity.ID != null)
				{
					Debug.Log("Not signed in, but game data is linked to Facebook");
					new FacebookSigninErrorFlow(saveGame, true, queue, requiredPermissions).StartFlow();
				}
				else
				{
					new FacebookSigninFlow(saveGame, queue, style, requiredPermissions).StartFlow();
				}
				break;
			case IdentityProvider.State.PreviouslyAuthenticated:
				queue.QueueMessage(new DialogMessage("Unexpected error. Try again later.", "Error", "OK"));
				break;
			case IdentityProvider.State.RestoringSession:
				queue.QueueMessage(new DialogMessage("Still trying to restore your last session. Try again later.", "Restoring session", "OK"));
				break;
			case IdentityProvider.State.SigningIn:
				queue.QueueMessage(new DialogMessage("Still signing in. Try again later", "Signing in", "OK"));
				break;
			case IdentityProvider.State.SigningOut:
				queue.QueueMessage(new DialogMessage("Still signing out. Try again later", "Signing out", "OK"));
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// False whenever not authenticated, so callers treat "not signed in" and "wrong account" as
	/// separate cases. An unlinked save (null ID) while signed in counts as the wrong account.
	/// </summary>
	public static bool SignedIntoWrongAccount(SaveGame saveGame)
	{
		if (IdentityProviderFacebook.Instance.Authenticated == false)
		{
			return false;
		}
		else
		{
			string identity = IdentityProviderFacebook.Instance.Identity;
			string saveGameIdentity = saveGame.Identity.ID;
			return (saveGameIdentity != identity);
		}
	}

	/// <summary>
	/// Check if FacebookPermissions are granted, and offer to let user grant them if they aren't.
	/// This will notify the queue (not a NotificationCenter notification object) when something
	/// happens that changes the state of permissions.
	/// </summary>
	public static void AskForPermissionsIfNecessary(SaveGame saveGame, MessageQueue queue, IEnumerable<string> requiredPermissions, Action runIfAllPermissionsGranted)
	{
		if (queue == null)
			queue = MessageQueue.GameMessages;

		// Set when a dialog flow was started, so the callback must wait for the queue to change
		// instead of running now.
		bool shouldDoPermissionsFlow = false;
		// If not logged in, login & refresh permissions
		if (!IdentityProviderFacebook.Instance.Authenticated || FacebookSigninDialogManager.SignedIntoWrongAccount(saveGame))
		{
			DisplayFacebookDialog(saveGame, queue, FacebookSigninFlow.Style.ConnectWithFriends, requiredPermissions);
			shouldDoPermissionsFlow = true;
		}

		// If logged in but at least one permission wasn't granted, start the permission request flow
		if (!shouldDoPermissionsFlow)
		{
			if (!CheckIfPermissionsGranted(requiredPermissions))
			{
				new FacebookSigninFlow(saveGame, queue, FacebookSigninFlow.Style.ConnectWithFriends, requiredPermissions).StartFlow();
				shouldDoPermissionsFlow = true;
			}
		}

		if (shouldDoPermissionsFlow)
		{
			// Declared before assignment so the delegate can capture the receipt and unregister
			// itself on the first notification.
			object receipt = null;
			receipt = NotificationCenter.DefaultCenter.AddObserver(
				delegate(Notification note)
				{
					// The first change to the queue ends the observation; permissions are checked
					// once then, and any outcome short of full grant is treated as a cancel.
					retainedNotificationReceipts.Remove(receipt);
					NotificationCenter.DefaultCenter.RemoveObserver(receipt);
					// Assume the user canceled if we haven't been granted whatever we wanted
					if (CheckIfPermissionsGranted(requiredPermissions) && runIfAllPermissionsGranted != null)
						runIfAllPermissionsGranted();
				},
				"MessageQueueHasMessagesChanged", queue);
			// Held in a static list so the receipt stays referenced until the observer fires.
			retainedNotificationReceipts.Add(receipt);
		}
		else
		{
			if (runIfAllPermissionsGranted != null)
			{
				runIfAllPermissionsGranted();
			}
		}
	}

	/// <summary>
	/// Check if all of <paramref name="requiredPermissions"/> have been granted by the user
	/// without prompting; use this with data you have from the last fetch if you e.g. turned on
	/// friend-checking in the middle of a session.
	/// </summary>
	public static bool CheckIfPermissionsGranted(IEnumerable<string> requiredPermissions)
	{
		if (!IdentityProviderFacebook.Instance.Authenticated)
			return false;
		// Requires a current access token whenever Authenticated is true. An empty permission list
		// returns true.
		HashSet<string> grantedPermissions = new HashSet<string>(AccessToken.CurrentAccessToken.Permissions);
		foreach (string permission in requiredPermissions)
		{
			if (!grantedPermissions.Contains(permission))
				return false;
		}
		return true;
	}
}
