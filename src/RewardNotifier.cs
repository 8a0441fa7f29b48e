using System;
using UnityEngine;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

/// This behavior is in charge of noticing when the player has received time-windowed rewards and
/// notifying the user about them.
///
/// It should be added to scenes that are likely to be the first scenes that the player sees in any
/// given session of gameplay. It should not be added to all scenes.
public class RewardNotifier : MonoBehaviour {
    /// <summary>
    /// Scene controller this notifier reads its save game from; it must be assigned before Start
    /// runs.
    /// </summary>
    public SceneController Controller;
    
    private SaveGame SaveGame;

    /// True if we displayed a notification for an ended tournament during this session.
    private bool displayedEndedTournament;
    
    void Start() {
        // Cached here because the login callback and the tournament checks read it later, after
        // Start has returned.
        SaveGame = Controller.SaveGame;

        NotificationCenter.DefaultCenter.AddObserver(DisplayNotification,
                "TimeWindowedRewardApplied", null);

        // In case the reward was applied before this object was created...
        DisplayNotification(null);

        // Registered before the first check so an end notice that arrives while the login is still
        // pending is not missed.
        NotificationCenter.DefaultCenter.AddObserver(
                TournamentEndedNotification, "TeamPlayTournamentEndedNotification", null, false);
        CheckForEndedTournaments();
    }

    void OnDestroy() {
        // Removes both observers added in Start, so neither callback can reach a destroyed
        // behaviour.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    void DisplayNotification(Notification note) {
        // If there's a game-wide dialog queued, we'll assume it's this and not queue a second.
        if (MessageQueue.ActiveQueue != null) {
            // Normal state is for this notification to come off the game-wide dialog queue itself.
            return;
        }

        Belvaren belvaren = Belvaren.Instance;
        PlayRewardData rewardData = Controller.SaveGame.GameData.PlayRewards;
        // The reward is flagged as notified before its config lookup, so an unknown reward ID is
        // also marked and is not retried on later runs.
        foreach (int rewardID in rewardData.RewardsNeedingNotification) {
            // We're about to dismiss this reward; set the flag.
            rewardData.SetNotified(rewardID, true);

            // Get the data
            PlayReward reward = belvaren.GetPlayReward(rewardID);
            // A reward with no configuration is skipped and the loop goes on to the next reward
            // needing notice.
            if (reward == null) {
                Debug.LogWarning("Unable to find configuration information for reward "
                        + rewardID + ". Skipping.");
                continue;
            }
            
            // Display one notification at a time. Any more will display in a subsequent run of
            // this notification.
            MessageQueue.GameMessages.QueueMessage(
                    new ScenePrefabDialogMessage("PlayRewardDialog", delegate (GameObject go) {
                // This runs only when the dialog prefab has loaded, which can be well after this
                // loop has ended.
                PlayRewardDialog playRewardDialog = go.GetComponent<PlayRewardDialog>();
                playRewardDialog.ConfigureForReward(reward);
            }, false));

            // Break out of the loop; we're done now.
            break;
        }
    }

    /// An observer for tournament ended notifications
    void TournamentEndedNotification(Notification note) {
        CheckForEndedTournaments();
    }

    /// Checks all known tournaments to see if any of them have ended in the past and that we still
    /// need to display an end-of-tournament summary dialog for. Only displays one such dialog per
    /// instance of the RewardNotifier.
    void CheckForEndedTournaments() {
        // We need to do a login to check tournament status. This should be a no-op if already
        // logged in...
        SaveGame.TeamPlay.Login(delegate (Error error) {
            // A null error counts as success here, just as an explicit no-error value does.
            if (!Error.IsNullOrNoError(error)) {
                // No networking? No notification for you. Try again next scene.
                return;
            }
            
            // Unity's overloaded bool check is false once the behaviour is destroyed, so this
            // catches a scene change during the login.
            if (!this) {
                // User may have loaded another scene before the network connection completed
                // asynchronously. We'd better not reference this object below.
                return;
            }

            // Scan all of this player's known tournaments and look for one that has ended but for
            // which we have not displayed the report yet.
            foreach (long tournID in SaveGame.GameData.TeamPlay.KnownTournaments) {
                // Only tournaments the player actually entered are checked; other known IDs are
                // ignored.
                if (SaveGame.GameData.TeamPlay.IsInTournament(tournID)) {
                    TelratraTournament tournament = SaveGame.TeamPlay.Session.TournamentFactory
                            .GetCached(tournID) as TelratraTournament;
                    
                    // Note that the active tournament should not be in the BGU's internal cache
                    // unless we just submitted a game and triggered that tournament refresh. For
                    // all other cases it should be a no-op.
                    if (tournament != null && tournament.State == TournamentState.Completed) {
                        // Friend scores are fetched even when this scene cannot show the summary,
                        // so a later scene finds them cached.
                        PrefetchFriendScoresForEndedTournament(tournament);
                        if (CanDisplayTournamentOnThisScene(tournament)) {
                            // The return below is reached even when nothing is shown, so at most
                            // one completed tournament is handled per check.
                            DisplayTournamentEndedNotification(tournament);
                        }
                        // Only display one notification at a time...
                        return;
                    } else if (tournament != null
                            && TournamentReadyToBeUpdatedFromServer(tournament)) {
                        // If the tournament is not completed, but ready to be cut off, do a spot
                        // check on the tournament data. This catches the case that a tournament
                        // hack has been pushed up to the server, but the client doesn't know
                        // about it yet. Don't wait for the scene-loading forced TP refresh for
                        // this...
                        SaveGame.TeamPlay.Session.TournamentFactory.Get(tournID,
                                TimeUtil.BestGuessCurrentDateTime.AddSeconds(-30), null, null);
                    }
                }
            }
        });
    }

