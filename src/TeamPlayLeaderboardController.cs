using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Facebook;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;

/// <summary>
/// Controller to display team play leaderboards.
/// </summary>
public class TeamPlayLeaderboardController : TeamPlayContentScreenDisplayer {

	/// <summary>
	/// An aspect that lets team play change how leaderboards appear.
	/// </summary>
	[System.Serializable]
	public class LeaderboardAspect : GenericAspect<TeamPlayContentScreen.Type> {

		/// <summary>
		/// Gets or sets the prototype object to instantiate rows of leaderboard data.
		/// </summary>
		public GameObject RowPrototype = null;

		/// <summary>
		/// Gets or sets the prototype object to instantiate rows of the local players leaderboard data.
		/// </summary>
		public GameObject MyRowPrototype = null; // This should be its own aspect, but so far, all the data types are the same
	}

	/// <summary>
	/// Gets or sets the parent <see cref="TeamPlaySceneController"/> controller.
	/// </summary>
	public TeamPlaySceneController Controller = null;

	/// <summary>
	/// Gets or sets a reference to the textbox that says "there are no scores to display".
	/// </summary>
	public TextBox NoData = null;

	/// <summary>
	/// Gets or sets the <see cref="Transform"/> to which instantiated objects will be placed into.
	/// </summary>
	public Transform ScrollViewContent = null;

	/// <summary>
	/// Gets or sets the <see cref="ScrollController"/> that scrolls leaderboards about.
	/// </summary>
	public ScrollController ScrollView = null;

	/// <summary>
	/// Gets or sets the <see cref="TextBox"/> displaying the title of this subscreen.
	/// </summary>
	public TextBox SubscreenTitle = null;

	/// <summary>
	/// Gets or sets the different prize displayers that are available.
	/// </summary>
	/// <value>The prize displayers.</value>
	public TeamPlayPrizeDisplayer[] PrizeDisplayers = null;

	/// <summary>
	/// Gets or sets the prize heading.
	/// </summary>
	/// <value>The prize heading.</value>
	public TextBox PrizeHeading = null;

	/// <summary>
	/// Gets or sets the button for sign in with facebook.
	/// </summary>
	public Button FacebookSignInButton = null;

	/// <summary>
	/// Gets or sets the different aspects this controller can present.
	/// </summary>
	public LeaderboardAspect[] Aspects = new LeaderboardAspect[0];

	/// <summary>
	/// Gets the current aspect being used.
	/// </summary>
	private LeaderboardAspect ActiveAspect;

	/// <summary>
	/// Gets the screen this controller is currently displaying.
	/// </summary>
	private TeamPlayContentScreen DisplayedScreen;

	/// <summary>
	/// Gets the list of instantiated rows.
	/// </summary>
	private List<GameObject> InstantiatedRows = new List<GameObject>();

