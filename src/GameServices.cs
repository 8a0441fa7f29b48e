/*
 * Wraps Play Games sign-in. The static constructor hooks the authentication success and failure
 * events. Authenticate starts at most one automatic sign-in per launch, and only when the save
 * allows it. Actions queued through RunWhenLoggedIn run once authentication succeeds. LoggingIn
 * blocks overlapping Authenticate calls until an authentication event clears it.
 */
using System;

using Prime31;
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public static class GameServices
{
	private static bool LoggingIn = false;
	private static bool AlreadyLaunched = false;
	private static List<Action> toRunWhenLoggedIn = new List<Action>();
	private static Action<string> onAuthenticationSucceeded = new Action<string>((str) => {
        OnAuthenticated();
    });
    private static MessageQueue.MessageCallback onLoginPromptAnswered = new MessageQueue.MessageCallback((result) => {
        if (result.Result == Dialog.Result.Yes)
        {
            PlayGameServices.authenticate();
        }
    });

    static GameServices()
	{

		GPGManager.authenticationSucceededEvent += onAuthenticationSucceeded;

		GPGManager.authenticationFailedEvent += OnAuthenticationFailure;

		// Touching AchievementsManager runs its static constructor, which attaches its unlock and
		// authentication handlers, and fills its metadata cache; the looked-up value is discarded.
		AchievementsManager.GetMetadata(string.Empty);
	}

	private static void OnAuthenticated()
	{
		LoggingIn = false;
		// Queued actions run in the order they were added and are then dropped, so each queued
		// action runs at most once.
		foreach (Action toRun in toRunWhenLoggedIn)
		{
			toRun();
		}
		toRunWhenLoggedIn.Clear();

		// We don't trigger the user signing in explicitly, but we want to sign in automatically from now on
		TelratraSaveManager.Instance.CurrentSaveGame.PreferencesData.GoogleAutoSignIn = true;
	}

	private static void OnAuthenticationFailure(string error)
	{
		LoggingIn = false;
	}

	public static void Authenticate(SaveGame saveGame)
	{
        if (LoggingIn)
		{
			return;
		}
		LoggingIn = true;

		// Only the first call in a launch can sign in, and only if the save's auto sign-in flag is
		// set; a successful sign-in sets that flag again in OnAuthenticated.
		if (!AlreadyLaunched && saveGame.PreferencesData.GoogleAutoSignIn)
		{
			PlayGameServices.authenticate();

			// Turn off auto signin each time after it is performed so we don't spam the user if they don't want to be bothered.
			saveGame.PreferencesData.GoogleAutoSignIn = false;
		}
		AlreadyLaunched = true;
	}

	public static bool IsLoggedIn()
	{
		return PlayGameServices.isSignedIn();
	}

	public static void RunWhenLoggedIn(Action toRun)
	{
		if (IsLoggedIn())
		{
			toRun();
		}
		else
		{
			toRunWhenLoggedIn.Add(toRun);
		}
	}

	public static void DontRunWhenLoggedIn(Action toNotRun)
	{
		toRunWhenLoggedIn.Remove(toNotRun);
	}

	public static void PromptLogin(string reason)
	{
		string platformAppend = " to Google Play Games";

		MessageQueue.SystemMessages.QueueMessage(
			new DialogMessage("Log in" + platformAppend + " to " + reason + ".", "LOG IN", "Log In", "Cancel", null),
        onLoginPromptAnswered
		);
	}
}
