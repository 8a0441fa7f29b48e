/*
 * Shows a tournament's team and friend summary. If a tournament and a logo image are set, a
 * registered player sees their team's logo, rank and points and their own score, with rank 1 and 0
 * points when scores are missing. An unregistered player sees the leading clan, fetched
 * asynchronously and tracked through the controller's DataLoading count. The friend count and
 * ordinal rank are fetched separately when those labels exist, and are written into format strings
 * taken from the labels' initial text.
 */
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHomeStandingsSummaryDisplayer : MonoBehaviour
{
	public TournamentHomeSceneController Controller;
	public Image TeamLogo;
	public Text TeamRank;
	public Text TeamPoints;
	public Text YourPointsAndTeamRank;
	public Text FriendsPlaying;
	public Text RankAmongFriends;

	private string friendsPlayingFormat;
	private string FriendsPlayingFormat
	{
		get
		{
			// The label's design-time text is captured once as the format before it is
			// overwritten; reading it later would return already-formatted text.
			if(friendsPlayingFormat == null && FriendsPlaying)
			{
				friendsPlayingFormat = FriendsPlaying.text;
			}
			
			return friendsPlayingFormat;
		}
	}

	private string friendsRankFormat;
	private string FriendsRankFormat
	{
		get
		{
			if(friendsRankFormat == null && RankAmongFriends)
			{
				friendsRankFormat = RankAmongFriends.text;
			}
			
			return friendsRankFormat;
		}
	}
	
	private TelratraTournament tournament;
	public TelratraTournament Tournament
	{
		get
		{
			return tournament;
		}
		set
		{
			tournament = value;
			UpdateDisplay();
		}
	}

	private void Start()
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if(tournament != null)
		{
			if(TeamLogo)
			{
				if(tournament.Registered)
				{
					TeamLogo.gameObject.SetActive(true);
					TeamLogo.sprite = Controller.TeamLogos.UILogos[TeamFactory.ClanIDIdentifierToTelratraTeam(tournament.PlayerClanID)];
					var teamScore = tournament.ClanScore;
					if (teamScore == null)
					{
						TeamRank.text = "1";
						TeamPoints.text = "0";
					}
					else
					{
						TeamRank.text = teamScore.Rank.ToString();
						TeamPoints.text = teamScore.Value.ToString("N0");
					}
					var playerScore = tournament.PlayerScore;
					if (playerScore != null)
					{
						YourPointsAndTeamRank.text = string.Format("YOU: {0:N0} ({1})", playerScore.Value, playerScore.ClanRank);
					}
					else
					{
						YourPointsAndTeamRank.text = "YOU: 0 (1)"; // Kinda faking it but whatever
					}
				}
				else
				{
					TeamLogo.gameObject.SetActive(false);
					TeamRank.text = string.Empty;
					TeamPoints.text = string.Empty;
					YourPointsAndTeamRank.text = string.Empty;
					
					// Paired with the decrement inside the callback below.
					Controller.DataLoading++;
					tournament.GetClanScores(delegate(Response<Rebar.Sauron.TeamPlay.Tournament, ScoreList<ClanScore>> response, Rebar.Sauron.TeamPlay.Tournament tournament, ScoreList<ClanScore> scores)
					{
						if(!this) { return; }
						Controller.DataLoading--;
						if(scores != null && scores.Scores.Length > 0)
						{
							TeamLogo.gameObject.SetActive(true);
							// The first entry is shown as the leading clan, with its logo, rank
							// and points.
							ClanScore score = scores.Scores[0];
							TeamLogo.sprite = Controller.TeamLogos.UILogos[TeamFactory.ClanIDIdentifierToTelratraTeam(score.ClanID)];
							TeamRank.text = score.Rank.ToString();
							TeamPoints.text = score.Value.ToString("N0");
						}
						else if(response != null && response.Error == null) // This may mean there's no one on that team yet
						{
							TeamLogo.gameObject.SetActive(true);
							TeamLogo.sprite = Controller.TeamLogos.UILogos[0];
							TeamRank.text = "1";
							TeamPoints.text = "0";
						}
						else
						{
							Debug.LogError("Unable to load clan scores: " + response);
						}
					});
				}
			}
			
			if(FriendsPlaying || RankAmongFriends)
			{
				// Blanked before the request so that stale values do not show while it is pending.
				UpdateFriendInfo(string.Empty, string.Empty);
				tournament.GetFriendScores(delegate(Response<Rebar.Sauron.TeamPlay.Tournament, ScoreList<PlayerScore>> response, Rebar.Sauron.TeamPlay.Tournament teamPlayTournament, ScoreList<PlayerScore> scores)
				{
					if(!this) { return; }

					// These remain "Error" only when no score list came back.
					string friendsPlaying = "Error";
					string rankAmongFriends = "Error";

					if(scores != null)
					{
						int numberFriendsPlaying = 0;
						if(teamPlayTournament != null)
						{
							numberFriendsPlaying = teamPlayTournament.NumberOfFriendsRegistered;
							friendsPlaying = numberFriendsPlaying.ToString();
						}

						PlayerScore playerScore = scores.PlayerScore;
						if(playerScore != null)
						{
							rankAmongFriends = StringFormatting.GetOrdinal(playerScore.FriendRank);
						}
						else
						{
							// Without a friend score, the player ranks after every registered
							// friend: with 3 registered, this shows the ordinal of 4; if the
							// tournament is null, it shows the ordinal of 1.
							rankAmongFriends = StringFormatting.GetOrdinal(numberFriendsPlaying + 1);
						}
					}
					else
					{
						Debug.LogWarning("Couldn't load friend scores: " + response);
					}
					
					UpdateFriendInfo(friendsPlaying, rankAmongFriends);
				});
			}
		}
		else
		{
			if(TeamLogo)
			{
				TeamLogo.gameObject.SetActive(false);
				TeamRank.text = string.Empty;
				TeamPoints.text = string.Empty;
				YourPointsAndTeamRank.text = string.Empty;
			}
			
			UpdateFriendInfo(string.Empty, string.Empty);
		}
	}

	private void UpdateFriendInfo(string friendsPlaying, string rankAmongFriends)
	{
		// Each label is optional; Unity's bool check on an unassigned component is false.
		if(FriendsPlaying)
		{
			FriendsPlaying.text = string.Format(FriendsPlayingFormat, friendsPlaying);
		}
		
		if(RankAmongFriends)
		{
			RankAmongFriends.text = string.Format(FriendsRankFormat, rankAmongFriends);
		}
	}
}
