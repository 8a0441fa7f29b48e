/*
 * Base scene controller for the tournament screens. It loads the shared team logos on first use,
 * counts the data loads in progress to drive a spinner, and turns team play errors into queued
 * error dialogs. The error text is chosen by error type. When there is no error, it uses the
 * caller's message, or a generic one if none is given.
 */
using System;
using UnityEngine;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

public abstract class TournamentSceneController : SceneController
{
    private TeamLogos teamLogos;
    public TournamentLoadingSpinner DataLoadingSpinner;

    public TeamLogos TeamLogos
    {
        get
        {
            // The field is set only inside the load callback, so this getter returns null until
            // that callback has run.
            if (this.teamLogos == null)
            {
                PrefabLoader.Load("CommonTeamResources", delegate(GameObject go) {
                    // Instantiates a copy of the loaded prefab and keeps its TeamLogos component.
                    go = (GameObject)UnityEngine.Object.Instantiate(go);
                    this.teamLogos = go.GetComponent<TeamLogos>();
                }, false);
            }
            return this.teamLogos;
        }
    }

    /// <summary>
    /// Any non-zero value, negative included, turns the spinner on; only 0 hides it.
    /// </summary>
    private int dataLoading;
    public int DataLoading
    {
        get
        {
            return this.dataLoading;
        }
        set
        {
            this.dataLoading = value;
            this.DataLoadingSpinner.Loading = (value != 0);
        }
    }

    public void DisplayTeamPlayError(Response response, string messageForNoError)
    {
        Debug.LogWarning("Displaying a team play error for response: " + response);
        // A null response becomes a null error, so the no-error message is used.
        this.DisplayTeamPlayError((response == null) ? null : response.Error, messageForNoError);
    }

    public void DisplayTeamPlayError(Error error, string messageForNoError = null)
    {
        string content;
        if (error == null)
        {
            if (messageForNoError == null)
            {
                content = "An unspecified error has occurred.";
            }
            else
            {
                content = messageForNoError;
            }
        }
        else
        {
            // DatabaseUnavailable and TeamPlayUnavailable share one message; any type not listed
            // shows its type name.
            switch (error.Type)
            {
                case ErrorType.NetworkError:
                    content = "Please check that you are connected to the internet and try again.";
                    break;

                case ErrorType.DatabaseUnavailable:
                case ErrorType.TeamPlayUnavailable:
                    content = "Tournaments are temporarily unavailable. Please try back later.";
                    break;

                case ErrorType.TournamentsNotFound:
                    content = "The tournament couldn't be found.";
                    break;

                case ErrorType.TournamentClosed:
                    content = "The tournament has ended.";
                    break;

                case ErrorType.TournamentFull:
                    content = "The tournament is full; no more players may join.";
                    break;

                case ErrorType.PlayerAlreadyInTournament:
                    content = "You have already joined a team in this tournament";
                    break;

                case ErrorType.DuplicateSocialNetworkID:
                    content = "This Facebook account is already linked to another game.";
                    break;

                default:
                    content = "An unexpected error occurred (" + error.Type + ")";
                    break;
            }
        }
        // Every message becomes an "Error" dialog with a single OK button on the shared game
        // queue.
        DialogMessage message = new DialogMessage(content, "Error", "OK", null, null);
        MessageQueue.GameMessages.QueueMessage(message, null);
    }

    public void ShowTournamentsTutorial()
    {
        // Queues the "TeamPlayInfo" prefab dialog; its load callback does nothing.
        MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("TeamPlayInfo", delegate(GameObject go) {
        }, true), null);
    }
}
