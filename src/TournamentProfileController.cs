/*
 * Fills a tournament profile panel with a player's name, team, picture, level and trophy counts,
 * either at once for the local player or for another player fetched by ID. DisplayContent
 * increments displayRequest before each load, and the async callbacks compare it with their
 * captured copy so that a late reply from an earlier screen is dropped; pictureRequest plays the
 * same role for profile pictures. While a fetch runs, HidePlayerData shows placeholders, and
 * Controller.DataLoading is raised before each request and lowered in its callback. The local
 * player's picture-visibility toggle is written to the session player immediately, but it is
 * uploaded with UpdateProfile only when content is hidden, displayed again or destroyed, and only
 * if it differs from the value recorded at display time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

public class TournamentProfileController : TournamentContentScreenDisplayer
{
	public TournamentStandingsSceneController Controller;

	public ScrollRect ScrollView;
	
	public Text Name;
	public Button EditNameButton;

	public Image ProfilePicture;
	
	public Image TeamLogo;

	public Text TeamName;

	public Text Level;
	public Text SeasonsWon;
	public Text SeasonsPlayed;
	public Text TeamMVP;
	public Text LeagueMVP;
	public NewTrophyDisplayer[] TeamPlayTrophies;
	public NewTrophyDisplayer[] SinglePlayerTrophies;
	public Text NoSinglePlayerTrophiesPlaceholderText;

	public Toggle FacebookPreferenceButton;
	public GameObject FacebookSettingUI;

	public Sprite UnsetTeamLogo;
	public Sprite GenericPlayerPicture;


	/// <summary>
	/// Player whose data fills the panel; null until the first DisplayPlayer call. UpdateTeam and
	/// UpdateProfileImage read it to choose what to show.
	/// </summary>
	private Rebar.Sauron.TeamPlay.Player DisplayedPlayer;
	/// <summary>
	/// Incremented by each UpdateProfileImage call; a picture callback applies its sprite only if
	/// no newer request has started since.
	/// </summary>
	private int pictureRequest;
	/// <summary>
	/// Incremented by each DisplayContent call; fetch callbacks here and in UpdateTeam discard
	/// their result once this has moved on.
	/// </summary>
	private int displayRequest;
	/// <summary>
	/// DisplaySocialImage as it was when the local player was last displayed or saved;
	/// SaveFacebookPreference compares against it to decide whether an upload is needed.
	/// </summary>
	private bool originalFacebookPreference;

	public override void DisplayContent(TournamentContentScreen screen)
	{
		// Pushes any pending preference change for the player shown so far before the new screen
		// replaces DisplayedPlayer.
		this.SaveFacebookPreference();
		// Captured by the closure below. If profile A is opened (request 3) and then profile B
		// (request 4) before A's reply arrives, A's callback sees 3 != 4 and returns.
		int myDisplayRequest = ++this.displayRequest;

		switch (screen.ContentType)
		{
		case TournamentContentScreen.Type.MyProfile:
			this.DisplayPlayer(Controller.SaveGame.TeamPlay.Session.LocalPlayer);
			break;
		case TournamentContentScreen.Type.Profile:
		{
			var tournament = Controller.Tournament;
			// Without a tournament, both IDs in the fetch context are 0.
			var scheduleID = tournament != null ? tournament.TournamentSchedule.TournamentScheduleID : 0L;
			var tournamentID = tournament != null ? tournament.TournamentID : 0L;
			// Placeholders stay until the callback fills the panel or reports an error.
			this.HidePlayerData();
			// The callback decrements DataLoading before its staleness check, so the count stays
			// balanced even when the reply is discarded.
			this.Controller.DataLoading++;
			this.Controller.SaveGame.TeamPlay.Session.PlayerFactory.Get(screen.PlayerID, TeamPlaySession.NoTimeRequirement,
			                                                            new PlayerFetchContext(scheduleID, tournamentID),
			                                                            delegate(Response<Rebar.Sauron.TeamPlay.Player> response, Rebar.Sauron.TeamPlay.Player player)
			                                                            {
				this.Controller.DataLoading--;
				if (myDisplayRequest != this.displayRequest)
					return;
				if (player == null)
					this.Controller.DisplayTeamPlayError(response, "This player does not exist.");
				else
					this.DisplayPlayer(player);
			});
			break;
		}
		}
	}

	public override void HideContent()
	{
		this.SaveFacebookPreference();
	}

	void Start()
	{
		// Only tournament changes posted by this Controller reach TournamentChanged, which
		// refreshes just the team row.
		NotificationCenter.DefaultCenter.AddObserver(this.TournamentChanged, TournamentStandingsSceneController.TournamentChangedNotification, this.Controller);
		// On a rename, NameChanged rereads the name from DisplayedPlayer.
		NotificationCenter.DefaultCenter.AddObserver(this.NameChanged, "TeamPlayNameChangeDialogNameChanged");
	}

	void OnDestroy()
	{
		// Leaving the scene also uploads an unsaved preference change.
		this.SaveFacebookPreference();
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// Maps a clan ID to a team and returns its name, or a placeholder when no team matches.
	/// </summary>
	string GetTeamName(ulong clanID)
	{
		var telratraTeam = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(clanID));
		if (telratraTeam == null)
			return "- NO TEAM -";
		return telratraTeam.Name;
	}

	void TournamentChanged(Notification note)
	{
		this.UpdateTeam();
	}

	void NameChanged(Notification note)
	{
		// Name is a Unity object, so this bool check also skips a destroyed Text.
		if (Name && DisplayedPlayer != null)
		{
			Name.text = DisplayedPlayer.Name;
		}
	}

	/// <summary>
	/// Picks the team shown. With no tournament, the local player gets the saved team and any other
	/// player gets -1. Inside a tournament, the local player gets the tournament's clan, and any
	/// other player's clan is fetched with GetClan while a loading label shows.
	/// </summary>
	void UpdateTeam()
	{
		if (Controller.Tournament == null)
		{
			// Show home team
			var team = -1;
			var localPlayer = DisplayedPlayer as LocalPlayer;
			if (localPlayer != null)
			{
				team = Controller.SaveGame.GameData.PlayerTeamIdentifier;
			}
			TeamName.text = GetTeamName(TeamFactory.TelratraTeamIdentifierToClanID(team));
			// A team of -1, or any index past the logo array, falls back to UnsetTeamLogo.
			if (team >= 0 && team < Controller.TeamLogos.UILogos.Length)
				TeamLogo.sprite = Controller.TeamLogos.UILogos[team];
			else
				TeamLogo.sprite = UnsetTeamLogo;
		}
		else if (DisplayedPlayer is LocalPlayer)
		{
			TeamName.text = GetTeamName(Controller.Tournament.PlayerClanID);
			var team = TeamFactory.ClanIDIdentifierToTelratraTeam(Controller.Tournament.PlayerClanID);
			if (team >= 0 && team < Controller.TeamLogos.UILogos.Length)
				TeamLogo.sprite = Controller.TeamLogos.UILogos[team];
			else
				TeamLogo.sprite = UnsetTeamLogo;
		}
		else
		{
			TeamName.text = "- LOADING -";
			TeamLogo.sprite = UnsetTeamLogo;
			if (DisplayedPlayer != null)
			{
				// Reads the counter without incrementing it, so a DisplayContent call made after
				// this request makes its reply stale.
				int myDisplayRequest = this.displayRequest;
				this.Controller.DataLoading++;
				DisplayedPlayer.GetClan(Controller.Tournament.TournamentID, delegate(Response<Rebar.Sauron.TeamPlay.Player, Clan> response, Rebar.Sauron.TeamPlay.Player player, Clan clan)
				                        {
					this.Controller.DataLoading--;
					if (myDisplayRequest != this.displayRequest)
						return;
					// A null response is treated as success.
					if (response == null || response.Error == null)
					{
						// A null clan becomes clan ID 0 and goes through the same name and logo
						// lookup as any other ID.
						var clanID = (ulong)(clan == null ? 0L : clan.ClanID);
						this.TeamName.text = this.GetTeamName(clanID);
						var team = TeamFactory.ClanIDIdentifierToTelratraTeam(clanID);
						if (team >= 0 && team < Controller.TeamLogos.UILogos.Length)
							this.TeamLogo.sprite = Controller.TeamLogos.UILogos[team];
						else
							this.TeamLogo.sprite = UnsetTeamLogo;
					}
					else
					{
						this.Controller.DisplayTeamPlayError(response, "The team does not exist.");
						this.TeamName.text = "- ERROR -";
					}
				});
			}
		}
	}

	/// <summary>
	/// Resets to the generic picture and then may request a real one. For the local player it asks
	/// only when DisplaySocialImage is set. For another player it fetches by Facebook ID only when
	/// Facebook is the main network, the ID is non-empty and DisplaySocialImage is set. Callbacks
	/// apply only non-null sprites from the latest request.
	/// </summary>
	void UpdateProfileImage()
	{
		++this.pictureRequest;
		int myRequest = this.pictureRequest;
		ProfilePicture.sprite = GenericPlayerPicture;
		var localPlayer = DisplayedPlayer as LocalPlayer;
		if (localPlayer != null)
		{
			if (localPlayer.DisplaySocialImage)
			{
				FacebookProfilePicture.GetPicture(delegate(Sprite sprite) {
					// The ProfilePicture check skips the assignment if the Image was destroyed
					// before the picture arrived.
					if (sprite != null && this.pictureRequest == myRequest && ProfilePicture)
					{
						ProfilePicture.sprite = sprite;
					}
				});
			}
		}
		else if (DisplayedPlayer != null)
		{
			if (DisplayedPlayer.MainSocialNetwork == SocialNetwork.Facebook &&
				!string.IsNullOrEmpty(DisplayedPlayer.GetSocialNetworkID(SocialNetwork.Facebook)) && DisplayedPlayer.DisplaySocialImage)
			{
				FacebookProfilePicture.FetchFacebookPicture(DisplayedPlayer.GetSocialNetworkID(SocialNetwork.Facebook), 219, 512, delegate(Sprite sprite) {
					if (sprite != null && this.pictureRequest == myRequest)
					{
						ProfilePicture.sprite = sprite;
					}
				});
			}
		}
	}

	/// <summary>
	/// Fills every field from player, shows the name editor and picture setting only for the local
	/// player, and scrolls to the top. TeamPlayTrophies must hold at least three displayers.
	/// </summary>
	void DisplayPlayer(Rebar.Sauron.TeamPlay.Player player)
	{
		this.DisplayedPlayer = player;
		this.Name.text = player.Name;
		this.UpdateTeam();
		this.UpdateProfileImage();
		this.SeasonsWon.text = player.ClanWinTrophies.ToString();
		this.SeasonsPlayed.text = player.TournamentsParticipated.ToString();
		this.TeamMVP.text = player.ClanMVPTrophies.ToString();
		this.LeagueMVP.text = player.OverallMVPTrophies.ToString();
		this.TeamPlayTrophies[0].SetTeamPlayTrophy(TeamPlayTrophy.TeamMVPTrophy, player.ClanMVPTrophies);
		this.TeamPlayTrophies[1].SetTeamPlayTrophy(TeamPlayTrophy.LeagueMVPTrophy, player.OverallMVPTrophies);
		this.TeamPlayTrophies[2].SetTeamPlayTrophy(TeamPlayTrophy.WinningTeamTrophy, player.ClanWinTrophies);
		// DisplayedPlayer was set to player above, so both refer to the same player.
		this.Level.text = TelratraPlayer.GetLevel(DisplayedPlayer).ToString();
		var i = 0;
		// Owned trophies fill the displayers from the front, and unused slots are hidden below.
		// Trophies beyond the last displayer are not shown.
		foreach (Trophy trophy in Belvaren.Instance.Inventory.GetItems<Trophy>())
		{
			// Owned trophies take slots in inventory order. With 4 displayers and only the 2nd and
			// 4th inventory trophies owned, slots 0 and 1 are filled and slots 2 and 3 are hidden
			// below.
			if (i < SinglePlayerTrophies.Length && TelratraPlayer.GetTrophyCount(player, trophy.ID) > 0)
			{
				SinglePlayerTrophies[i].gameObject.SetActive(true);
				SinglePlayerTrophies[i].Trophy = trophy;
				++i;
			}
		}
		// The placeholder shows only when no owned trophy was placed.
		NoSinglePlayerTrophiesPlaceholderText.gameObject.SetActive(i == 0);
		for (; i < SinglePlayerTrophies.Length; ++i)
			SinglePlayerTrophies[i].gameObject.SetActive(false);
		if (player is LocalPlayer)
		{
			// Sets the baseline that SaveFacebookPreference compares against.
			this.originalFacebookPreference = (player as LocalPlayer).DisplaySocialImage;
			this.FacebookPreferenceButton.isOn = this.originalFacebookPreference;
			// The setting is shown only when the save game's identity ID is non-empty.
			this.FacebookSettingUI.SetActive(true && !string.IsNullOrEmpty(this.Controller.SaveGame.Identity.ID));
			this.EditNameButton.gameObject.SetActive(true);
		}
		else
		{
			this.FacebookSettingUI.SetActive(false);
			this.EditNameButton.gameObject.SetActive(false);
		}

		// 1.0 is the top of a vertical ScrollRect.
		this.ScrollView.verticalNormalizedPosition = 1.0f;
	}

	/// <summary>
	/// Puts the panel into a loading state: texts cleared or set to placeholders, the three
	/// team-play trophies shown at count 0, and every single-player trophy and the picture setting
	/// hidden.
	/// </summary>
	void HidePlayerData()
	{
		this.Name.text = "Loading...";
		this.UpdateTeam();
		this.UpdateProfileImage();
		this.SeasonsWon.text = string.Empty;
		this.SeasonsPlayed.text = string.Empty;
		this.TeamMVP.text = string.Empty;
		this.LeagueMVP.text = string.Empty;
		this.TeamPlayTrophies[0].SetTeamPlayTrophy(TeamPlayTrophy.TeamMVPTrophy, 0);
		this.TeamPlayTrophies[1].SetTeamPlayTrophy(TeamPlayTrophy.LeagueMVPTrophy, 0);
		this.TeamPlayTrophies[2].SetTeamPlayTrophy(TeamPlayTrophy.WinningTeamTrophy, 0);
		Level.text = "...";
		foreach (var displayer in this.SinglePlayerTrophies)
			displayer.gameObject.SetActive(false);
		this.FacebookSettingUI.SetActive(false);
		this.ScrollView.verticalNormalizedPosition = 1.0f;
	}

	/// <summary>
	/// Writes the toggle straight to the session's local player and refreshes the picture; the
	/// upload waits for SaveFacebookPreference.
	/// </summary>
	public void ToggleFacebookPreference()
	{
		this.Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage = this.FacebookPreferenceButton.isOn;
		this.UpdateProfileImage();
	}

	/// <summary>
	/// Uploads only when the displayed player is local and the session value differs from the
	/// baseline, then moves the baseline so repeated calls do not upload again.
	/// </summary>
	void SaveFacebookPreference()
	{
		if (DisplayedPlayer is LocalPlayer && originalFacebookPreference != Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage)
		{
			((LocalPlayer)DisplayedPlayer).UpdateProfile(null);
			originalFacebookPreference = Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage;
		}
	}

	/// <summary>
	/// Queues the rename dialog prefab and passes it the save game once it has loaded.
	/// </summary>
	public void NameChange()
	{
		MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("TeamPlayNameChange",
		                                                                    delegate(GameObject LoadedObj) {
			LoadedObj.GetComponent<TeamPlayNameChangeDialog>().Setup(Controller.SaveGame);
		}));
	}
}