	/// <summary>
	/// Starts this instance.
	/// </summary>
	void Start () {
		// The observer listens only to this Controller's notifications, so changes from other
		// scene controllers do not reload this board.
		NotificationCenter.DefaultCenter.AddObserver(this.TournamentChanged,
		                                 "TournamentChanged",
		                                 Controller);
		NotificationCenter.DefaultCenter.AddObserver(this.FacebookAuthenticationChanged,
		                                 "IdentityProviderLoginStateChangedNotification",
		                                 Rebar.Saving.IdentityProviderFacebook.Instance);
		// If the player is already signed in when this starts, no state change ever arrives, so
		// the sign-in button is disabled here instead.
		if (Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState == Rebar.Saving.IdentityProvider.State.Authenticated) {
			FacebookSignInButton.interactionEnabled = false;
		}
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy() {
		// This removes every observer this object registered, so callbacks never reach a destroyed
		// component.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	/// <summary>
	/// Displays the content.
	/// </summary>
	/// <param name="screen">Screen to display.</param>
	public override void DisplayContent(TeamPlayContentScreen screen) {
		// This is set before loading, because ReloadData and any late score callback compare it
		// against Controller.DisplayedScreen.
		DisplayedScreen = screen; // Record the screen this controller is displaying
		CleanUp(); // Remove anything on screen
        switch (screen.ContentType) {
		case TeamPlayContentScreen.Type.TeamRankings:
			PrizeHeading.Text = "TEAM PRIZES";
			break;
		case TeamPlayContentScreen.Type.TeamMVPs:
			PrizeHeading.Text = "TEAM MVP PRIZES";
			break;
		case TeamPlayContentScreen.Type.LeagueMVPs:
			PrizeHeading.Text = "LEAGUE MVP PRIZES";
			break;
		}
		// Every prize panel is hidden first; DisplayPrizes later shows only as many as there are
		// prize groups.
		foreach(var displayer in PrizeDisplayers){
			displayer.DisplayPrize (null);
		}

		// Find the aspect
		ActiveAspect = GenericAspect<TeamPlayContentScreen.Type>.FindAspect(Aspects, screen.ContentType);
		// FindAspect may not find a match, so each content type needs an entry in Aspects or this
		// call fails.
		ActiveAspect.Use();
		if (screen.ContentType == TeamPlayContentScreen.Type.TeamMVPs) {
			// Find the team nice name
			var team = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(screen.ClanID));
			if (team != null) {
				SubscreenTitle.Text = team.Name;
			} else {
				SubscreenTitle.Text = "Unknown Team";
			}
		}

		// Reload the data
		if (Controller.Tournament != null) {
			// With no tournament, the board stays empty until a TournamentChanged notification
			// calls ReloadData.
			ReloadData();
		}
	}

	/// <summary>
	/// Removes anything this object may have added to the stage.
	/// </summary>
	private void CleanUp() {
		// Remove error and no data
		HideError();
		
		// Remove all rows
		foreach (var row in InstantiatedRows) {
			Destroy(row);
		}
		InstantiatedRows.Clear();
    }

	/// <summary>
	/// Reloads the data.
	/// </summary>
	private void ReloadData() {
		// A notification for a screen that is no longer shown is ignored, so it cannot wipe the
		// rows of the screen in front.
		if (Controller.DisplayedScreen != DisplayedScreen) {
			return;
		}
		CleanUp();
		if (Controller.Tournament == null) {
			foreach(var displayer in PrizeDisplayers){
				displayer.DisplayPrize (null);
			}
			DisplayNoData();
			return;
		}
		
		// Get the prizes, and grab scores if we need to
		TeamPlayPrizeGroup[] prizes = null;
		// Default to 5 minutes ago, unless I know better
		var timeLimit = TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5);
		// If I tallied up points more recent than that, go back to the point at which my client updated its most recent total
		if (Controller.SaveGame.TeamPlay.LastUserPointSubmission > timeLimit) {
			// Example: if points were sent 2 minutes ago, the limit is 2 minutes ago rather than
			// 5, so the fetch does not miss the player's newest total.
			timeLimit = Controller.SaveGame.TeamPlay.LastUserPointSubmission;
		}
		var requestedScreen = DisplayedScreen;
		switch(DisplayedScreen.ContentType) {
		case TeamPlayContentScreen.Type.TeamRankings:
			prizes = Controller.Tournament.TeamPrizes;
			// Do something cool while we're grabing scores.
			Controller.DataLoading++;
			Controller.Tournament.GetClanScores(timeLimit, delegate (Response<Tournament, ScoreList<ClanScore>> response, Tournament tournament, ScoreList<ClanScore> scoreList) {
				Controller.DataLoading--;
				if (DisplayedScreen != requestedScreen || Controller.DisplayedScreen != requestedScreen) {
					return;
				}
				if (scoreList == null) {
					DisplayError(response, "There are no scores available.");
                } else {
					DisplayScoreList(scoreList);
				} 
			});
			break;
		case TeamPlayContentScreen.Type.LeagueMVPs:
			prizes = Controller.Tournament.LeagueMVPPrizes;
			// Do something cool while we're grabing scores.
			Controller.DataLoading++;
			Controller.Tournament.GetTopPlayersScores(timeLimit, delegate (Response<Tournament, ScoreList<PlayerScore>> response, Tournament tournament, ScoreList<PlayerScore> scoreList) {
				Controller.DataLoading--;
				if (DisplayedScreen != requestedScreen || Controller.DisplayedScreen != requestedScreen) {
					return;
				}
				if (scoreList == null) {
					DisplayError(response, "There are no scores available.");
				} else {
					DisplayScoreList(scoreList);
				}
			});
			break;
		case TeamPlayContentScreen.Type.TeamMVPs:
			prizes = Controller.Tournament.TeamMVPPrizes;
			// Fetch that team's clan
			var clan = Controller.SaveGame.TeamPlay.TeamFactory.GetCached(DisplayedScreen.ClanID);
			if (clan == null) {
				// No fetch is started and DataLoading is not raised, so nothing has to be
				// decremented on this path.
				DisplayError(null, "This team does not exist.");
				break;
			}
			// Grab the scores
			Controller.DataLoading++;
            Controller.Tournament.GetClanTopPlayerScores(clan, timeLimit, delegate (Response<Tournament, ScoreList<PlayerScore>> response, Tournament tournament, ScoreList<PlayerScore> scoreList) {
				Controller.DataLoading--;
				if (DisplayedScreen != requestedScreen || Controller.DisplayedScreen != requestedScreen) {
					return;
				}
				if (scoreList == null) {
					DisplayError(response, "There are no scores available.");
				} else {
					DisplayScoreList(scoreList);
				}
            });
			break;
		}
	
		// Display the prizes (if any)
		DisplayPrizes(prizes);
	}

