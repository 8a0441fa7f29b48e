// The tournament scenes' parts (TournamentHomeScene, TournamentRegistrationScene, TournamentStandingsScene,
// TournamentPrizesScene) and the team-play server the start hands in: what their scene files and prefabs would hold.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		/// <summary>Screens of the "TeamPlayInfo" tutorial (how tournaments work, teams and points, prizes).</summary>
		const int TournamentTutorialScreens = 3;
		/// <summary>Dots of a tournament's prize meter.</summary>
		const int PrizeDots = 5;
		/// <summary>A profile's displayers of single-player trophies (the season's trophies that a player owns).</summary>
		const int ProfileTrophyDisplayers = 4;

		static partial void TournamentParts()
		{
			// The start turns on the design console's "Use Test Team Play Server": the session of the running game answers
			// through the code's own TestTeamPlayServer (the game's team-play server is not here).
			GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = true;

			// an award (a tournament's prizes) flies to the HUD as particles
			Companions[typeof(AnimatedAward)] = new[] { typeof(ParticleSystem) };
			// an entry's countdown shows one of its three states
			Setups[typeof(TournamentTimeRemainingDisplay)] = (c, asset) => Fill(c, c.gameObject, asset, 1);
			// a tournament's prize level in dots
			Setups[typeof(TournamentPrizeMeter)] = (c, asset) => ((TournamentPrizeMeter)c).PrizeDots = Parts<Image>(c, "PrizeDot", PrizeDots, asset);
			// the registration screen: the name field (a tap on it opens the keyboard), the swear filter that checks it, the button that registers
			Setups[typeof(RegistrationScreenController)] = (c, asset) =>
			{
				((RegistrationScreenController)c).RegistrationButton = UiButton(c, "RegistrationButton", c, nameof(RegistrationScreenController.Register), asset);
				Fill(c, c.gameObject, asset, 1);
			};
			// the tutorial's screens, one lit step light each; the first shows, with Next (Done on the last)
			Setups[typeof(TournamentTutorialDialog)] = (c, asset) =>
			{
				var dialog = (TournamentTutorialDialog)c;
				dialog.Screens = new GameObject[TournamentTutorialScreens];
				dialog.ScreenLights = Parts<Image>(dialog, "ScreenLight", TournamentTutorialScreens, asset);
				for (int i = 0; i < TournamentTutorialScreens; i++)
				{
					dialog.Screens[i] = Child(dialog.gameObject, "Screen" + i, asset);
					dialog.Screens[i].SetActive(i == 0);
				}
				// Done, shown in place of Next on the last screen, is a Next past it that closes the tutorial
				dialog.NextButton = UiButton(dialog, "NextButton", dialog, nameof(dialog.Next), asset);
				dialog.DoneButton = Part<Button>(dialog, "DoneButton", b => { b.gameObject.SetActive(false); OnClick(b, dialog, nameof(dialog.Next)); }, asset);
			};
			// the profile's team-play trophies (team MVP, league MVP, winning team) and its single-player trophies
			Setups[typeof(TournamentProfileController)] = (c, asset) =>
			{
				var profile = (TournamentProfileController)c;
				profile.TeamPlayTrophies = Parts<NewTrophyDisplayer>(profile, "TeamPlayTrophy", 3, asset);
				profile.SinglePlayerTrophies = Parts<NewTrophyDisplayer>(profile, "Trophy", ProfileTrophyDisplayers, asset);
				profile.EditNameButton = UiButton(profile, "EditNameButton", profile, nameof(profile.NameChange), asset);
				// the switch that shows the player's Facebook picture to others
				profile.FacebookSettingUI = Child(profile.gameObject, "FacebookSettingUI", asset);
				profile.FacebookPreferenceButton = Part<Toggle>(profile.FacebookSettingUI.transform, "FacebookPreferenceButton",
					t => EngineHost.AddPersistentListener(t.onValueChanged, profile, nameof(profile.ToggleFacebookPreference)), asset);
			};
			// a leaderboard's rows (the player's own too) are copies of prototypes that show a score
			var leaderboard = Setups[typeof(TournamentLeaderboardController)];
			Setups[typeof(TournamentLeaderboardController)] = (c, asset) =>
			{
				var board = (TournamentLeaderboardController)c;
				leaderboard(c, asset);
				// the rows lie in the scroll view's content, which scrolls the player's own row into view
				board.ScrollView = Part<ScrollRect>(board, "ScrollView", s => s.gameObject.AddComponent<RectTransform>(), asset);
				board.ScrollView.content = Child(board.ScrollView.gameObject, "Content", asset).AddComponent<RectTransform>();
				board.ScrollViewContent = board.ScrollView.content;
				// a row is a button: a team's opens its MVPs, a player's his profile
				void Row(TournamentLeaderboardRow r) { r.gameObject.AddComponent<RectTransform>(); OnClick(r.gameObject.AddComponent<Button>(), r, nameof(r.Click)); }
				board.RowPrototype = Part<TournamentLeaderboardRow>(board.ScrollViewContent, "RowPrototype", Row, asset).gameObject;
				board.MyRowPrototype = Part<TournamentLeaderboardRow>(board.ScrollViewContent, "MyRowPrototype", Row, asset).gameObject;
			};
			// the friends' header invites friends (the Facebook sign-in asked first)
			AlsoSetup(typeof(TournamentLeaderboardController), (c, asset) =>
			{
				var header = ((TournamentLeaderboardController)c).FriendsHeader;
				UiButton(header, "InviteButton", header, nameof(header.InviteFriends), asset);
			});
		}

		/// <summary>
		/// The home scene's canvas holds the scroller whose content holds the entries, copies of the prototype; the first
		/// running tournament's entry is scrolled into view.
		/// </summary>
		static void TournamentHome(TournamentHomeSceneController home)
		{
			home.gameObject.AddComponent<RectTransform>();
			home.gameObject.AddComponent<Canvas>();
			home.Scroller = Part<ScrollRect>(home, "Scroller", s => s.gameObject.AddComponent<RectTransform>());
			home.Scroller.content = Child(home.Scroller.gameObject, "Content", false).AddComponent<RectTransform>();
			home.EntryPrototype = Part<TournamentHomeEntry>(home.Scroller.content, "EntryPrototype", e => e.gameObject.AddComponent<RectTransform>()).gameObject;
			// an entry's panel for its tournament's state is a button: join a running one, view the standings of one joined or
			// finished, set or clear an upcoming one's reminder
			var entry = home.EntryPrototype.GetComponent<TournamentHomeEntry>();
			foreach (var (panel, handler) in new[] { (entry.NotJoined.gameObject, nameof(entry.JoinTournament)), (entry.Joined.gameObject, nameof(entry.ViewStandings)),
				(entry.Finished.gameObject, nameof(entry.ViewStandings)), (entry.Upcoming, nameof(entry.RemindMe)), (entry.UpcomingReminderScheduled, nameof(entry.RemindMe)) })
				OnClick(panel.AddComponent<Button>(), entry, handler);
			TournamentRewards(home);
			BackButton(home);
		}

		/// <summary>
		/// The prizes scene's ways in: the fee's button, or, where inviting a friend lets the player in, the invitation's and
		/// the gold shields' buttons; with too few friends for a friend prize, a button that invites them.
		/// </summary>
		static void TournamentPrizes(TournamentPrizesSceneController prizes)
		{
			prizes.NonFriendJoin = Child(prizes.gameObject, "NonFriendJoin", false);
			UiButton(prizes.NonFriendJoin.transform, "EnterButton", prizes, nameof(prizes.EnterTournament));
			prizes.FriendJoin = Child(prizes.gameObject, "FriendJoin", false);
			UiButton(prizes.FriendJoin.transform, "InviteButton", prizes, nameof(prizes.EnterTournamentByInvitingAFriend));
			UiButton(prizes.FriendJoin.transform, "PremiumButton", prizes, nameof(prizes.EnterTournamentByPayingPremium));
			prizes.NotEnoughFriends = Child(prizes.gameObject, "NotEnoughFriends", false);
			UiButton(prizes.NotEnoughFriends.transform, "InviteButton", prizes, nameof(prizes.InviteFriends));
			TournamentRewards(prizes);
			BackButton(prizes);
		}

		/// <summary>The standings' tabs, one on at a time (the teams' first), each telling the scene that its rankings are shown.</summary>
		static void StandingsTabs(TournamentStandingsSceneController standings)
		{
			var group = Part<ToggleGroup>(standings, "Tabs");
			foreach (var tab in new[] { "Teams", "Friends", "LeagueMVPs" })
				Part<Toggle>(group, tab + "Tab", t =>
				{
					(t.group, t.isOn) = (group, tab == "Teams");
					EngineHost.AddPersistentListener(t.onValueChanged, standings, "Set" + tab + "TabDisplayed");
				});
		}

		/// <summary>A uGUI button under the owner whose click calls the target's handler.</summary>
		static Button UiButton(Component owner, string name, Component target, string handler, bool asset = false) =>
			Part<Button>(owner, name, b => OnClick(b, target, handler), asset);

		/// <summary>
		/// The tournament scenes that a player may see first in a session tell him of rewards and of an ended tournament
		/// (its summary): they hold a RewardNotifier.
		/// </summary>
		static void TournamentRewards(TournamentSceneController scene)
		{
			Wire(scene.gameObject.AddComponent<RewardNotifier>(), false);
		}
	}
}
