/*
 * Drives the save-conflict screen where the player picks between a local and a remote game.
 * LoadScene receives both MainData values and the resolve key, shows each through a
 * ConflictGameDisplayer, and switches the texts when the key marks a recovery conflict. ChooseGame
 * decides whether to ask for confirmation, then ChooseGameWithoutWarningUser hands the choice to
 * TelratraSaveManager.Resolve and reports failures as dialogs. Awake fills the displayers with
 * locally built games only if LoadScene has not already set loaded, and it starts loading team
 * logos for both sides.
 */
using UnityEngine;
using System.Collections;
using Rebar;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Ui;
using Rebar.Saving;

public class ConflictSceneController : SceneController
{
    public const string SceneLoadedNotification = "ConflictSceneLoaded";
    public const string DelayedLoadedNotification = "DelayedConflictSceneLoaded";

    public const string LocalMainDataKey = "LocalMainData";
    public const string RemoteMainDataKey = "RemoteMainData";
    public const string ConflictResolutionKey = "resolveKey";

    public ConflictGameDisplayer LocalDisplayer;
    public ConflictGameDisplayer RemoteDisplayer;
    public TextBox Title;
    public TextBox Description;
    public TextBox Warning;

    /// <summary>
    /// Identifies the conflict to resolve. Only LoadScene sets it, and it is also used to tell
    /// recovery conflicts apart.
    /// </summary>
    private string resolveKey;
    private SaveGame localSaveGame;
    private SaveGame remoteSaveGame;
    /// <summary>
    /// Set by LoadScene; if it is already true at Awake, the locally built games are not displayed.
    /// </summary>
    private bool loaded;

    protected override string NotificationName
    {
        get { return SceneLoadedNotification; }
    }


	/// <summary>
	/// Index 1 keeps the remote game and anything else keeps the local one, as passed to Resolve.
	/// </summary>
	public void ChooseGame(int index)
	{
        // A sign-in error takes priority: the error flow starts and no game is chosen.
        if (TelratraSaveManager.Instance.CheckForSigninError())
        {
            new FacebookSigninErrorFlow(SaveGame, false, MessageQueue.GameMessages, null).StartFlow();
            return;
        }

        if (!TelratraSaveManager.Instance.IsRecoveryConflict(resolveKey))
        {
            double localPlayTime = localSaveGame.GameTimer.Value;
            double remotePlayTime = remoteSaveGame.GameTimer.Value;
            double playTimeWarningThreshold = 3*60; // 3 minutes

            bool pickingRemoteGame = index == 1;
            // Warns only when the discarded game leads by more than 180. With local at 1000 and
            // remote at 700, picking remote gives 1000 > 880, so the user is asked, while picking
            // local does not warn.
            bool willLosePlayTime = 
                (pickingRemoteGame && localPlayTime > remotePlayTime + playTimeWarningThreshold)
                || (!pickingRemoteGame && remotePlayTime > localPlayTime + playTimeWarningThreshold);

            if (willLosePlayTime)
            {
                string message = 
                    "The game you chose has less play time than the one that will be discarded.";

                DialogMessage dm = new DialogMessage(message, "Are you sure?", "Yes", "Cancel");
		        // The choice goes ahead only on Yes; Cancel leaves the screen open for another
		        // pick.
		        MessageQueue.GameMessages.QueueMessage(dm, r => {
			        if (r.Result == Dialog.Result.Yes) {
                        ChooseGameWithoutWarningUser(index);
			        }
		        });
            }
            else
            {
                ChooseGameWithoutWarningUser(index);
            }
        }
        else if (index == 0)
        {
            // In a recovery conflict, keeping the local game (index 0) discards the recovery data,
            // so it needs confirmation; keeping the remote copy goes ahead directly.
            string message = "You are keeping your local game and discarding the recovery data. " + 
                "(You can open the recovery data again to return to this screen for a limited period of time.)";

            DialogMessage dm = new DialogMessage(message, "Are you sure?", "Yes", "Cancel");
		    MessageQueue.GameMessages.QueueMessage(dm, r => {
			    if (r.Result == Dialog.Result.Yes) {
                    ChooseGameWithoutWarningUser(index);
			    }
		    });
        }
        else
        {
            ChooseGameWithoutWarningUser(index);
        }
	}