	/// <summary>
	/// Displays the prizes.
	/// </summary>
	/// <param name="prizes">Prizes.</param>
	private void DisplayPrizes (TeamPlayPrizeGroup[] prizes) {
		// Make sure there actually are prizes to display
		if (prizes == null) {
			return;
		}
		// Iterate through the prizes we have, or the prize displayers we have, whichever is shorter
		var count = Mathf.Min(prizes.Length, PrizeDisplayers.Length);
		for (var counter = 0; counter < count; counter++) {
			PrizeDisplayers[counter].DisplayPrize(prizes[counter]);
		}
	}

	/// <summary>
	/// Displays the score list.
	/// </summary>
	/// <param name="scoreList">Score list.</param>
	private void DisplayScoreList(ScoreList<PlayerScore> scoreList) {
		DisplayScoreList(scoreList, (row, score) => {
			row.DisplayScore(score);
		});
	}

	/// <summary>
	/// Displays the score list.
	/// </summary>
	/// <param name="scoreList">Score list.</param>
	private void DisplayScoreList(ScoreList<ClanScore> scoreList) {
		DisplayScoreList(scoreList, (row, score) => {
			row.DisplayScore(score);
		});
	}

	/// <summary>
	/// Displays a score list.
	/// </summary>
	/// <param name="scoreList">Score list.</param>
	/// <param name="setRowScore">A lambda that will set the score for the row.</param>
	private void DisplayScoreList<T>(ScoreList<T> scoreList, Action<TeamPlayLeaderboardRow, T> setRowScore) where T : Score {
		// Rows are stacked downward; y becomes more negative by each row's height, so its absolute
		// value is the total list height.
		var scores = scoreList.Scores;
		var currentPlayerDisplayed = false;
		float y = 0;
		float myRowY = 0;
		for (var counter = 0; counter < scores.Length; counter++) {
			if (scores[counter].IsLocalPlayerScore) {
				myRowY = y;
				y -= AddRow(ActiveAspect.MyRowPrototype,	y, scores[counter], setRowScore);
				currentPlayerDisplayed = true;
			} else {
				y -= AddRow(ActiveAspect.RowPrototype,		y, scores[counter], setRowScore);
			}
		}

		// If this is clans, fake out the scores
		if (typeof(T) == typeof(ClanScore)) {
			// Missing clans are added as extra rows. The player row is then counted as shown, so
			// it is not added a second time below.
			y = DisplayFakeScoresForMissingClans((ScoreList<ClanScore>)(object)scoreList, (Action<TeamPlayLeaderboardRow, ClanScore>)(object)setRowScore, y);
			currentPlayerDisplayed = true;
		}

		// Show user
		if (!currentPlayerDisplayed && scoreList.PlayerScore != null) {
			myRowY = y;
			y -= AddRow(ActiveAspect.MyRowPrototype,		y, scoreList.PlayerScore, setRowScore);
		}

		// Show no data if there are no scores
		if (y == 0) {
			DisplayNoData();
		}

		// Configure the score view scroller
		//	Figure out how much we can scroll in points
		var pageScroll = Mathf.CeilToInt(Mathf.Abs(y) - ScrollView.GetComponent<SizeBehavior>().Size.y);
		//	If we can't scroll at all, make this 0
		if (pageScroll < 0) {
			ScrollView.PageCountY = 0;
		} 
		//	If we can, make pages. Add a couple pixels because ScrollController will do strange things once the miniscule gap remains, and this normally works it out since points are rounded up.
		else {
			ScrollView.PageCountY = pageScroll + 1;
		}
		// This aims the scroll near the local player's row and clamps it into the range from 0 to
		// maxPos.
		var tpos = -myRowY / ScrollView.PageHeight - 3 * ScrollView.PageHeight;
		var maxPos = (ScrollView.PageCountY - 2) * ScrollView.PageHeight;
		if (tpos < 0) {
			tpos = 0;
		} else if (tpos > maxPos) {
			tpos = maxPos;
		}
		ScrollView.TargetPageY = (int)tpos;
	}

