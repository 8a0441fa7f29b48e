/*
 * Shows one tournament leaderboard screen (team rankings, team MVPs, league MVPs or friend
 * rankings). DisplayContent saves the outgoing screen's scroll position, clears the rows, and sets
 * the prize heading and aspect. ReloadData then logs in and requests the matching score list.
 * Every async callback compares a generation number captured before its request, so results that
 * arrive after a later CleanUp are dropped; Controller.DataLoading goes up before each request and
 * down when its callback runs. Scores become cloned row prefabs under ScrollViewContent, the local
 * player's row using its own prototype.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using System;
using Rebar;

public class TournamentLeaderboardController : TournamentContentScreenDisplayer
{
	/// <summary>
	/// Key under which each screen's ContextInfo keeps its vertical normalized scroll position, so
	/// the position is restored when that screen is shown again.
	/// </summary>
	private const string ScrollPositionKey = "scrollPosition";
	public TournamentStandingsSceneController Controller;
	public Text NoData;
	public Transform ScrollViewContent;
	public ScrollRect ScrollView;
	public Text SubscreenTitle;
	public TournamentPrizeDisplayer[] PrizeDisplayers;
	public Text PrizeHeading;
	public GameObject RowPrototype;
	public GameObject MyRowPrototype;
	public TournamentFriendsHeaderController FriendsHeader;
	public LeaderboardAspect[] Aspects;
	/// <summary>
	/// Aspect for the displayed content type, found in DisplayContent and applied with Use.
	/// </summary>
	private LeaderboardAspect ActiveAspect;
	
	[System.Serializable]
	public class LeaderboardAspect : GenericAspect<TournamentContentScreen.Type> {}
	
	private TournamentContentScreen DisplayedScreen;
	
	/// <summary>
	/// Every row AddRow creates; CleanUp destroys and clears them so each load starts from an empty
	/// list.
	/// </summary>
	private List<GameObject> InstantiatedRows = new List<GameObject>();
	
	/// <summary>
	/// Incremented by every CleanUp. Callbacks compare their captured copy to it and return early
	/// if a newer load or clean-up happened since.
	/// </summary>
	private int LoadGeneration;
	
	private void Start()
	{
		// The prototypes stay inactive templates; AddRow activates each clone.
		RowPrototype.SetActive(false);
		MyRowPrototype.SetActive(false);
		
		// Reloads whenever Controller posts "TournamentChanged", which also covers the case where
		// DisplayContent skipped loading because no tournament existed yet.
		NotificationCenter.DefaultCenter.AddObserver(TournamentChanged, "TournamentChanged", Controller, false);
	}
	
	private void OnDestroy()
	{
		// Removes every observation this object registered, so notifications no longer reach a
		// destroyed component.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	public override void DisplayContent(TournamentContentScreen screen)
	{
		// Saves the outgoing screen's scroll position in that screen's own ContextInfo before it
		// is replaced.
		if (DisplayedScreen != null)
		{
			DisplayedScreen.ContextInfo[ScrollPositionKey] = ScrollView.verticalNormalizedPosition;
		}
		
		DisplayedScreen = screen;
		
		// Bumping the generation here makes any request still pending for the previous screen
		// ignore its result.
		CleanUp();
		
		switch (screen.ContentType)
		{
			case TournamentContentScreen.Type.TeamRankings:
			{
				PrizeHeading.text = "TEAM PRIZES";
				break;
			}
			case TournamentContentScreen.Type.TeamMVPs:
			{
				PrizeHeading.text = "TEAM MVP PRIZES";
				break;
			}
			case TournamentContentScreen.Type.LeagueMVPs:
			{
				PrizeHeading.text = "LEAGUE MVP PRIZES";
				break;
			}
			case TournamentContentScreen.Type.FriendRankings:
			{
				PrizeHeading.text = "FRIEND PRIZES";
				break;
			}
		}
		
		// All prize slots are hidden until loaded data supplies prizes.
		foreach (TournamentPrizeDisplayer displayer in PrizeDisplayers)
		{
			displayer.DisplayPrize(null);
		}
		
		ActiveAspect = GenericAspect<TournamentContentScreen.Type>.FindAspect<LeaderboardAspect>(Aspects, screen.ContentType);
		ActiveAspect.Use();
		
		if (screen.ContentType == TournamentContentScreen.Type.TeamMVPs)
		{
			// Converts the screen's clan ID to a team index for the title; a null team gets a
			// fallback title.
			Team team = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(screen.ClanID));
			if (team != null)
			{
				SubscreenTitle.text = team.Name;
			}
			else
			{
				SubscreenTitle.text = "Unknown Team";
			}
		}
		
		if (Controller.Tournament != null)
		{
			ReloadData();
		}
	}
	
	private void CleanUp()
	{
		++LoadGeneration;
		HideError();
		
		foreach (GameObject obj in InstantiatedRows)
		{
			GameObject.Destroy(obj);
		}
		InstantiatedRows.Clear();
	}
	
	/// <summary>
	/// Does nothing unless Controller currently shows this displayer's screen. Otherwise it clears
	/// rows, logs in, and in the login callback picks the prize array and requests the score list
	/// for the content type. The prize array is shown right after the request is issued. Friend
	/// prizes are shown only inside the score callback, because they depend on
	/// NumberOfFriendsRegistered.
	/// </summary>
	private void ReloadData()
	{
		if (Controller.DisplayedScreen != DisplayedScreen)
			return;
		
		CleanUp();
		
		if (Controller.Tournament == null)
		{
			foreach (TournamentPrizeDisplayer displayer in PrizeDisplayers)
			{
				displayer.DisplayPrize(null);
			}
			
			DisplayNoData();
			
			return;
		}
		
		TeamPlayPrizeGroup[] prizes = null;
		
		// Captured once and shared by the login callback and the nested score callbacks. All of
		// them are voided by any CleanUp that happens before they run.
		int generation = LoadGeneration;
		++Controller.DataLoading;
		Controller.SaveGame.TeamPlay.Login(delegate (Rebar.Sauron.TeamPlay.Error error)
		{
			--Controller.DataLoading;
			if (generation != LoadGeneration)
				return;
			
			switch (DisplayedScreen.ContentType)
			{
				case TournamentContentScreen.Type.TeamRankings:
				{
					prizes = Controller.Tournament.TeamPrizes;
					
					++Controller.DataLoading;
					Controller.Tournament.GetClanScores(delegate (Rebar.Sauron.TeamPlay.Response<Tournament, ScoreList<ClanScore>> response, Tournament tournament, ScoreList<ClanScore> scoreList)
					{
						--Controller.DataLoading;
						if (generation != LoadGeneration)
							return;
						
						if (scoreList == null)
						{
							DisplayError(response, "There are no scores available.");
						}
						else
						{
							DisplayScoreList(scoreList);
						}
					});
					break;
				}
				case TournamentContentScreen.Type.LeagueMVPs:
				{
					prizes = Controller.Tournament.LeagueMVPPrizes;
					
					++Controller.DataLoading;
					Controller.Tournament.GetTopPlayersScores(delegate (Rebar.Sauron.TeamPlay.Response<Tournament, ScoreList<PlayerScore>> response, Tournament tournament, ScoreList<PlayerScore> scoreList)
					{
						--Controller.DataLoading;
						if (generation != LoadGeneration)
							return;
						
						if (scoreList == null)
						{
							DisplayError(response, "There are no scores available.");
						}
						else
						{
							DisplayScoreList(scoreList);
						}
					});
					break;
				}
				case TournamentContentScreen.Type.TeamMVPs:
				{
					prizes = Controller.Tournament.TeamMVPPrizes;
					
					// Only the cached clan is used. If it is absent from the cache, an error is
					// shown and no request is made.
					Clan team = Controller.SaveGame.TeamPlay.TeamFactory.GetCached(DisplayedScreen.ClanID);
					if (team != null)
					{
						++Controller.DataLoading;
						Controller.Tournament.GetClanTopPlayerScores(team, delegate (Rebar.Sauron.TeamPlay.Response<Tournament, ScoreList<PlayerScore>> response, Tournament tournament, ScoreList<PlayerScore> scoreList)
						{
							--Controller.DataLoading;
							if (generation != LoadGeneration)
								return;
							
							if (scoreList == null)
							{
								DisplayError(response, "There are no scores available.");
							}
							else
							{
								DisplayScoreList(scoreList);
							}
						});
					}
					else
					{
						DisplayError(null, "This team does not exist.");
					}
					
					break;
				}
				// Friend prizes are tiered by friend count, so prizes stays null here. The
				// DisplayPrizes call below then leaves the displayers unchanged for this case.
				case TournamentContentScreen.Type.FriendRankings:
				{
					++Controller.DataLoading;
					Controller.Tournament.GetFriendScores(delegate (Rebar.Sauron.TeamPlay.Response<Tournament, ScoreList<PlayerScore>> response, Tournament tournament, ScoreList<PlayerScore> scoreList)
					{
						--Controller.DataLoading;
						if (generation != LoadGeneration)
							return;
						
						if (scoreList == null)
						{
							DisplayError(response, "There are no scores available.");
						}
						else
						{
							DisplayScoreList(scoreList);
							
							TeamPlayFriendPrizeGroup prizeGroup = ((TelratraTournament)tournament).GetFriendPrizesForFriendCount(tournament.NumberOfFriendsRegistered);
							DisplayPrizes(prizeGroup == null ? null : prizeGroup.Prizes);
							
							FriendsHeader.UpdateDisplay();
						}
					});
					break;
				}
			}
			
			DisplayPrizes(prizes);
		});
	}
	
	/// <summary>
	/// Fills displayers in order up to the shorter length. For example, 5 groups and 3 displayers
	/// show only the first 3 groups. Displayers past the prize count, and all of them when prizes
	/// is null, are left as they were.
	/// </summary>
	private void DisplayPrizes(TeamPlayPrizeGroup[] prizes)
	{
		if (prizes == null)
			return;
		
		int n = Mathf.Min(prizes.Length, PrizeDisplayers.Length);
		for (int i = 0; i < n; ++i)
		{
			PrizeDisplayers[i].DisplayPrize(prizes[i]);
		}
	}
	
	private void DisplayScoreList(ScoreList<PlayerScore> scoreList)
	{
		DisplayScoreList(scoreList, delegate (TournamentLeaderboardRow row, PlayerScore score)
		{
			row.DisplayScore(score);
		});
	}
	
	private void DisplayScoreList(ScoreList<ClanScore> scoreList)
	{
		DisplayScoreList(scoreList, delegate (TournamentLeaderboardRow row, ClanScore score)
		{
			row.DisplayScore(score);
		});
	}
	
	/// <summary>
	/// Builds one row per score, choosing the highlighted prototype for the local player's entry,
	/// then decides between "No Scores" and the scroll behaviour.
	/// </summary>
	private void DisplayScoreList<T>(ScoreList<T> scoreList, Action<TournamentLeaderboardRow, T> setRowScore) where T : Score
	{
		T[] scores = scoreList.Scores;
		
		GameObject playerScoreRow = null;
		// Tracks whether any row is shown. It starts true for a non-empty list and is forced true
		// below for clan lists and when the player's own score is appended.
		bool anyNonZeroScores = scores.Length > 0;
		
		for (int i = 0; i < scores.Length; ++i)
		{
			if (scores[i].IsLocalPlayerScore)
			{
				playerScoreRow = AddRow(MyRowPrototype, scores[i], setRowScore);
			}
			else
			{
				AddRow(RowPrototype, scores[i], setRowScore);
			}
		}
		
		// Clan lists are padded with zero-score rows for teams absent from the results, so a clan
		// list never ends at "No Scores". The casts go through object because T is a type
		// parameter here.
		if (typeof(T) == typeof(ClanScore))
		{
			DisplayFakeScoresForMissingClans((ScoreList<ClanScore>)(object)scoreList, (Action<TournamentLeaderboardRow, ClanScore>)(object)setRowScore);
			anyNonZeroScores = true;
		}
		
		// When the local player is not in the listed scores but the list carries their score, that
		// score is appended last with the highlighted prototype.
		if (playerScoreRow == null && scoreList.PlayerScore != null)
		{
			anyNonZeroScores = true;
			playerScoreRow = AddRow(MyRowPrototype, scoreList.PlayerScore, setRowScore);
		}
		
		if (!anyNonZeroScores)
		{
			DisplayNoData();
		}
		
		// A saved scroll position takes precedence over scrolling to the player's row. Both
		// adjustments are deferred through RunLater, and the Unity null checks skip them if the
		// ScrollView or row has been destroyed by then.
		if (DisplayedScreen.ContextInfo.ContainsKey(ScrollPositionKey))
		{
			ThreadingUtil.Instance.RunLater(() =>
			{
				if (ScrollView)
				{
					ScrollView.verticalNormalizedPosition = DisplayedScreen.ContextInfo.Get(ScrollPositionKey, 0f);
				}
			}, 0f);
		}
		else if (playerScoreRow != null)
		{
			ThreadingUtil.Instance.RunLater(() =>
			{
				if (ScrollView && playerScoreRow != null)
				{
					ScrollView.ScrollChildToVisible(playerScoreRow.GetComponent<RectTransform>());
				}
			}, 0f);
		}
	}
	
	/// <summary>
	/// Clones the prototype and fills it through setRowScore before activating it. It is parented
	/// with worldPositionStays false, so it keeps its local layout values under the content, and
	/// then recorded for CleanUp.
	/// </summary>
	private GameObject AddRow<T>(GameObject rowPrototype, T score, Action<TournamentLeaderboardRow, T> setRowScore) where T : Score
	{
		GameObject obj = GameObject.Instantiate(rowPrototype) as GameObject;
		TournamentLeaderboardRow row = obj.GetComponent<TournamentLeaderboardRow>();
		
		setRowScore(row, score);
		
		obj.SetActive(true);
		obj.transform.SetParent(ScrollViewContent, false);
		
		InstantiatedRows.Add(obj);
		
		return obj;
	}
	
	/// <summary>
	/// Marks which teams appear and finds the lowest listed score. Missing teams get rank
	/// Scores.Length + 1, or Scores.Length when the lowest score is 0 (tying with the zero-scored
	/// teams), never below 1. Examples: 3 scores with lowest 500 give rank 4; 3 scores with lowest
	/// 0 give rank 3; an empty list sets minScore to 0, and rank goes 1, then 0, then is clamped to
	/// 1.
	/// </summary>
	private GameObject DisplayFakeScoresForMissingClans(ScoreList<ClanScore> scoreList, Action<TournamentLeaderboardRow, ClanScore> setRowScore)
	{
		bool[] exists = new bool[Team.Teams.Length];
		long minScore = long.MaxValue;
		foreach (ClanScore clanScore in scoreList.Scores)
		{
			// exists is indexed by ClanID - 1 here and by team.Identifier below, so these two
			// numberings must line up. A ClanID outside 1..Team.Teams.Length throws.
			exists[clanScore.ClanID - 1u] = true;
			
			if (clanScore.Value < minScore)
			{
				minScore = clanScore.Value;
			}
		}
		if (minScore == long.MaxValue)
		{
			minScore = 0;
		}
		
		int rank = scoreList.Scores.Length + 1;
		if (minScore == 0)
		{
			--rank;
			if (rank <= 0)
			{
				rank = 1;
			}
		}
		
		List<ClanScore> missingScores = new List<ClanScore>();
		foreach (Team team in Team.Teams)
		{
			if (!exists[team.Identifier])
			{
				// Each placeholder score gets value 0, so the row shows "-" as its rank. It is
				// built from the list's session, so IsLocalPlayerScore can still mark the player's
				// own team.
				ClanScore missingScore = new ClanScore(scoreList.Session);
				missingScore.Name = team.Name;
				missingScore.Value = 0;
				missingScore.ClanID = TeamFactory.TelratraTeamIdentifierToClanID(team.Identifier);
				missingScore.Rank = rank;
				missingScore.RankChange = 0;
				missingScore.Tournament = Controller.Tournament;
				missingScores.Add(missingScore);
			}
		}
		
		GameObject playerScoreRow = null;
		
		foreach (ClanScore missingScore in missingScores)
		{
			if (missingScore.IsLocalPlayerScore)
			{
				playerScoreRow = AddRow(MyRowPrototype, missingScore, setRowScore);
			}
			else
			{
				AddRow(RowPrototype, missingScore, setRowScore);
			}
		}
		
		return playerScoreRow;
	}
	
	private void TournamentChanged(Notification note)
	{
		ReloadData();
	}

	private void HideError()
	{
		NoData.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Hands the response and fallback message to Controller, then shows a fixed error label in the
	/// NoData text.
	/// </summary>
	private void DisplayError(Rebar.Sauron.TeamPlay.Response response, string messageForNoError)
	{
		Controller.DisplayTeamPlayError(response, messageForNoError);
		
		NoData.gameObject.SetActive(true);
		NoData.text = "Error Loading Scores";
	}

	private void DisplayNoData()
	{
		NoData.gameObject.SetActive(true);
		NoData.text = "No Scores";
	}
}
