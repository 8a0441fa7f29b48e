/*
 * Fills the pause dialog with both teams' logos, per-period and total scores, the current period
 * sprite and a background picked by whose turn it is. It also handles the dialog's buttons:
 * resuming goes through PauseController, forfeiting asks a Yes/No alert before posting a forfeit
 * event, and the achievements, quests and leaderboards buttons ask for a game services login
 * first. SetDialogValues must supply the controller before setup, because Game casts
 * Controller.Game.
 */
using Rebar.Ui;
using UnityEngine;

public class PauseScreen : GameSceneDialogScreen {
	
	public SpriteRenderer[] Logos;
	public TextBox[] AwayPlayerScores;
	public TextBox[] HomePlayerScores;

	public Sprite[] Backgrounds;
	public SpriteRenderer DialogBackground;

	public Sprite[] PeriodSprites;
	public SpriteRenderer PeriodRenderer;
	

	protected TargetSmashGame Game {
		get {
			return (TargetSmashGame) Controller.Game;
		}
	}
	
	public override string DialogID {
		get {
			return "PauseScreen";
		}
	}

	public PauseScreenController PauseController { get; set; }

	public void SetDialogValues(GameSceneController controller) {
		SetController(controller);
		SetupDialog();
	}

	protected override void SetupDialog() {
		base.SetupDialog();
		
		// PeriodsFinished indexes PeriodSprites directly; when no sprite exists for that count the
		// renderer keeps whatever sprite it already had.
		if (PeriodRenderer && Game.PeriodsFinished < PeriodSprites.Length) {
			PeriodRenderer.sprite = PeriodSprites[Game.PeriodsFinished];
		}

		// Row 0 is the away team and row 1 the home team; each row needs four text boxes, three
		// periods then the total at index 3.
		TextBox[][] scores = {AwayPlayerScores, HomePlayerScores};

		for (int i = 0; i < 2; i++) {
			int player = i == 0 ? Game.AwayPlayerIndex : Game.HomePlayerIndex;
			Logos[i].sprite = Controller.GetTeamLogo(player);

			for (int j = 0; j < 3; j++) {
				// A period shows a number once it is finished, or while the active player is
				// playing it; e.g. one period finished and this player active gives numbers for
				// periods 0 and 1 and "-" for period 2.
				if (Game.GetPeriodsFinished(player) > j || Game.GetPeriodsFinished(player) == j && Game.ActivePlayerIndex == player) {
					scores[i][j].Text = string.Format(CommaFormattedNumber, Game.GetScore(player, j, false));
				} else {
					scores[i][j].Text = "-";
				}
			}

			if (Game.GetPeriodsFinished(player) > 0 || Game.ActivePlayerIndex == player) {
				// The total is the cumulative score through the player's current period; a player
				// who has neither finished a period nor is active shows "0".
				scores[i][3].Text = string.Format(CommaFormattedNumber, Game.GetScore(player, Game.GetCurrentPeriod(player), true));
			} else {
				scores[i][3].Text = "0";
			}
		}

		if (DialogBackground) {
			// Background 0 when the away player is active, otherwise background 1.
			int index = Game.ActivePlayerIndex == Game.AwayPlayerIndex ? 0 : 1;
			
			if (index < Backgrounds.Length) {
				DialogBackground.sprite = Backgrounds[index];
			}
		}
	}

	public void HidePauseScreen() {
		PauseController.HidePauseScreen();
	}

	public void GotoMainMenu() {
		string title;
		string message;
		// Subclasses may override GetForfeitWarningMessage to change the alert text.
		GetForfeitWarningMessage(out title, out message);
		Dialog.ShowAlert(Controller.UiRoot.gameObject, message, title, "Yes", "No", MainMenuDialogCallback);
	}

	protected virtual void GetForfeitWarningMessage(out string title, out string message) {
		title = "Forfeit Game";
		message = "Are you sure?";
	}

	private void MainMenuDialogCallback(Dialog dialog, Dialog.Result result) {
		// Only Yes posts the forfeit event; No leaves the game paused.
		if (result == Dialog.Result.Yes) {
			Controller.Events.PostNotification("GameEventGameForfeit", null);
		}
	}

	/// <summary>
	/// Achievements, Quests and Leaderboards share one pattern: show the service view when logged
	/// in, otherwise prompt for login with a reason string.
	/// </summary>
	public void Achievements() {
		if (GameServices.IsLoggedIn()) {
			AchievementsManager.ShowAchievements();
		} else {
			GameServices.PromptLogin("view achievements");
		}
	}

	public void Quests() {
		if (GameServices.IsLoggedIn()) {
			QuestsManager.ShowQuests();
		} else {
			GameServices.PromptLogin("view quests");
		}
	}

	public void Leaderboards() {
		if (GameServices.IsLoggedIn()) {
			LeaderboardsManager.ShowLeaderboards();
		} else {
			GameServices.PromptLogin("view leaderboards");
		}
	}
}