    /// Detects if we're on a scene where we can't show a tournament summary. Either because
    /// we're on a scene that is showing a tournament summary of its own, or because of a hard
    /// ui-state-lock during tournament setup.
    bool CanDisplayTournamentOnThisScene(Tournament tournament) {
        // On the standings scene the summary is allowed only for the tournament that scene is
        // already showing.
        if (Controller is TournamentStandingsSceneController) {
            // If we're on the standings scene for this tournament, it is displaying that
            // tournament's end date.
            return (Controller as TournamentStandingsSceneController).Tournament == tournament;
        }
        if (Controller is TournamentPrizesSceneController) {
            // If we're on the prizes screen at all, that's where the play is
            return false;
        }
        // Every other scene may show the summary.
        return true;
    }

    /// Makes sure that there's a copy of the friend information for this tournament. This should
    /// already be in cache, but making sure isn't a bad idea at all.
    void PrefetchFriendScoresForEndedTournament(Tournament tournament) {
        tournament.GetFriendScores(tournament.EndDate);
    }

    /// Fetches the ended tournament's friend scores, then queues its summary dialog; only the first
    /// call on this instance does anything.
    void DisplayTournamentEndedNotification(Tournament tournament) {
        // Once set, this flag stops any further summary from this instance, even if the score
        // fetch below fails.
        if (!displayedEndedTournament) {
            // Also record that we've displayed a notification in this game event so we don't
            // display more than this one...
            displayedEndedTournament = true;

            // Get the friend information
            tournament.GetFriendScores(tournament.EndDate,
                    delegate (Response<Tournament, ScoreList<PlayerScore>> response,
                        Tournament fetchedTournament, ScoreList<PlayerScore> scoreList) {
                // A failed fetch only logs an error and shows no dialog, and the flag above stays
                // set for this instance.
                if (scoreList == null) {
                    Debug.LogError("Unable to fetch friend scores for ended tournament "
                            + tournament.TournamentID + ": " + response);
                } else {
                    int numberOfFriends = fetchedTournament.NumberOfFriendsRegistered;
                    int friendRank;
                    if (scoreList.PlayerScore == null) {
                        Debug.LogError("No player score in score list for ended tournament"
                                + " that player supposedly participated in!");
                        // With no player score, the rank falls just after all registered friends,
                        // for example 6 when 5 friends are registered.
                        friendRank = numberOfFriends + 1;
                    } else {
                        friendRank = scoreList.PlayerScore.FriendRank;
                    }
                
                    // Display one notification at a time. Any more will display in a subsequent run of
                    // this notification.
                    MessageQueue.GameMessages.QueueMessage(
                            new ScenePrefabDialogMessage("TeamPlaySummary", delegate (GameObject go) {
                        TournamentSummaryDialog dialog = go.GetComponent<TournamentSummaryDialog>();
                        // The cast assumes the tournament passed to the callback is a
                        // TelratraTournament, and it throws if it is not.
                        dialog.ConfigureDialog(Controller, (TelratraTournament) fetchedTournament,
                            numberOfFriends, friendRank
                        );
                    }, true));
                }
            });
        }
    }

    /// Returns true if we're ready to do a server spot check to see if the end of this tournament
    /// is actually much sooner than we thought due to a penalty hack, or other client hack. Only
    /// call this for tournaments that you believe are active.
    public static bool TournamentReadyToBeUpdatedFromServer(Tournament tournament) {
        // The 50 second margin means a tournament whose end date passed 40 seconds ago is not yet
        // spot checked.
        DateTime safeTime = TimeUtil.BestGuessCurrentDateTime.AddSeconds(-TeamPlay.TournamentCompletionBufferInSeconds);
        if (safeTime > tournament.EndDate) {
            // Completed or other states are already settled, so only active or unknown tournaments
            // need a server check.
            if (tournament.State == TournamentState.Active
                    || tournament.State == TournamentState.Unknown) {
                return true;
            }
        }
        return false;
    }
}
