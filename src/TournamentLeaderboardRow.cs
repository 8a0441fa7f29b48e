/*
 * Fills one leaderboard row from a score and navigates when it is tapped. DisplayScore sets the
 * name and value for every score, then dispatches on the runtime type to a PlayerScore or
 * ClanScore variant. That variant sets the rank, rank-change arrows, logo and, for players, a
 * profile picture. The stored Score is what Click casts later, so Click relies on the displayed
 * content type matching the kind of score the row received.
 */
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

public class TournamentLeaderboardRow : MonoBehaviour
{
	public TournamentStandingsSceneController Controller;
	public Image RankUpArrow;
	public Image RankDownArrow;
	public Text RankChangeAmount;
	public Text Rank;
	public Image TeamLogo;
	public Image PlayerImage;
	public Text Name;
	public Text Value;

	/// <summary>
	/// Set by DisplayScore and read by Click.
	/// </summary>
	public Score Score { get; private set; }
	
	private const int ProfilePictureRequiredSize = 108;
	
	public void DisplayScore(Score score)
	{
		Score = score;
		
		if (Name)
		{
			Name.text = score.Name;
		}
		if (Value)
		{
			// "N0" adds group separators and no decimals; for example, 1234567 shows as
			// "1,234,567" under an English culture.
			Value.text = score.Value.ToString("N0");
		}
		
		if (score is PlayerScore)
		{
			DisplayScore((PlayerScore)score);
		}
		if (score is ClanScore)
		{
			DisplayScore((ClanScore)score);
		}
	}
	
	private void DisplayScore(PlayerScore score)
	{
		int rank, rankChange;
		
		// A nonzero OverallRank selects the friend rank if that is nonzero, otherwise the overall
		// rank, and also sets the team logo. An OverallRank of 0 falls back to the clan rank
		// values and leaves the logo untouched.
		if (score.OverallRank != 0)
		{
			int teamIndex = TeamFactory.ClanIDIdentifierToTelratraTeam(score.ClanID);
			if (teamIndex >= 0 && teamIndex < Controller.TeamLogos.UILogos.Length)
			{
				TeamLogo.sprite = Controller.TeamLogos.UILogos[teamIndex];
			}
			
			if (score.FriendRank == 0)
			{
				rank = score.OverallRank;
				rankChange = score.OverallRankChange;
			}
			else
			{
				rank = score.FriendRank;
				rankChange = score.FriendRankChange;
			}
		}
		else
		{
			rank = score.ClanRank;
			rankChange = score.ClanRankChange;
		}
		
		if (Rank)
		{
			Rank.text = rank.ToString("N0");
		}
		
		if (RankChangeAmount && RankUpArrow && RankDownArrow)
		{
			// A negative change shows the up arrow and a positive one the down arrow. The number
			// shown is the magnitude capped at 999, so -1500 shows "999".
			RankUpArrow.gameObject.SetActive((rankChange < 0));
			RankDownArrow.gameObject.SetActive((rankChange > 0));
			RankChangeAmount.gameObject.SetActive(rankChange != 0);
			
			if (rankChange != 0)
			{
				int rankWholeChange = Mathf.Clamp(Mathf.Abs(rankChange), 0, 999);
				RankChangeAmount.text = rankWholeChange.ToString("N0");
			}
		}
		
		if (PlayerImage)
		{
			// The local player's picture comes from GetPicture, but only when DisplaySocialImage
			// is set. Others get one only if their main network is Facebook and they have an ID
			// there. The callbacks recheck PlayerImage because the row may be destroyed before
			// they fire.
			if (score.PlayerID == score.Session.LocalPlayer.PlayerID)
			{
				if (score.Session.LocalPlayer.DisplaySocialImage)
				{
					FacebookProfilePicture.GetPicture(delegate (Sprite sprite)
					{
						if (sprite != null && PlayerImage)
						{
							PlayerImage.sprite = sprite;
						}
					});
				}
			}
			else if (score.MainSocialNetwork == SocialNetwork.Facebook && !string.IsNullOrEmpty(score.GetSocialNetworkID(SocialNetwork.Facebook)))
			{
				FacebookProfilePicture.FetchFacebookPicture(score.GetSocialNetworkID(SocialNetwork.Facebook), ProfilePictureRequiredSize, 512, delegate (Sprite sprite)
				{
					if (sprite != null && PlayerImage)
					{
						PlayerImage.sprite = sprite;
					}
				});
			}
		}
	}
	
	private void DisplayScore(ClanScore score)
	{
		if (TeamLogo)
		{
			int teamIndex = TeamFactory.ClanIDIdentifierToTelratraTeam(score.ClanID);
			if (teamIndex >= 0 && teamIndex < Controller.TeamLogos.UILogos.Length)
			{
				TeamLogo.sprite = Controller.TeamLogos.UILogos[teamIndex];
			}
			else
			{
				TeamLogo.sprite = null;
			}
		}
		
		if (Rank)
		{
			Rank.text = score.Rank.ToString("N0");
		}
		
		// Zero-valued clans, including the placeholder rows the controller adds, show "-" instead
		// of a rank.
		if (score.Value == 0)
		{
			Rank.text = "-";
		}
		
		if (RankChangeAmount && RankUpArrow && RankDownArrow)
		{
			RankUpArrow.gameObject.SetActive((score.RankChange < 0));
			RankDownArrow.gameObject.SetActive((score.RankChange > 0));
			RankChangeAmount.gameObject.SetActive(score.RankChange != 0);
			
			if (score.RankChange != 0)
			{
				int rankWholeChange = Mathf.Clamp(Mathf.Abs(score.RankChange), 0, 999);
				RankChangeAmount.text = rankWholeChange.ToString("N0");
			}
		}
	}
	
	/// <summary>
	/// Team-ranking rows open that clan's MVP screen; rows of the other three content types open
	/// the player's profile.
	/// </summary>
	public void Click()
	{
		switch (Controller.DisplayedScreen.ContentType)
		{
			case TournamentContentScreen.Type.TeamRankings:
			{
				Controller.PushScreen(TournamentContentScreen.TeamMVPScreen(((ClanScore)Score).ClanID));
				break;
			}
			case TournamentContentScreen.Type.TeamMVPs:
			case TournamentContentScreen.Type.FriendRankings:
			case TournamentContentScreen.Type.LeagueMVPs:
			{
				Controller.PushScreen(TournamentContentScreen.ProfileScreen(((PlayerScore)Score).PlayerID));
				break;
			}
		}
	}
}
