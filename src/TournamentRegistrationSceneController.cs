/*
 * Controls the tournament registration scene and remembers where to go back afterwards. LoadScene
 * reads the return scene, its load notification and its userInfo from the keys that Settings
 * writes. When a scene was not named, it falls back to the main menu. Start logs in. An already
 * registered player is sent straight to the stored return scene, or to the tournament home scene
 * if no return scene is known. Otherwise any login error is shown and the tournaments tutorial
 * follows.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Facebook.Unity;
using Rebar.Sauron.TeamPlay;

public class TournamentRegistrationSceneController : TournamentSceneController
{
	public const string LoadedNotification = "TournamentRegistrationSceneLoaded";

	private const string BackSceneName = "backSceneName";
	private const string BackSceneNotification = "backSceneNotification";
	private const string BackSceneUserInfo = "backSceneInfo";

	private string returnToScene;
	private string backSceneNote;
	private Dictionary<string, object> returnToSceneUserInfo;

	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	/// <summary>
	/// Builds the userInfo that LoadScene reads. userInfo is handed on unchanged when the return
	/// scene is loaded.
	/// </summary>
	public static Dictionary<string, object> Settings(
		string nameOfSceneToReturnTo, 
		string sceneLoadNotification,
		Dictionary<string, object> userInfo = null)
	{
		return new Dictionary<string, object>
		{
			{ BackSceneName, nameOfSceneToReturnTo },
			{ BackSceneNotification, sceneLoadNotification },
			{ BackSceneUserInfo, userInfo}
		};
	}

	private void Start()
	{
		DataLoading++;
		SaveGame.TeamPlay.Login((error) => 
			{
				DataLoading--;

				// The registration state is checked before the error, so a registered player
				// leaves even if the login reported an error.
				if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
				{
					if (returnToScene == null)
					{
						SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", "TournamentHomeSceneLoaded", SaveGame);
					} else
					{
						NavigateBack();
					}
				} else
				{
					if (!Error.IsNullOrNoError(error))
					{
						DisplayTeamPlayError(error);
					}

					ShowTournamentsTutorial();
				}
			});
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		returnToScene = userInfo.Get(BackSceneName, "MainMenu");
		backSceneNote = userInfo.Get(BackSceneNotification, "MainMenuLoaded");

		// This is null when no userInfo for the return scene was supplied.
		returnToSceneUserInfo = userInfo.Get<Dictionary<string, object>>(BackSceneUserInfo, null);
	}

	public override void NavigateBack()
	{
		if (returnToScene == null)
		{
			SceneLoadHelper.LoadWithBusyIndicator("MainMenu", "MainMenuLoaded", SaveGame);
		} else
		{
			SceneLoadHelper.LoadWithBusyIndicator(returnToScene, backSceneNote, SaveGame, returnToSceneUserInfo);
		}
	}

	/// <summary>
	/// Only a NewPlayer is sent to registration. Every other state, Unknown included, goes to the
	/// home scene. No Settings are passed, so a back press from registration uses the LoadScene
	/// fallbacks.
	/// </summary>
	public static void GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame saveGame)
	{
		if (saveGame.TeamPlay.Session.LocalPlayer.RegistrationState  == LocalPlayerRegistrationState.NewPlayer)
		{
			SceneLoadHelper.LoadWithBusyIndicator("TournamentRegistrationScene", TournamentRegistrationSceneController.LoadedNotification, saveGame);
		} else
		{
			SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", "TournamentHomeSceneLoaded", saveGame);
		}
	}
}