    private void ChooseGameWithoutWarningUser(int index)
    {
        // This busy dialog stays queued until the Resolve callback removes it, whatever the
        // result.
        DialogMessage resolvingMessage = new DialogMessage("Resolving Conflict...");
		MessageQueue.GameMessages.QueueMessage(resolvingMessage);

	    // index == 1 is passed as the keep-remote argument. The callback reports a new conflict
	    // through the system queue and Failed or Error through the game queue; any other result
	    // shows nothing more.
	    TelratraSaveManager.Instance.Resolve(index == 1, resolveKey,
		    (result => {
                MessageQueue.GameMessages.Remove(resolvingMessage, Dialog.Result.Dismissed);

			    switch (result)
			    {
				    case SaveManager<MainData, SaveGame>.SyncResult.Conflict:
					    MessageQueue.SystemMessages.QueueMessage(new DialogMessage("Another conflict was encountered while attempting to resolve the conflict. Please choose a game to keep again.", "Conflict", "OK"));
					    break;
				    case SaveManager<MainData, SaveGame>.SyncResult.Failed:
				    case SaveManager<MainData, SaveGame>.SyncResult.Error:
					    MessageQueue.GameMessages.QueueMessage(new DialogMessage("An error occurred resolving the conflict. Please be sure you are connected to the internet and try again.", "Error", "OK"));
					    break;
			    }
		    })
	    );
    }

    protected override void Awake()
    {
        base.Awake();

        // Skipped when LoadScene already ran. The games built here carry fixed team identifiers
        // and a preset remote play time and series, so both displayers show something.
        if (!loaded)
        {
            // This logic is intended to run only once, which is why it's in Awake() (disabled prefabs run Awake() once)

            localSaveGame = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());
            localSaveGame.GameData.PlayerTeamIdentifier = 10;

            remoteSaveGame = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());
            remoteSaveGame.GameData.PlayerTeamIdentifier = 14;
            remoteSaveGame.PreferencesData.TotalPlayTime = 1837;
            remoteSaveGame.GameData.Season.SeriesNumber = 7;

            MainData localData = new MainData(localSaveGame, new Rebar.Saving.Metadata(TelratraSaveManager.Instance.CurrentAppVersion, TelratraSaveManager.Instance.MinAppVersion));
            MainData remoteData = new MainData(remoteSaveGame, new Rebar.Saving.Metadata(TelratraSaveManager.Instance.CurrentAppVersion, TelratraSaveManager.Instance.MinAppVersion));

            LocalDisplayer.Display(localData, localSaveGame);
            RemoteDisplayer.Display(remoteData, remoteSaveGame);
        }

        // Using logos as SpriteRenderer since they are two separate loaded logos per team side-by-side, doing this as real
        // SpriteRenderers would require two managed objects to position and maintain, and would mess up our scroll-with-scene-size
        // UI construction as well.
        // This is also done in Awake() to make sure logos are loaded before Start, since Start is a Unity IEnumerator and would wait a full
        // extra frame before calling the loading code, which would leave no buffer space for up to a frame's worth of logos to load from disk
        // before the window is displayed.
        PrefabLoader.Load<GameObject>("CommonTeamResources", (obj) =>
        {
            // The prefab is instantiated only to read its TeamLogos, which are passed to both
            // displayers before the instance is destroyed; logos appear only for teams each
            // displayer resolved in Display.
            obj = Instantiate(obj);
            TeamLogos logos = obj.GetComponent<TeamLogos>();

            LocalDisplayer.TeamsLoaded(logos);
            RemoteDisplayer.TeamsLoaded(logos);

            Destroy(obj);
        });
    }

    /// <summary>
    /// Sets the menu music at once, then waits one frame before posting DelayedLoadedNotification
    /// with this controller as sender.
    /// </summary>
    IEnumerator Start()
    {
        MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Menu;

        yield return null;

        NotificationCenter.DefaultCenter.PostNotification(DelayedLoadedNotification, this);
    }

    public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        // userInfo must hold all three keys: a missing one makes the Dictionary indexer throw
        // KeyNotFoundException, and a value of the wrong type throws InvalidCastException.
        MainData localData = (MainData)userInfo[LocalMainDataKey];
        MainData remoteData = (MainData)userInfo[RemoteMainDataKey];

        // The SaveGame wrappers are kept so that ChooseGame can compare their GameTimer values
        // later.
        localSaveGame = new SaveGame(localData);
        LocalDisplayer.Display(localData, localSaveGame);
        remoteSaveGame = new SaveGame(remoteData);
        RemoteDisplayer.Display(remoteData, remoteSaveGame);

        resolveKey = (string)userInfo[ConflictResolutionKey];

        // Only recovery conflicts change the texts; for an ordinary conflict the scene's existing
        // Title, Description and Warning stay.
        if (TelratraSaveManager.Instance.IsRecoveryConflict(resolveKey))
        {
            Title.Text = "DATA RECOVERY";
            Description.Text = "You have been sent recovery data. Click the \"Keep\" button on the right to accept it.";
            Warning.Text = "(Your current game will be replaced.)";
        }

        loaded = true;
    }
}
