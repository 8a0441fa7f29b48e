/*
 * Shows a profile screen for either the local player or another player fetched by ID, with name,
 * team, picture, season stats and trophies. The scene controller calls DisplayContent; for another
 * player it blanks the view with HidePlayerData, asks the player factory, and calls DisplayPlayer
 * when the callback arrives. The counters displayRequest and pictureRequest move on with each new
 * display or picture load, so callbacks from earlier requests see a mismatch and skip their UI
 * updates. Team info is refreshed on each display and whenever the controller posts a tournament
 * change. The local player's Facebook picture choice is compared with its value at display time
 * and sent through UpdateProfile when the screen changes or hides.
 */
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using UnityEngine;

public class TeamPlayProfileController : TeamPlayContentScreenDisplayer
{
	public TeamPlaySceneController Controller;

	public ScrollController ScrollView;

	public TextBox Name;

	public SpriteRenderer ProfilePicture;

	public SpriteRenderer TeamLogo;

	public TextBox TeamName;

	public TextBox Level;

	public TextBox SeasonsWon;

	public TextBox SeasonsPlayed;

	public TextBox TeamMVP;

	public TextBox LeagueMVP;

	public TrophyDisplayer[] TeamPlayTrophies;

	public TrophyDisplayer[] SinglePlayerTrophies;
	
	public TextBox NoSinglePlayerTrophiesPlaceholderText;
	
	public Button FacebookPreferenceButton;

	public GameObject FacebookSettingUI;
	
	public TextBox ProfileText;

	public Button FacebookSignInButton;

	public Sprite UnsetTeamLogo;
	
	public Sprite GenericPlayerPicture;

	/// <summary>
	/// The player last passed to DisplayPlayer. HidePlayerData does not clear it, so the previous
	/// player stays here until a fetch completes.
	/// </summary>
	Rebar.Sauron.TeamPlay.Player DisplayedPlayer;
	/// <summary>
	/// Raised by each UpdateProfileImage call. A picture callback applies its sprite only if this
	/// still equals the value it captured.
	/// </summary>
	int pictureRequest;
	/// <summary>
	/// Raised by each DisplayContent call. Player and clan callbacks compare their captured copy.
	/// For example, open profile A (1) and then B (2): A's late response carries 1, not 2, so it is
	/// ignored.
	/// </summary>
	int displayRequest;
	/// <summary>
	/// The local player's DisplaySocialImage as it stood when DisplayPlayer showed them.
	/// SaveFacebookPreference compares against it.
	/// </summary>
	bool originalFacebookPreference;
	/// <summary>
	/// Saves any pending preference change from the previous profile before moving on. MyProfile
	/// shows at once, Profile fetches by screen.PlayerID, and other content types do nothing
	/// further.
	/// </summary>
	public override void DisplayContent(TeamPlayContentScreen screen)
	{
		SaveFacebookPreference();
		int myDisplayRequest = ++displayRequest;

		if (screen.ContentType == TeamPlayContentScreen.Type.MyProfile)
		{
			DisplayPlayer(Controller.SaveGame.TeamPlay.Session.LocalPlayer);
		}
		else if (screen.ContentType == TeamPlayContentScreen.Type.Profile)
		{
			TelratraTournament tournament = Controller.Tournament;
			// Both IDs stay 0 when no tournament is selected. They are then passed as-is in the
			// fetch context.
			long tournamentID = 0L;
			long tournamentScheduleID = 0L;
			if (tournament != null)
			{
				tournamentID = tournament.TournamentID;
				tournamentScheduleID = tournament.TournamentSchedule.TournamentScheduleID;
			}

			HidePlayerData();
			// Paired with the decrement at the top of the callback, which runs even for stale
			// responses so the count can return to zero.
			Controller.DataLoading++;
			Controller.SaveGame.TeamPlay.Session.PlayerFactory.Get(screen.PlayerID, TeamPlaySession.NoTimeRequirement, new PlayerFetchContext(tournamentScheduleID, tournamentID), delegate(Response<Rebar.Sauron.TeamPlay.Player> response, Rebar.Sauron.TeamPlay.Player player)
			{
				Controller.DataLoading--;
				if (myDisplayRequest != displayRequest)
					return;
				if (player == null)
				{
					// The given text is shown only when the response has no error of its own.
					Controller.DisplayTeamPlayError(response, "This player does not exist.");
				}
				else
				{
					DisplayPlayer(player);
				}
			});
		}
	}
	
