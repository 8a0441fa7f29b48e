using UnityEngine;

using Rebar.Ui;
using Rebar.Sauron.TeamPlay;

public class TeamPlayLeaderboardRow : MonoBehaviour {

	/// <summary>
	/// The size that all facebook profile pictures must be.
	/// </summary>
	private const int ProfilePictureRequiredSize = 108;

	/// <summary>
	/// Gets or sets the parent <see cref="TeamPlaySceneController"/> controller.
	/// </summary>
	public TeamPlaySceneController Controller = null;

	/// <summary>
	/// Gets or sets the sprite used when rank improves.
	/// </summary>
	public SpriteRenderer RankUpArrow = null;

	/// <summary>
	/// Gets or sets the sprite used when rank worsens
	/// </summary>
	public SpriteRenderer RankDownArrow = null;

	/// <summary>
	/// Gets or sets the textbox to display the rank change value later.
	/// </summary>
	public TextBox RankChangeAmount = null;

	/// <summary>
	/// Gets or sets the textbox to display the rank value later.
	/// </summary>
	public TextBox Rank = null;

	/// <summary>
	/// Gets or sets the textbox to display the name later.
	/// </summary>
	public TextBox Name = null;

	/// <summary>
	/// Gets or sets the textbox to display the value later.
	/// </summary>
	public TextBox Value = null;

	/// <summary>
	/// Gets or sets the team logo.
	/// </summary>
	/// <value>The team logo.</value>
	public SpriteRenderer TeamLogo = null;

	/// <summary>
	/// Gets or sets the player's image.
	/// </summary>
	/// <value>The player image.</value>
	public SpriteRenderer PlayerImage = null;

	/// <summary>
	/// Gets the score being displayed by this row.
	/// </summary>
	public Score Score {
		// This is set only by DisplayScore; ClickRow reads it back to open the next screen.
		get;
		private set;
	}
	
	/// <summary>
	/// Display the specified score.
	/// </summary>
	/// <param name="score">A score to display.</param>
	public void DisplayScore (Score score) {
		Score = score;
		// Generic score display
		if (Name) {
			Name.Text = score.Name;
		}
		if (Value) {
			Value.Text = score.Value.ToString("N0");
		}

		// Player score display
		if (score is PlayerScore) {
			// The type-specific overloads run after the name and value, so they can add rank, logo
			// and image on top of them.
			DisplayScore((PlayerScore)score);
		}

		// Clan score display
		if (score is ClanScore) {
			DisplayScore((ClanScore)score);
		}
	}

	private void DisplayScore(PlayerScore score) {
		int rank;
		int rankChange;

		// See if we're displaying an overall score, or just a clan score
		if (TeamLogo) {
			var teamID = TeamFactory.ClanIDIdentifierToTelratraTeam(score.ClanID);
			// The logo is changed only when the index is in range; otherwise the prototype's
			// sprite stays.
			if (teamID >= 0 && teamID < Controller.TeamLogos.UILogos.Length) {
				TeamLogo.sprite = Controller.TeamLogos.UILogos[teamID];
			}
			rank = score.OverallRank;
			rankChange = score.OverallRankChange;
		} else {
			rank = score.ClanRank;
			rankChange = score.ClanRankChange;
		}

		// Show the rank
		if (Rank) {
			Rank.Text = rank.ToString("N0");
		}

		// Setup the rank change arrows and text
		if (RankChangeAmount && RankUpArrow && RankDownArrow) {
			// A negative change means the rank number went down, which is an improvement, so it
			// shows the up arrow.
			RankUpArrow.gameObject.SetActive(rankChange < 0);
			RankDownArrow.gameObject.SetActive(rankChange > 0);
			RankChangeAmount.gameObject.SetActive(rankChange != 0);
			if (rankChange != 0) {
				// Example: a change of -1500 is shown as 999.
				var changeAmount = Mathf.Clamp(Mathf.Abs(rankChange), 0, 999);
				RankChangeAmount.Text = changeAmount.ToString("N0");
			}
		}

		// Load the profile image
		if (PlayerImage) {
			if (score.PlayerID == score.Session.LocalPlayer.PlayerID) {
				// Local user's profile picture
				if (score.Session.LocalPlayer.DisplaySocialImage) {
					FacebookProfilePicture.GetPicture(delegate(Sprite sprite) {
						// The row may be destroyed before the picture arrives, so PlayerImage is
						// checked again inside the callback.
						if (sprite != null && PlayerImage) {
							PlayerImage.sprite = sprite;
						}
					});
				}
			} else {
				// Remote player's profile picture
				// Right now, Facebook is the only supported SNS
				if (score.MainSocialNetwork == SocialNetwork.Facebook && score.MainSocialNetwork.HasValue && !string.IsNullOrEmpty(score.GetSocialNetworkID(SocialNetwork.Facebook))) {
					// 108 is the required size named by the constant; 512 is passed through as
					// given.
					FacebookProfilePicture.FetchFacebookPicture(score.GetSocialNetworkID(SocialNetwork.Facebook), ProfilePictureRequiredSize, 512, delegate(Sprite sprite) {
						if (sprite != null && PlayerImage) {
							PlayerImage.sprite = sprite;
						}
					});
				}
			}
		}
	}

	private void DisplayScore(ClanScore score) {

		// See if we're displaying an overall score, or just a clan score
		if (TeamLogo) {
			var teamID = TeamFactory.ClanIDIdentifierToTelratraTeam(score.ClanID);
			if (teamID >= 0 && teamID < Controller.TeamLogos.UILogos.Length) {
				TeamLogo.sprite = Controller.TeamLogos.UILogos[teamID];
			} else {
				// Unlike player rows, the logo is cleared here, so a prototype sprite never shows
				// for an unknown clan.
				TeamLogo.sprite = null;
			}
		}

		// Show the rank
		if (Rank) {
			Rank.Text = score.Rank.ToString("N0");
		}
		
		// Handle the 0 score case
		if (Rank && score.Value == 0) {
			Rank.Text = "-";
		}

		// Setup the rank change arrows and text
		if (RankChangeAmount && RankUpArrow && RankDownArrow) {
			RankUpArrow.gameObject.SetActive(score.RankChange < 0);
			RankDownArrow.gameObject.SetActive(score.RankChange > 0);
			RankChangeAmount.gameObject.SetActive(score.RankChange != 0);
			if (score.RankChange != 0) {
				var changeAmount = Mathf.Clamp(Mathf.Abs(score.RankChange), 0, 999);
				RankChangeAmount.Text = changeAmount.ToString("N0");
			}
		}
	}
}
