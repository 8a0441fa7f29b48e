/*
 * Fills the profile summary with the local player's trophy and participation counts once team-play
 * login calls back. Fields stay blank and the profile button stays disabled until then, or if the
 * player is not an existing player.
 */
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHomeProfileController : MonoBehaviour
{
	public TournamentHomeSceneController Controller;
	public Text TournamentsWon;
	public Text TournamentsPlayed;
	public Text TeamMVP;
	public Text LeagueMVP;
	public Button ViewProfileButton;

	private void Start()
	{
		// The player is read here, but its fields are read only inside the login callback.
		LocalPlayer player = Controller.SaveGame.TeamPlay.Session.LocalPlayer;

		ClearDisplay();
		Controller.SaveGame.TeamPlay.Login(delegate(Error error)
		{
			// The callback can arrive after this object is destroyed; Unity's overloaded bool
			// check on this is then false, so it stops.
			if(!this) { return; }

			if(player.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
			{
				TournamentsWon.text = player.ClanWinTrophies.ToString();
				TournamentsPlayed.text = player.TournamentsParticipated.ToString();
				TeamMVP.text = player.ClanMVPTrophies.ToString();
				LeagueMVP.text = player.OverallMVPTrophies.ToString();

				ViewProfileButton.interactable = true;
			}
		});
	}

	private void ClearDisplay()
	{
		TournamentsWon.text = string.Empty;
		TournamentsPlayed.text = string.Empty;
		TeamMVP.text = string.Empty;
		LeagueMVP.text = string.Empty;
		ViewProfileButton.interactable = false;
	}

	public void ViewProfile()
	{
		SceneLoadHelper.LoadWithBusyIndicator("TournamentStandingsScene", "TournamentStandingsSceneLoaded", Controller.SaveGame,
		                                      TournamentStandingsSceneController.Settings(null, Controller.SaveGame.TeamPlay.Session.LocalPlayer));
	}
}