	/// <summary>
	/// The scene controller calls this when another displayer takes over, so a toggled preference
	/// is flushed here.
	/// </summary>
	public override void HideContent()
	{
		SaveFacebookPreference();
	}

	/// <summary>
	/// Every observer added here is removed together in OnDestroy.
	/// </summary>
	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(TournamentChanged, TeamPlaySceneController.TournamentChangedNotification, Controller, false);
		NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance, false);
		if (IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.Authenticated)
		{
			FacebookSignInButton.interactionEnabled = false;
		}
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	/// <summary>
	/// Maps the clan ID to a team identifier and returns a placeholder when no team matches.
	/// </summary>
	string GetTeamName(ulong clanID)
	{
		Team team = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(clanID));
		if (team == null)
		{
			return "- NO TEAM -";
		}
		else
		{
			return team.Name;
		}
	}
	
	void TournamentChanged(Notification note)
	{
		UpdateTeam();
	}
	/// <summary>
	/// Has three cases. With no tournament it shows a placeholder. For the local player it reads
	/// the clan from the tournament with no fetch. For anyone else it shows a loading label and
	/// then fetches the player's clan for the tournament.
	/// </summary>
	void UpdateTeam()
	{
		if (Controller.Tournament == null)
		{
			TeamName.Text = "- NO TEAM -";
			TeamLogo.sprite = UnsetTeamLogo;
		}
		else if (DisplayedPlayer is LocalPlayer)
		{
			TeamName.Text = GetTeamName(Controller.Tournament.PlayerClanID);
			int teamIdentifier = TeamFactory.ClanIDIdentifierToTelratraTeam(Controller.Tournament.PlayerClanID);
			// The identifier indexes the logo array. For example, -1 or a value at or above
			// UILogos.Length falls back to UnsetTeamLogo.
			if (teamIdentifier >= 0 && teamIdentifier < Controller.TeamLogos.UILogos.Length)
			{
				TeamLogo.sprite = Controller.TeamLogos.UILogos[teamIdentifier];
			}
			else
			{
				TeamLogo.sprite = UnsetTeamLogo;
			}
		}
		else
		{
			TeamName.Text = "- LOADING -";
			TeamLogo.sprite = UnsetTeamLogo;
			if (DisplayedPlayer != null)
			{
				// Captured without incrementing, since the clan fetch belongs to the display
				// already in progress.
				int myDisplayRequest = displayRequest;
				Controller.DataLoading++;
				// A callback that lands after another player is shown is dropped, as on the picture
				// path.
				DisplayedPlayer.GetClan(Controller.Tournament.TournamentID, delegate(Response<Rebar.Sauron.TeamPlay.Player, Clan> response, Rebar.Sauron.TeamPlay.Player player, Clan clan)
				{
					Controller.DataLoading--;
					if (myDisplayRequest != displayRequest)
						return;
					// A null response counts as success here.
					if (response == null || response.Error == null)
					{
						// A null clan becomes clan ID 0, which then goes through the same name and
						// logo lookup.
						ulong clanID = (ulong)(clan == null ? 0L : (long)clan.ClanID);
						TeamName.Text = GetTeamName(clanID);
						int teamIdentifier = TeamFactory.ClanIDIdentifierToTelratraTeam(clanID);
						if (teamIdentifier >= 0 && teamIdentifier < Controller.TeamLogos.UILogos.Length)
						{
							TeamLogo.sprite = Controller.TeamLogos.UILogos[teamIdentifier];
						}
						else
						{
							TeamLogo.sprite = UnsetTeamLogo;
						}
					}
					else
					{
						Controller.DisplayTeamPlayError(response, "The team does not exist.");
						TeamName.Text = "- ERROR -";
					}
				});
			}
		}
	}
	/// <summary>
	/// Puts the generic picture up first, then replaces it asynchronously. The local player needs
	/// DisplaySocialImage set. Others also need Facebook as the main network and a non-empty
	/// Facebook ID.
	/// </summary>
	void UpdateProfileImage()
	{
		pictureRequest++;
		int myRequest = pictureRequest;
		ProfilePicture.sprite = GenericPlayerPicture;

		if (DisplayedPlayer is LocalPlayer)
		{
			if (((LocalPlayer)DisplayedPlayer).DisplaySocialImage)
			{
				FacebookProfilePicture.GetPicture(delegate(Sprite sprite)
				{
					// Testing ProfilePicture uses Unity's destroyed-object check, so the sprite is
					// not set on a renderer that is gone.
					if (sprite != null && pictureRequest == myRequest && ProfilePicture)
					{
						ProfilePicture.sprite = sprite;
					}
				});
			}
		}
		else if (DisplayedPlayer != null)
		{
			if (DisplayedPlayer.MainSocialNetwork == SocialNetwork.Facebook
			    && !string.IsNullOrEmpty(DisplayedPlayer.GetSocialNetworkID(SocialNetwork.Facebook)) 
			    && DisplayedPlayer.DisplaySocialImage)
			{
                FacebookProfilePicture.FetchFacebookPicture(DisplayedPlayer.GetSocialNetworkID(SocialNetwork.Facebook), 219, 512, delegate(Sprite sprite)
				{
					if (sprite != null && pictureRequest == myRequest)
					{
						ProfilePicture.sprite = sprite;
					}
				});
			}
		}
	}
	
	/// <summary>
	/// Fills every field from the player. The stat labels and the three team trophy displayers
	/// share the same counts. The Facebook setting UI is shown only for the local player, and other
	/// players get a profile caption instead.
	/// </summary>
	void DisplayPlayer(Rebar.Sauron.TeamPlay.Player player)
	{
		DisplayedPlayer = player;
		Name.Text = player.Name;
        UpdateTeam();
        UpdateProfileImage();
		SeasonsWon.Text = player.ClanWinTrophies.ToString();
		SeasonsPlayed.Text = player.TournamentsParticipated.ToString();
		TeamMVP.Text = player.ClanMVPTrophies.ToString();
		LeagueMVP.Text = player.OverallMVPTrophies.ToString();
		TeamPlayTrophies[0].SetTeamPlayTrophy(TeamPlayTrophy.TeamMVPTrophy, player.ClanMVPTrophies);
		TeamPlayTrophies[1].SetTeamPlayTrophy(TeamPlayTrophy.LeagueMVPTrophy, player.OverallMVPTrophies);
		TeamPlayTrophies[2].SetTeamPlayTrophy(TeamPlayTrophy.WinningTeamTrophy, player.ClanWinTrophies);
		Level.Text = TelratraPlayer.GetLevel(DisplayedPlayer).ToString();
		
		// Owned single-player trophies fill the displayers from the front, and the leftover slots
		// are hidden. Trophies beyond the last displayer are not shown.
		int i = 0;
		// The inventory's item order decides which owned trophies get the front slots.
		Trophy[] trophies = Belvaren.Instance.Inventory.GetItems<Trophy>();
		foreach (Trophy trophy in trophies)
		{
			if (i < SinglePlayerTrophies.Length && TelratraPlayer.GetTrophyCount(player, trophy.ID) > 0)
			{
				SinglePlayerTrophies[i].gameObject.SetActive(true);
				SinglePlayerTrophies[i].Trophy = trophy;
				i++;
			}
		}
		
		// With 5 displayers and 2 owned trophies, slots 0 and 1 are shown, i ends at 2, the
		// placeholder hides, and the loop below hides slots 2 to 4.
		NoSinglePlayerTrophiesPlaceholderText.gameObject.SetActive(i==0);
		for (; i<SinglePlayerTrophies.Length; i++)
		{
			SinglePlayerTrophies[i].gameObject.SetActive(false);
		}

		if (player is LocalPlayer)
		{
			// Recorded here so SaveFacebookPreference can tell whether the toggle changed it.
			originalFacebookPreference = ((LocalPlayer)player).DisplaySocialImage;
			FacebookPreferenceButton.Selected = originalFacebookPreference;
			FacebookSettingUI.SetActive(true);
			ProfileText.gameObject.SetActive(false);
		}
		else
		{
			ProfileText.gameObject.SetActive(true);
			FacebookSettingUI.SetActive(false);
			ProfileText.Text = player.Name + "'S PROFILE";
		}
		// Each new profile starts scrolled to the top.
		ScrollView.CurrentPageY = 0;
	}
	/// <summary>
	/// Blanks the screen while a fetch runs. The team trophies are reset with zero counts, and all
	/// single-player trophy slots, the preference UI and the caption are hidden.
	/// </summary>
	void HidePlayerData()
	{
		Name.Text = "Loading...";
		UpdateTeam();
		UpdateProfileImage();
		SeasonsWon.Text = string.Empty;
		SeasonsPlayed.Text = string.Empty;
		TeamMVP.Text = string.Empty;
		LeagueMVP.Text = string.Empty;
		TeamPlayTrophies[0].SetTeamPlayTrophy(TeamPlayTrophy.TeamMVPTrophy, 0);
		TeamPlayTrophies[1].SetTeamPlayTrophy(TeamPlayTrophy.LeagueMVPTrophy, 0);
		TeamPlayTrophies[2].SetTeamPlayTrophy(TeamPlayTrophy.WinningTeamTrophy, 0);
		Level.Text = "...";
		foreach (TrophyDisplayer displayer in SinglePlayerTrophies)
		{
			displayer.gameObject.SetActive(false);
		}
		FacebookSettingUI.SetActive(false);
		ProfileText.gameObject.SetActive(false);
		ScrollView.CurrentPageY = 0;
	}
	/// <summary>
	/// Writes the button state to the local player at once and reloads the picture. UpdateProfile
	/// is only called later, by SaveFacebookPreference.
	/// </summary>
	void ToggleFacebookPreference()
	{
		Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage = FacebookPreferenceButton.Selected;
		UpdateProfileImage();
	}

	/// <summary>
	/// Calls UpdateProfile only when the local player is shown and the preference differs from the
	/// value recorded at display.
	/// </summary>
	void SaveFacebookPreference()
	{
		if (DisplayedPlayer is LocalPlayer
		    && originalFacebookPreference != Controller.SaveGame.TeamPlay.Session.LocalPlayer.DisplaySocialImage)
		{
			((LocalPlayer)DisplayedPlayer).UpdateProfile(null);
		}
	}
	/// <summary>
	/// Acts only on a change to authenticated. After login, a player found to be already registered
	/// has their ID stored and the TeamPlay scene reloaded.
	/// </summary>
	void FacebookAuthenticationChanged(Notification note)
	{
		if (IdentityProviderFacebook.Instance.Authenticated)
		{
			FacebookSignInButton.interactionEnabled = false;
			Controller.SaveGame.TeamPlay.LoginWithWaitDialog(delegate()
			{
				if (Controller.SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
				{
					Controller.SaveGame.GameData.TeamPlay.PlayerID = Controller.SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
					SceneLoadHelper.LoadWithBusyIndicator("TeamPlay", TeamPlaySceneController.LoadedNotification, Controller.SaveGame, null);
				}
			});
		}
	}
	
	/// <summary>
	/// Setup runs once the dialog prefab has loaded.
	/// </summary>
	public void NameChange()
	{
		Controller.TeamPlayDialogs.TeamPlayDialogQueue.QueueMessage(new ScenePrefabDialogMessage("TeamPlayNameChange",
			delegate(GameObject LoadedObj)
			{
				LoadedObj.GetComponent<TeamPlayNameChangeDialog>().Setup(Controller.SaveGame);
			}), null);
	}
}
