/*
 * Leads the player through Team Play onboarding as a chain of dialogs on its own MessageQueue,
 * each step starting from the previous dialog's result callback. The path runs from intro to
 * rules, then a sign-in check, then dispatch on registration state, then JoinTeam. JoinTeam
 * fetches the schedule, the current tournaments and the clan scores, then shows the team picker,
 * registers the player if needed and joins. Failures mostly loop back into JoinTeam. Closures in
 * JoinTeam share the finished and dismissed flags, so cancel runs once and network callbacks
 * arriving after the wait dialog closed do nothing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar;
using Rebar.Ui;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;

public class TeamPlayDialogFlow : MonoBehaviour
{
	public MessageQueue TeamPlayDialogQueue = new MessageQueue(-1);
    public TeamPlaySceneController Controller;

	//===================
	//A very long, very boring flow of dialogs.
	//===================
	public void ShowTeamPlayIntro()
	{
		TeamPlayDialogQueue.QueueMessage(new ScenePrefabDialogMessage("1TeamPlayIntro"), (result) => {
            // Only Yes moves on; any other result leaves Team Play for the main menu.
            if((result.Result == Dialog.Result.Yes))
			{
				ShowTeamPlayRules();
			}
			else
			{
                SceneLoadHelper.LoadWithBusyIndicator("MainMenu", "MainMenuLoaded", Controller.SaveGame, null);
			}
		});
	}

	void ShowTeamPlayRules()
	{
        TeamPlayDialogQueue.QueueMessage(new ScenePrefabDialogMessage("2TeamPlayRules"), (dialogResult) => {
			if(dialogResult.Result == Dialog.Result.Yes )
			{
				CheckFacebookLoginAndSignUp();
			}
			else
			{
				// Declining the rules goes back to the intro rather than leaving.
				ShowTeamPlayIntro();
			}
		});
	}

	void CheckFacebookLoginAndSignUp()
	{
		if(TelratraSaveManager.Instance.CheckForSigninError())
		{
			TeamPlayDialogQueue.QueueMessage(new DialogMessage(
				"You need to resolve the sign in error before accessing Team Play.",
				"Error",
				"OK",
				null,
				null));
			new FacebookSigninErrorFlow(Controller.SaveGame, false, TeamPlayDialogQueue).StartFlow();
			// Once the sign-in error flow's dialogs have left the queue, sign-up is retried. The
			// observer removes itself then.
			NotificationCenter.DefaultCenter.AddObserver(OpenTeamPlayAfterLogin, "MessageQueueHasMessagesChanged", TeamPlayDialogQueue, false);
		}
		else if(IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.NotAuthenticated)
		{
			TeamPlayDialogQueue.QueueMessage(new DialogMessage(
				"You need to sign in to access Team Play.",
				"Sign-in Required",
				"OK",
				null,
				null));
			new FacebookSigninFlow(Controller.SaveGame, TeamPlayDialogQueue, FacebookSigninFlow.Style.Normal, null).StartFlow();
			NotificationCenter.DefaultCenter.AddObserver(OpenTeamPlayAfterLogin, "MessageQueueHasMessagesChanged", TeamPlayDialogQueue, false);
		}
		else if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated)
        {
            // its in the process of authing, lets not do anything.
		}
		else
		{
			// No sign-in error and fully authenticated, so sign-up can proceed at once.
			LoginAndSignUp();
		}
	}

	/// <summary>
	/// Fires on any queue change; the sign-in flow is over only once the queue has emptied, so
	/// changes before that are passed over. It then unregisters, so it retries at most once per
	/// registration.
	/// </summary>
	void OpenTeamPlayAfterLogin(Rebar.Util.Notification note)
	{
		if(TeamPlayDialogQueue.HasQueuedMessages) return;
		NotificationCenter.DefaultCenter.RemoveObserver(this, "MessageQueueHasMessagesChanged", TeamPlayDialogQueue);
		if(!TelratraSaveManager.Instance.CheckForSigninError() && IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.Authenticated)
		{
			LoginAndSignUp();
		}
	}

	void LoginAndSignUp()
	{
		// Dispatches on what the server knows about the local player. Unknown needs a login first;
		// the other two states lead to an outcome directly.
		switch (Controller.SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState)
		{
			case LocalPlayerRegistrationState.Unknown:
				Controller.SaveGame.TeamPlay.LoginWithWaitDialog(() => {
					// After login, a state that is still Unknown returns to the intro; a known
					// state re-enters this method once to take its branch.
					if(Controller.SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.Unknown)
					{
						ShowTeamPlayIntro();
					}
					else
					{
						LoginAndSignUp();
					}
				});
				break;
			case LocalPlayerRegistrationState.ExistingPlayer:
                TeamPlayDialogQueue.QueueMessage(new DialogMessage("You have already signed up for Team Play.", "Sign Up Complete", "OK"));
				break;
			case LocalPlayerRegistrationState.NewPlayer:
				SignUp(); 
				break;
		}
	}

	void SignUp()
	{
		// Drops the queue observer added during sign-in, so later queue changes during joining do
		// not start sign-up again.
		NotificationCenter.DefaultCenter.RemoveObserver(this, "MessageQueueHasMessagesChanged", TeamPlayDialogQueue);
		
		RegisterUserAndJoinTeam();
	}
	
	void RegisterUserAndJoinTeam()
	{
		JoinTeam(true);
	}

	public void JoinTeam(bool needsRegistration)
	{
		// Cleared up front; it is set again only when the player confirms a team in the picker.
		Controller.SaveGame.GameData.TeamPlay.ClanID = 0;

		// finished marks that an outcome was reached. It is set before the wait dialog is removed,
		// so if that removal runs the dialog's result callback, the callback skips cancel and
		// cancel is not run twice.
		bool finished = false;
		// A new player has nothing else to fall back to and goes to the main menu; an already
		// registered player just gets the join button restored.
		System.Action cancel = () => {
			finished = true;
			if(needsRegistration)
			{
                SceneLoadHelper.LoadWithBusyIndicator("MainMenu", "MainMenuLoaded", Controller.SaveGame, null);
			}
            else
            {
			    Controller.UpdateJoinButtonAfterCancelling();
		    }
		};
		ScenePrefabDialogMessage loadingMessage = new ScenePrefabDialogMessage("WaitDialog",
		                                                                       (loadedObject) =>
			{
				WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
				waitDialog.CancelButtonVisible = true;
				waitDialog.TitleText = "Team Play";
				waitDialog.Message = "Loading Season...";
			});
		bool dismissed = false;
		// The wait dialog has a cancel button; closing it sets dismissed, which makes every later
		// network callback below return early.
		TeamPlayDialogQueue.QueueMessage(loadingMessage, (result) => {
            dismissed = true;
            if (!finished)
            {
                cancel();
            }
		});
		// Three nested requests: schedule, then its current tournaments, then clan scores for the
		// first tournament only.
		Controller.SaveGame.TeamPlay.Session.TournamentScheduleFactory.Get(TelratraTeamPlay.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, (response, schedule) => {
			if(dismissed) { return; }

			if(schedule == null)
			{
				finished = true;
				TeamPlayDialogQueue.Remove(loadingMessage, Dialog.Result.Dismissed);
				Controller.DisplayTeamPlayError(response, "Team Play season schedule doesn't exist");
				cancel();
			}
            else
            {
                schedule.GetCurrentTournaments((tournamentsResponse, tournaments) => {
                    if (dismissed) { return; }

                    if (tournaments == null || tournaments.Length == 0)
                    {
                        finished = true;
                        TeamPlayDialogQueue.Remove(loadingMessage, Dialog.Result.Dismissed);
                        Controller.DisplayTeamPlayError(tournamentsResponse, "There is no season to join.");
                        cancel();
                    }
                    else
                    {
                        tournaments[0].GetClanScores((scoresResponse, tournament, scoreList) => {
                            if (dismissed) { return; }

                            // Any scores reply ends the loading phase, so the wait dialog is
                            // removed whether or not data came back.
                            finished = true;
                            TeamPlayDialogQueue.Remove(loadingMessage, Dialog.Result.Dismissed);
                            if (tournament == null || scoreList == null)
                            {
                                Controller.DisplayTeamPlayError(scoresResponse, "The current season has no teams.");
                                cancel();
                            }
                            else
                            {
                                // Filled by the prefab's setup callback and read in its result
                                // callback.
                                TeamPlaySelectTeamDialog dialog = null;
                                TeamPlayDialogQueue.QueueMessage(new ScenePrefabDialogMessage("3TeamPlaySignup", (go) =>
                                    {
                                        dialog = go.GetComponent<TeamPlaySelectTeamDialog>();
                                        dialog.SetupDialog(Controller, tournament, needsRegistration, scoreList);
                                    }), (result) => {
                                        if (result.Result == Dialog.Result.Yes)
                                        {
                                            Controller.SaveGame.GameData.TeamPlay.ClanID = dialog.SelectedClanID;

                                            if (needsRegistration)
                                            {
                                                Controller.SaveGame.GameData.TeamPlay.TeamPlayName = dialog.PlayerName;
                                                Controller.SaveGame.TeamPlay.Session.LocalPlayer.Name = dialog.PlayerName;
                                                Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage = true;
                                            }

                                            // Spend is called only for a positive price. On
                                            // failure the shortfall is Price minus Balance, e.g.
                                            // 500 - 320 = 180 pucks. The notice goes on the global
                                            // GameMessages queue, and cancel runs when it closes.
                                            if (dialog.Price > 0 && !Controller.SaveGame.Currency.Basic.Spend(dialog.Price, -3, 1, Controller.SaveGame, "Team Play Join Team Dialog"))
                                            {
                                                PurchaseResult res = new PurchaseResultError(CurrencyType.Basic, dialog.Price - Controller.SaveGame.Currency.Basic.Balance, "Team Play Join Team Dialog");
                                                res.HandlePurchaseResult(Controller.SaveGame, null, null, null);
                                                MessageQueue.GameMessages.QueueMessage(new DialogMessage("You do not have enough pucks to join this Season now. Earn some more pucks and come back!", "Not enough pucks", "OK", null, null), (callback) => {
                                                    cancel();
                                                });
                                            }
                                            else if (needsRegistration)
                                            {
                                                // New players are registered first;
                                                // ActuallyRegisterPlayerAndJoinTeam joins the team
                                                // once registration succeeds.
                                                ActuallyRegisterPlayerAndJoinTeam(tournament, dialog.SelectedClanID);
                                            }
                                            else
                                            {
                                                ActuallyJoinTeam(tournament, dialog.SelectedClanID);
                                            }
                                        }
                                        else
                                        {
                                            cancel();
                                        }
                                    });
                            }
                        });
                    }
                });
            }
		});

	}
	
	/// <summary>
	/// The wait dialog here has no cancel button, so the reply needs no dismissed check. On most
	/// errors a message is shown and SignUp restarts JoinTeam(true), which clears ClanID and
	/// reopens the picker. PlayerAlreadyExists instead stores the local player's ID and stops.
	/// </summary>
	void ActuallyRegisterPlayerAndJoinTeam(Tournament tournament, ulong clanID)
	{
		Debug.Log("Registering player "+Controller.SaveGame.TeamPlay.Session.LocalPlayer.Name);
		ScenePrefabDialogMessage registeringMessage = new ScenePrefabDialogMessage("WaitDialog",
		                                                                           (loadedObject) =>
			{
				WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
				waitDialog.CancelButtonVisible = false;
				waitDialog.TitleText = "Team Play";
				waitDialog.Message = "Registering...";
			});
		TeamPlayDialogQueue.QueueMessage(registeringMessage, null);
		
		Controller.SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) => {
			TeamPlayDialogQueue.Remove(registeringMessage, Dialog.Result.Dismissed);
			if(response.Error != null)
			{
				switch(response.Error.Type)
				{
					case ErrorType.DatabaseUnavailable:
					case ErrorType.TeamPlayUnavailable:
						TeamPlayDialogQueue.QueueMessage(new DialogMessage(
							"Team Play is temporarily unavailable. Please try again later.",
							"Error",
							"OK",
							null,
							null));
						break;
					case ErrorType.NetworkError:
						TeamPlayDialogQueue.QueueMessage(new DialogMessage(
							"Please check your internet connection and try again.",
							"Error",
							"OK",
							null,
							null));
						break;
					case ErrorType.PlayerAlreadyExists:
                        TeamPlayDialogQueue.QueueMessage(new DialogMessage(
                            "You are already registered.",
                            "Error",
                            "OK",
                            null,
                            null));
						Controller.SaveGame.GameData.TeamPlay.PlayerID = Controller.SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
						return;
					default:
						TeamPlayDialogQueue.QueueMessage(new DialogMessage(
							"An unexpected error occurred. ("+response.Error.Type+")",
							"Error",
							"OK",
							null,
							null));
						break;
				}
				SignUp();
			}
			else
			{
                // Success stores the server's player ID and joins the team chosen in the picker.
                Controller.SaveGame.GameData.TeamPlay.PlayerID = player.PlayerID;
				ActuallyJoinTeam(tournament, clanID);
			}
		});
	}
	
	/// <summary>
	/// On failure the error is shown and the picker reopens without registration, since the player
	/// exists by then. On success the join is recorded in the save, the button and analytics are
	/// updated, and the join-bonus dialog is queued globally; closing it reloads the TeamPlay
	/// scene.
	/// </summary>
	void ActuallyJoinTeam(Tournament tournament, ulong clanID)
	{
		Debug.Log("Joining Team "+clanID);
		ScenePrefabDialogMessage joiningMessage = new ScenePrefabDialogMessage("WaitDialog",
		                                                              (loadedObject) =>
			{
				WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
				waitDialog.CancelButtonVisible = false;
				waitDialog.TitleText = "Team Play";
				waitDialog.Message = "Joining Team...";
			});
		TeamPlayDialogQueue.QueueMessage(joiningMessage, null);
		tournament.Join(Controller.SaveGame.TeamPlay.TeamFactory.GetCached(clanID), (response, joinedTournament) => {
			TeamPlayDialogQueue.Remove(joiningMessage, Dialog.Result.Dismissed);
			if(joinedTournament == null)
			{
				Controller.DisplayTeamPlayError(response,  "There is no season to join. Check back later.");
                JoinTeam(false);
			}
			else
			{
                Controller.SaveGame.TeamPlay.JoinTournament(joinedTournament, clanID);
				Controller.UpdateJoinButtonAfterJoiningTournament();
                AnalyticsEvents.TelratraTeamPlaySeasonJoined(clanID.ToString());
                MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("TeamPlayJoinBonusDialog", (go) => {
                    TeamPlayJoinBonusDialog dialog = go.GetComponent<TeamPlayJoinBonusDialog>();
                    dialog.SetupDialog(Controller.SaveGame);
                }), (res) => { SceneLoadHelper.LoadWithBusyIndicator("TeamPlay", "TeamPlaySceneLoaded", Controller.SaveGame, null); });
            }
		});
	}

	void OnDestroy()
	{
		// Removes every observer this object holds, including a queue observer left behind if the
		// sign-in flow never finished.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
}
