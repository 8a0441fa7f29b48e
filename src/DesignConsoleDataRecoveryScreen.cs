/*
 * Implements a console screen for inspecting, editing and re-sending one player's save data. A
 * save is loaded either by downloading it for a typed key or by serializing the running game's own
 * save, and both routes end in LoadDataFromString. That method fills the two static fields, which
 * all the editing controls read and write through lambdas. The edited save can then be loaded into
 * the running game, or diffed against the loaded record on a review screen and uploaded. Because
 * the loaded data is static, it survives when this screen is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using Rebar;
using Rebar.Saving;
using Rebar.Sauron;

public class DesignConsoleDataRecoveryScreen : DesignConsoleScreen
{
    private DesignConsoleTextFieldControl key;
    private DesignConsoleTextControl status;

    /// <summary>
    /// Static so a recreated screen still shows the last loaded save; the constructor restores the
    /// status text from LoadedMainData when it is set.
    /// </summary>
    private static SaveGame LoadedGame;
    private static MainData LoadedMainData;

    public DesignConsoleDataRecoveryScreen() : base("Data Recovery")
    {
        key = new DesignConsoleTextFieldControl("Key", string.Empty);
        AddControl(key);
        AddButton("Download data for above key", LoadData);
        AddButton("Load data from local game", LoadDataFromGame);

        status = new DesignConsoleTextControl("Load data to begin.");
        if (LoadedMainData != null)
        {
            SetStatusForLoadedData();
        }
        AddControl(status);

        List<DesignConsoleControl> controls = new List<DesignConsoleControl>();
        controls.Add(new DesignConsoleButtonControl("Browse All Data...", GotoBrowseAllDataScreen));

		controls.Add (new DesignConsoleButtonControl ("Load data into game", LoadDataIntoGame));

		// Season data
		controls.Add(new DesignConsoleTextControl("Season data"));
		
		// The range starts at -1 so the player can have no team; the Season and Series sliders
		// below are shown only when the identifier is 0 or more.
		controls.Add(new DesignConsoleSliderControl("Player team", -1.0f, (float)(Team.Teams.Length - 1),
			() => (float)LoadedGame.GameData.PlayerTeamIdentifier,
			(f) => LoadedGame.GameData.PlayerTeamIdentifier = (int)f,
			(f) => Team.GetTeamName((int)f)));
		
		// Season and series are stored zero-based but shown one-based: a stored SeasonNumber of 0
		// shows as 1, and setting the slider to 5 stores 4.
		controls.Add (new DesignConsoleControlGroup(
			() => LoadedGame.GameData.PlayerTeamIdentifier >= 0, 
			new DesignConsoleSliderControl("Season", 1.0f, 100f,
				() => (float)LoadedGame.GameData.Season.SeasonNumber + 1f,
				(f) => LoadedGame.GameData.Season.SeasonNumber = (int)f - 1,
				DesignConsoleSliderControl.IntDisplayer),
			new DesignConsoleSliderControl("Series", 1.0f, 34f, 
				() => (float)LoadedGame.GameData.Season.SeriesNumber + 1f, 
				(f) => LoadedGame.GameData.Season.SeriesNumber = (int)f - 1,
				DesignConsoleSliderControl.IntDisplayer)));

		// Currency data
		controls.Add(new DesignConsoleTextControl("Currency data"));

		// The balance is not written directly. MakeUpdater turns the typed balance into changes to
		// the earned and spent totals.
		controls.Add (new DesignConsoleTextFieldControl ("Basic balance",
			() => LoadedGame.Currency.Basic.Balance.ToString(), 
			MakeUpdater(() => LoadedGame.Currency.Basic.Balance,
			            () => (int)LoadedGame.GameData.Currency.BasicEarned,
			            () => (int)LoadedGame.GameData.Currency.BasicSpent,
			            (i) => LoadedGame.GameData.Currency.BasicEarned = i,
			            (i) => LoadedGame.GameData.Currency.BasicSpent = i)));
		
		controls.Add (new DesignConsoleTextFieldControl ("Premium balance",
			() => LoadedGame.Currency.Premium.Balance.ToString(), 
			MakeUpdater(() => LoadedGame.Currency.Premium.Balance,
			            () => (int)LoadedGame.GameData.Currency.PremiumEarned,
			            () => (int)LoadedGame.GameData.Currency.PremiumSpent,
			            (i) => LoadedGame.GameData.Currency.PremiumEarned = i,
			            (i) => LoadedGame.GameData.Currency.PremiumSpent = i)));

		
		// Player Attribute data controls.
		controls.Add(new DesignConsoleTextControl("Player Attributes data"));		
		// Shows the level derived from total experience. Typing a level replaces experience with
		// the total needed for that level, and text that is not a number is ignored.
		controls.Add(new DesignConsoleTextFieldControl("Level",
		       	() => ExperienceManager.LevelForExperience(
				(int)LoadedGame.GameData.PlayerAttributes.Experience).ToString(),
		      	(string text) =>
				{
					int level;
					if(Int32.TryParse(text, out level))
					{
						LoadedGame.GameData.PlayerAttributes.Experience = 
							ExperienceManager.TotalExperienceForLevel(level);
					}
				})
		);

		// Inventory Data
		controls.Add(new DesignConsoleTextControl("Inventory data"));
		// Items come from the running game's inventory, not from the loaded save, so each item
		// known to the game gets a field.
		foreach (InventoryItem item in Belvaren.Instance.Inventory.GetItems(typeof(InventoryItem))) {
			// Copied into a local so each field's lambdas look up their own item ID.
			int id = item.ID;
			controls.Add (new DesignConsoleTextFieldControl (item.ID + ": " + item.Name, 
		       					() => LoadedGame.Inventory[id].ToString(), 
			                    MakeUpdater (() => LoadedGame.Inventory [id],
				                            () => LoadedGame.GameData.Inventory.GetEarned (id),
				                            () => LoadedGame.GameData.Inventory.GetSpent (id),
				                            (i) => LoadedGame.GameData.Inventory.SetEarned (id, i),
				                            (i) => LoadedGame.GameData.Inventory.SetSpent (id, i))));
		}


		controls.Add(new DesignConsoleButtonControl("Upload...", GotoReviewScreen));

		// Every editing control sits in this group, so none are shown until a save is loaded.
		AddGroup(() => LoadedGame != null, controls.ToArray());
	}
	
	/// <summary>
	/// Builds a text-field callback that moves a balance to a typed value by adjusting only earned
	/// or spent. The first edit of a given save records the earned and spent totals as a baseline.
	/// Later edits first restore that baseline, so each edit starts from the original totals
	/// instead of stacking on the previous one. Example: with a baseline of 500 earned and 200
	/// spent and a balance of 300, typing 250 sets spent to 250, and typing 400 sets earned to 600.
	/// </summary>
	private Action<string> MakeUpdater(Func<int> getBalance, Func<int> getEarned, Func<int> getSpent,
	                                   Action<int> setEarned, Action<int> setSpent) {
		
		int firstEarned = -1;
		int firstSpent = -1;
		SaveGame baselineGame = null;
		
		return (string text) => {
			int newBalance;
			if(int.TryParse(text, out newBalance)) {
				
				// Keep track of the old earned and spent numbers so that every time we change the 
				// balance we don't recompute them.
				if(firstEarned == -1 || baselineGame != LoadedGame) {
					firstEarned = getEarned();
					firstSpent = getSpent();
					baselineGame = LoadedGame;
                } else {
					setEarned(firstEarned);
					setSpent(firstSpent);
                }
				
                // A lower target raises spent, while an equal or higher target raises earned, so
                // neither total drops below its baseline.
                if(getBalance () > newBalance) {
					setSpent(firstSpent + getBalance () - newBalance);
				} else {
					setEarned(firstEarned + newBalance - getBalance ());
				}
			}
		};
	}

    /// <summary>
    /// Replaces the whole status text, so callers that add more text must do so afterwards.
    /// </summary>
    private void SetStatusForLoadedData()
    {
        // AppVersion packs major*10000 + minor*100 + patch. For example, 10203 gives major 1,
        // minor 2 and patch 3.
        int major = LoadedMainData.Metadata.AppVersion / 10000;
        int minor = (LoadedMainData.Metadata.AppVersion - (major * 10000)) / 100;
        int patch = LoadedMainData.Metadata.AppVersion - (major * 10000) - (minor * 100);
        status.Text = string.Format("Date Saved: {0}\nApp Version: {1}.{2}.{3}\nDevice Name: {4}", LoadedMainData.Metadata.SaveDate.ToString("g"), major, minor, patch, LoadedMainData.Metadata.SavingDeviceName);
        if(LoadedMainData.Metadata.AppVersion < TelratraSaveManager.Instance.MinAppVersion)
        {
            status.Text += "\n****IMPORTANT****:\n USER WILL BE REQUIRED TO UPGRADE UPON LOADING RECOVERY DATA.";
        }

        // An empty Provider in the identity data means no sign-in is recorded; the same field is
        // checked again before uploading.
        if (string.IsNullOrEmpty(LoadedMainData.IdentityData.Provider))
        {
            status.Text += "\n****IMPORTANT****:\n USER IS NOT SIGNED IN TO FACEBOOK AND WILL BE UNABLE TO LOAD RECOVERY DATA.";
        }
    }

    private void LoadData(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The download is asynchronous; a null data array means failure, and the error's detail is
        // then shown in the status.
        GameDataTransfer.Instance.TransferFromServer(key.Text, (byte[] data, GameDataTransfer.Error error) =>
        {
            if (data != null)
            {
                string mainRecordValue = Encoding.UTF8.GetString(data);
                LoadDataFromString(parameters, mainRecordValue);
            }
            else
            {
                status.Text = "Error loading data: " + error.Detail;
            }
        });
    }

    /// <summary>
    /// Shared by both load routes. Only a record that parses without error replaces LoadedGame and
    /// LoadedMainData, so a failed load keeps any save already loaded.
    /// </summary>
    private void LoadDataFromString(DesignConsoleButtonControl.ButtonClickParameters parameters, string mainRecordValue)
    {
        MainData mainData;
        Rebar.Saving.Error error = TelratraSaveManager.Instance.LoadMainRecord(mainRecordValue, out mainData);

        switch (error.Code)
        {
            case ErrorCode.None:
            {
                LoadedGame = new SaveGame(mainData);
                LoadedMainData = mainData;
                SetStatusForLoadedData();
                // The length is put in front of the status text after SetStatusForLoadedData,
                // because that call overwrites the text.
                status.Text = "Downloaded " + mainRecordValue.Length + " bytes. \n" + status.Text;
                
                // A missing identity ID does not stop the load; it only pushes a warning screen
                // over this one.
                if(string.IsNullOrEmpty(LoadedMainData.IdentityData.ID))
                {
                    var screen = new DesignConsoleScreen("Not signed into Facebook.");
                    screen.AddText("This user is not signed into Facebook. Users must be signed into Facebook in order to load recovery data. The user MUST sign into Facebook first and then resubmit their data recovery request (by sending a new message through the inbox.)");
                    parameters.Displayer.PushScreen(screen);
                }
                break;
            }
            default:
            {
                status.Text = "Downloaded data (" + mainRecordValue.Length + " bytes) has error: " + error.Code;
                break;
            }
        }
    }

    /// <summary>
    /// The current save is serialized with fresh metadata and then parsed through the same path as
    /// a download, so the editors work on a parsed save object rather than the live one.
    /// </summary>
    private void LoadDataFromGame(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        SaveGame saveGame = TelratraSaveManager.Instance.CurrentSaveGame;
        Metadata metadata = new Metadata(TelratraSaveManager.Instance.CurrentAppVersion, TelratraSaveManager.Instance.MinAppVersion);
        metadata.SavingDeviceName = "Northwind Games Support";
        string mainRecordValue = TelratraSaveManager.Instance.SaveDataToString(saveGame, metadata);

        LoadDataFromString(parameters, mainRecordValue);
    }

	/// <summary>
	/// Failures are only logged; the screen's status text is left unchanged.
	/// </summary>
	private void LoadDataIntoGame() {

		// Serialize loaded data, overriding the existing data
        string mainRecordValue = LoadedGameDataToString();

		// Now, load it
        var saveManager = TelratraSaveManager.Instance;
        // The serialized record is built from LoadedGame, so edits made on this screen are what
        // get loaded.
        Rebar.Saving.Error error = saveManager.LoadRecoveryData(mainRecordValue, true);

        if(error.Code != ErrorCode.None)
        {
            Debug.LogError("Error loading data into game: " + error.Code);
        }
	}

    private static string LoadedGameDataToString()
    {
        // The metadata carries the current and minimum app versions of the running build, not
        // those of the loaded record.
        Metadata metadata = new Metadata(TelratraSaveManager.Instance.CurrentAppVersion, TelratraSaveManager.Instance.MinAppVersion);
        metadata.SavingDeviceName = "Northwind Games Support";

        string mainRecordValue = TelratraSaveManager.Instance.SaveDataToString(LoadedGame, metadata);

        return mainRecordValue;
    }

    private void GotoBrowseAllDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleBrowseDataScreen(LoadedGame));
    }

    private void GotoReviewScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleScreen screen = new DesignConsoleScreen("Review Changes");

        // Builds an unedited save from the loaded record so it can be diffed against LoadedGame,
        // which holds the edits.
        LoadedMainData.ClearDataForDiff();
        SaveGame originalGame = new SaveGame(LoadedMainData);

        List<Difference> differences = new List<Difference>();
        LoadedGame.CollectDifferences(originalGame, differences);

        foreach (Difference difference in differences)
        {
            string newValue = difference.GetNewValue(LoadedGame);
            string originalValue = difference.GetOriginalValue(originalGame);
            // A non-null value on both sides is a change; a missing new value is a deletion, and a
            // missing original value is an addition.
            if(newValue != null && originalValue != null)
            {
                screen.AddText("CHANGED " + difference.Path);
                screen.AddText("Old Value: " + originalValue);
                screen.AddText("New Value: " + newValue);
            }
            else if (newValue == null)
            {
                screen.AddText("DELETED " + difference.Path);
                screen.AddText("Old Value: " + originalValue);
            }
            else
            {
                screen.AddText("ADDED " + difference.Path);
                screen.AddText("New Value: " + newValue);
            }
            // The blank line separates one difference from the next.
            screen.AddText(string.Empty);
        }

        screen.AddButton("Upload Modified Data Now", ActuallyUploadData);

        parameters.Displayer.PushScreen(screen);
    }

    private void ActuallyUploadData(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // Uploading needs both an identity ID and a provider, which is a stricter check than
        // loading, where a missing ID only warns.
        if (string.IsNullOrEmpty(LoadedMainData.IdentityData.ID) || string.IsNullOrEmpty(LoadedMainData.IdentityData.Provider))
        {
            var screen = new DesignConsoleScreen("Not signed into Facebook.");
            screen.AddText("Data without a Facebook sign in cannot be uploaded.");
            parameters.Displayer.PushScreen(screen);
            return;
        }

        // The review screen is popped before the progress screen is pushed, so going back returns
        // to the data recovery screen.
        parameters.Displayer.PopScreen();

        DesignConsoleScreen uploadingDataScreen = new DesignConsoleScreen("Upload Game Data");
        DesignConsoleTextControl uploadStatus = new DesignConsoleTextControl("Uploading...");
        uploadingDataScreen.AddControl(uploadStatus);
        parameters.Displayer.PushScreen(uploadingDataScreen);

        string mainRecordValue = LoadedGameDataToString();
        byte[] mainData = Encoding.UTF8.GetBytes(mainRecordValue);

        // The callback only updates the progress text: it shows the error detail when there is one
        // and otherwise the error type's name.
        GameDataTransfer.Instance.TransferToServer(mainData, true, true, true, (GameDataTransfer.Error error) =>
        {
            if(error.ErrorType == GameDataTransfer.Error.Type.NoError)
            {
                uploadStatus.Text = "Upload Completed.";
            }
            else if(string.IsNullOrEmpty(error.Detail))
            {
                uploadStatus.Text = error.ErrorType.ToString();
            }
            else
            {
                uploadStatus.Text = error.Detail;
            }
        });
    }
}