	/// <summary>
	/// Adds a row.
	/// </summary>
	/// <returns>The height of the added row.</returns>
	/// <param name="rowPrototype">Row prototype.</param>
	/// <param name="rowPosition">Row position.</param>
	/// <param name="score">Score.</param>
	/// <param name="setRowScore">Set row.</param>
	private float AddRow<T>(GameObject rowPrototype, float rowPosition, T score, Action<TeamPlayLeaderboardRow, T> setRowScore) where T : Score{
		var obj = UnityEngine.Object.Instantiate(rowPrototype);
		var row = obj.GetComponent<TeamPlayLeaderboardRow>();
		setRowScore(row, score);
		obj.transform.position = rowPrototype.transform.position;
		obj.transform.Translate(0, rowPosition, 0);
		obj.SetActive(true);
		obj.transform.SetParent(ScrollViewContent);
		// ClickRow gets this index, and it matches the row's place in InstantiatedRows because the
		// index is taken before the Add.
		obj.GetComponent<SendMessageOnClick>().IntArgument = InstantiatedRows.Count;
		InstantiatedRows.Add(obj);
		// This returns the row height, which the caller uses to move its next position down.
		return obj.GetComponent<SizeBehavior>().Size.y;
	}

	/// <summary>
	/// Every team with no score gets a zero row, all sharing one rank, after the real scores.
	/// Returns the new row position.
	/// </summary>
	private float DisplayFakeScoresForMissingClans(ScoreList<ClanScore> scoreList, Action<TeamPlayLeaderboardRow, ClanScore> setRowScore, float rowPosition) {
		// Prepare lists
		var filled = new bool[Team.Teams.Length];
		var lowestScore = long.MaxValue;
		// Find out which teams have scores, and find the lowest score
		foreach (var score in scoreList.Scores) {
			// Clan IDs are used here as one-based indexes into Team.Teams; an ID outside the range
			// throws.
			filled[score.ClanID - 1] = true;
			if (score.Value < lowestScore) {
				lowestScore = score.Value;
			}
		}
		// If there are no scores, the lowest shown score is at least 0.
		if (lowestScore == long.MaxValue) {
			lowestScore = 0;
		}
		// Compute a "rank" for this score that is lower (but not greater) than the lowest scoring team
		var lowestScoreRank = scoreList.Scores.Length + 1; // Last ranked team is length, so make ours last + 1
		if (lowestScore == 0) {
			// ONLY IF the lowest score is zero (because in this case it might not be last, and giving ties is inappropriate here), should this list be shortend
			lowestScoreRank--;
			if (lowestScoreRank <= 0) {
				lowestScoreRank = 1; // Don't have negative ranks
			}
		}

		// Create a list of fake scores
		var fakedScoreList = new List<ClanScore>();
		foreach (var clan in Team.Teams) {
			// filled is indexed by Identifier here but by ClanID - 1 above, so the two numbers
			// have to stay in line.
			if (!filled[clan.Identifier]) {
				var score = new ClanScore(scoreList.Session);
				score.Name = clan.Name;
				score.Value = 0;
				score.ClanID = TeamFactory.TelratraTeamIdentifierToClanID(clan.Identifier);
				score.Rank = lowestScoreRank;
				score.RankChange = 0;
				score.Tournament = Controller.Tournament;
				fakedScoreList.Add(score);
			}
		}

		// Set faked scores
		foreach (var score in fakedScoreList) {
			if (score.IsLocalPlayerScore) {
				rowPosition -= this.AddRow(ActiveAspect.MyRowPrototype, rowPosition, score, setRowScore);
			} else {
				rowPosition -= this.AddRow(ActiveAspect.RowPrototype, rowPosition, score, setRowScore);
			}
		}

		return rowPosition;
	}

