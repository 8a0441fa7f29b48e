/*
 * Drives the tournament registration form. Start pre-fills the name field from the saved player
 * name, replacing the stock name "Player" with a generated one. Register first logs in to team
 * play. It continues only when the session reports a player who is neither already registered nor
 * in an unknown state. It then checks the typed name, writes it to the session player and the save
 * data, and asks the service to update the profile. A successful update stores the returned player
 * ID and opens the tournament home scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Sauron.TeamPlay;

public class RegistrationScreenController : MonoBehaviour 
{
	/// <summary>
	/// Supplies the save game, the loading counter and the error display that this screen shares
	/// with its scene.
	/// </summary>
	public TournamentRegistrationSceneController Controller;

	public InputField NameField;

	public SwearFilter BadWords;

	public Button RegistrationButton;

	void Start () 
	{
		string defaultName = Controller.SaveGame.PreferencesData.PlayerName;
		if (defaultName == "Player")
        {
            //avoid land grab on default name 
            defaultName = DefaultNameGenerator.GenerateRandomName(BadWords);
        }

		NameField.text = defaultName;
	}

	/// <summary>
	/// The button is disabled and DataLoading is raised before the asynchronous login. The callback
	/// undoes both on every outcome, so the screen cannot send a second login while one is pending.
	/// </summary>
	public void Register()
	{
		RegistrationButton.interactable = false;

		Controller.DataLoading++;
		Controller.SaveGame.TeamPlay.Login((error) =>
			{
				Controller.DataLoading--;
				RegistrationButton.interactable = true;

				if (!Error.IsNullOrNoError(error))
				{
					Controller.DisplayTeamPlayError(error);
				} else
				{
					var localPlayer = Controller.SaveGame.TeamPlay.Session.LocalPlayer;
					var registrationState = localPlayer.RegistrationState;
					// Only states other than ExistingPlayer and Unknown reach the name checks
					// below.
					if (registrationState == LocalPlayerRegistrationState.ExistingPlayer)
					{
						MessageQueue.GameMessages.QueueMessage(new DialogMessage("You have already registered", "Error", "OK"));
					} else if (registrationState == LocalPlayerRegistrationState.Unknown)
					{
						MessageQueue.GameMessages.QueueMessage(new DialogMessage("Login not working correctly", "Error", "OK"));
					} else
					{
						var desiredName = NameField.text;

						// Names longer than 20 characters are rejected before the filter runs. A
						// 21-character name gets the "too long" dialog.
						if (desiredName.Length > 20)
						{
							MessageQueue.GameMessages.QueueMessage(new DialogMessage(
								"This name is too long.", "Error", "OK"));
						}
						else if (BadWords.ValidateName(ref desiredName, true))
						{
							if (string.IsNullOrEmpty(desiredName))
							{
								MessageQueue.GameMessages.QueueMessage(new DialogMessage(
									"You need to provide a name. Your name should consist of alphabetical characters only.", "Error", "OK"));
							} else
							{
								localPlayer.Name = desiredName;
								localPlayer.DisplaySocialImage = true;

								// The name is stored in the save data before the server confirms
								// it, so it stays there even if the profile update fails.
								Controller.SaveGame.GameData.TeamPlay.TeamPlayName = desiredName;
								Debug.Log("Registering player " + Controller.SaveGame.TeamPlay.Session.LocalPlayer.Name);
								var registeringMessage = new ScenePrefabDialogMessage("WaitDialog", (loadedObject) =>
									{
										var dialog = loadedObject.GetComponent<WaitDialog>();
										dialog.CancelButtonVisible = false;
										dialog.TitleText = "Tournaments";
										dialog.Message = "Registering...";	

									}, useNewUI: false);
								MessageQueue.GameMessages.QueueMessage(registeringMessage);
								Controller.SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) =>
									{
										// The wait dialog is removed first so it never stays on
										// screen, whatever the response.
										MessageQueue.GameMessages.Remove(registeringMessage, Dialog.Result.Dismissed);

										if (response.Error != null)
										{
											switch (response.Error.Type)
											{
											case ErrorType.DatabaseUnavailable:
											case ErrorType.TeamPlayUnavailable:
												MessageQueue.GameMessages.QueueMessage(new DialogMessage("Tournaments are temporarily unavailable. Please try again later.", "Error", "OK"));
												break;
											case ErrorType.NetworkError:
												MessageQueue.GameMessages.QueueMessage(new DialogMessage("Please check your internet connection and try again.", "Error", "OK"));
												break;
											case ErrorType.PlayerAlreadyExists:
												MessageQueue.GameMessages.QueueMessage(new DialogMessage("You are already registered.", "Error", "OK"));
												// On PlayerAlreadyExists, the session's existing
												// player ID is still copied into the save data. The
												// error dialog is shown, but the scene change is not
												// made.
												Controller.SaveGame.GameData.TeamPlay.PlayerID = Controller.SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
												break;
											default:
												MessageQueue.GameMessages.QueueMessage(new DialogMessage("An unexpected error occurred. (" + response.Error.Type + ")", "Error", "OK"));
												break;
											}
										} else
										{
											Controller.SaveGame.GameData.TeamPlay.PlayerID = player.PlayerID;
											SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", "TournamentHomeSceneLoaded", Controller.SaveGame);
										}
									}, true);
							}
						}
					}
				}
			});
	}
}
