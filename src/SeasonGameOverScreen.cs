using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

/// <summary>
/// End of a season game: both teams' final scores, the experience earned, and the team play banner
/// beside it. With the banner up, Next is handed to the banner, which closes both.
/// </summary>
public class SeasonGameOverScreen : GameSceneDialogScreen
{
	public SpriteRenderer HomeLogo;
	public SpriteRenderer AwayLogo;
	public TextBox HomeScore;
	public TextBox AwayScore;
	public TextBox ExperienceEarned;
	public GameObject WonBanner;
	public GameObject LostBanner;

	public override string DialogID { get { return "SeasonGameEndScreen"; } }

	protected override void SetupDialog()
	{
		base.SetupDialog();
		var game = (SeasonGame)Controller.Game;
		int home = game.HomePlayerIndex, away = game.AwayPlayerIndex;
		if (HomeLogo) HomeLogo.sprite = Controller.GetTeamLogo(home);
		if (AwayLogo) AwayLogo.sprite = Controller.GetTeamLogo(away);
		if (HomeScore) HomeScore.Text = string.Format(CommaFormattedNumber, game.GetScoreAfterAllBonuses(home));
		if (AwayScore) AwayScore.Text = string.Format(CommaFormattedNumber, game.GetScoreAfterAllBonuses(away));
		if (ExperienceEarned && UserInfo != null && UserInfo.ContainsKey("ExperienceEarned"))
		{
			ExperienceEarned.Text = string.Format(CommaFormattedNumber, UserInfo["ExperienceEarned"]);
		}
		bool won = game.PlayerWon();
		if (WonBanner) WonBanner.SetActive(won);
		if (LostBanner) LostBanner.SetActive(!won);

		TeamPlayPostGameBanner.Show(Controller.SaveGame, this);
	}

	/// <summary>The Next button.</summary>
	public void Next()
	{
		if (FindObjectOfType<TeamPlayPostGameBanner>() != null)
		{
			NotificationCenter.DefaultCenter.PostNotification(GameEvents.PlayerHitNextInSeasonGameDialog, this);
		}
		else
		{
			Continue();
		}
	}
}