	/// <summary>
	/// Raises the tournament changed event.
	/// </summary>
	/// <param name="note">Note.</param>
	private void TournamentChanged(Notification note) {
		ReloadData();
	}

	/// <summary>
	/// Hides the error.
	/// </summary>
	private void HideError() {
		NoData.gameObject.SetActive(false);
	}

	/// <summary>
	/// Displays the error.
	/// </summary>
	/// <param name="response">Response with an error.</param>
	/// <param name="messageForNoError">Message shown when the response holds no error.</param>
	private void DisplayError(Response response, string messageForNoError) {
		Controller.DisplayTeamPlayError(response, messageForNoError);
		// The text box is switched on before its text is set, the same order DisplayNoData uses.
		NoData.gameObject.SetActive(true);
		NoData.Text = "Error Loading Scores";
	}

	/// <summary>
	/// Displays a textbox with the words "no data to display".
	/// </summary>
	private void DisplayNoData() {
		NoData.gameObject.SetActive(true);
		NoData.Text = "No Scores";
	}

	/// <summary>
	/// Clicks the row.
	/// </summary>
	/// <param name="rowIndex">The index of the row that was clicked.</param>
	public void ClickRow(int rowIndex) {
		switch (DisplayedScreen.ContentType) {
		case TeamPlayContentScreen.Type.TeamRankings:
			// The cast works only because team ranking rows always hold ClanScore values.
			Controller.PushScreen(TeamPlayContentScreen.TeamMVPScreen(((ClanScore)InstantiatedRows[rowIndex].GetComponent<TeamPlayLeaderboardRow>().Score).ClanID));
			break;
		case TeamPlayContentScreen.Type.TeamMVPs:
		case TeamPlayContentScreen.Type.LeagueMVPs:
			Controller.PushScreen(TeamPlayContentScreen.ProfileScreen(((PlayerScore)InstantiatedRows[rowIndex].GetComponent<TeamPlayLeaderboardRow>().Score).PlayerID));
			break;
		}
	}

	/// <summary>
	/// Triggered when facebook authentication state changes.
	/// </summary>
	/// <param name="note">The change notification.</param>
	private void FacebookAuthenticationChanged(Notification note) {
		if(Rebar.Saving.IdentityProviderFacebook.Instance.Authenticated) {
			FacebookSignInButton.interactionEnabled = false;
			// The scene reloads only for an existing player; for any other registration state,
			// nothing happens after login.
			Controller.SaveGame.TeamPlay.LoginWithWaitDialog(delegate() {
				if (Controller.SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer) {		
					Controller.SaveGame.GameData.TeamPlay.PlayerID = Controller.SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
					
					// If we've got a viable connection, we're ready!
					SceneLoadHelper.LoadWithBusyIndicator(
						"TeamPlay",
						"TeamPlaySceneLoaded",
						Controller.SaveGame);
				}
			});
		}
	}
}
