/*
 * Shows both teams' per-period and total scores after a period, along with the streak multiplier,
 * team logos and the replay and play buttons. For the team that just played, or for both teams
 * when AnimateBothTeamsTotals is set, SetupDialog writes the pre-period values: 0 for the period
 * just finished and the previous cumulative score for the total. AddDialogAnimations then counts
 * these up to the new values. Both methods derive their period indices from GetPeriodsFinished, so
 * they must stay in step.
 */
using Rebar.Ui;
using UnityEngine;

public class PeriodOverScreen : GameSceneDialogScreen {

	protected const string BestSreakFormat = "BEST {0} SHOTS";
	protected const string MultiplierFormat = "x{0}";
	protected const string BestScoreFormat = "BEST {0}";

	public TextBox StreakShotsLabel;
	
	public SpriteRenderer PlayerTeamLogo;
	public SpriteRenderer OpposingTeamLogo;

	public TextBox ScoreLabelP1;
	public TextBox ScoreLabelP2;
	public TextBox ScoreLabelP3;
	public TextBox ScoreLabelTotal;

	public TextBox OpposingScoreP1;
	public TextBox OpposingScoreP2;
	public TextBox OpposingScoreP3;
	public TextBox OpposingScoreTotal;

	public GameObject ReplayButton;
	public GameObject MiddlePlayButton;
	public GameObject RightSidePlayButton;

	/// <summary>
	/// If true, we animate the scores for both teams. Otherwise, we only animate the score for the player whose turn just ended.
	/// </summary>
	public bool AnimateBothTeamsTotals;

	public override string DialogID {
		get {
			return "PeriodOverScreen";
		}
	}

	/// <summary>
	/// With AnimateBothTeamsTotals both teams use the larger finished count; playerIndex ^ 1 maps 0
	/// to 1 and 1 to 0, so players are indexed 0 and 1.
	/// </summary>
	private int GetPeriodsFinished(Game game, int playerIndex) {
		int finished = game.GetPeriodsFinished(playerIndex);

		if (AnimateBothTeamsTotals) {
			int otherPlayer = game.GetPeriodsFinished(playerIndex ^ 1);
			return Mathf.Max(finished, otherPlayer);
		} else {
			return finished;
		}
	}
	
	protected override void SetupDialog() {
		base.SetupDialog();

		TargetSmashGame game = (TargetSmashGame) Controller.Game;

		if (StreakShotsLabel) {
			// At game over there is no next turn: the streak is that of the player who shot last.
			StreakShotsLabel.Text = string.Format(MultiplierFormat, game.GetCurrentStreakMultiplier(game.GameOver ? game.ActivePlayerIndex : game.NextPlayer));
		}

		// Decided per team: the away row counts up only when it just played, unless both teams
		// animate.
		bool animateNow = AnimateBothTeamsTotals || game.AwayPlayerIndex == game.ActivePlayerIndex;
		SetScoreForPeriod(game, OpposingScoreP1, game.AwayPlayerIndex, 0, false, game.GetScore);
		SetScoreForPeriod(game, OpposingScoreP2, game.AwayPlayerIndex, 1, false,  game.GetScore);
		SetScoreForPeriod(game, OpposingScoreP3, game.AwayPlayerIndex, 2, false,  game.GetScore);
		// With 2 periods finished the animating total gets index 1 and shows the cumulative score
		// through period 0; the non-animating total gets index 2 and shows the cumulative score
		// through period 1.
		SetScoreForPeriod(game, OpposingScoreTotal, game.AwayPlayerIndex, GetPeriodsFinished(game, game.AwayPlayerIndex) - (animateNow ? 1 : 0), true,  game.GetScore);

		animateNow = AnimateBothTeamsTotals || game.HomePlayerIndex == game.ActivePlayerIndex;
		SetScoreForPeriod(game, ScoreLabelP1, game.HomePlayerIndex, 0, false,  game.GetScore);
		SetScoreForPeriod(game, ScoreLabelP2, game.HomePlayerIndex, 1, false,  game.GetScore);
		SetScoreForPeriod(game, ScoreLabelP3, game.HomePlayerIndex, 2, false,  game.GetScore);
		SetScoreForPeriod(game, ScoreLabelTotal, game.HomePlayerIndex, GetPeriodsFinished(game, game.HomePlayerIndex) - (animateNow ? 1 : 0), true,  game.GetScore);

		PlayerTeamLogo.sprite = Controller.GetTeamLogo(game.HomePlayerIndex);
		OpposingTeamLogo.sprite = Controller.GetTeamLogo(game.AwayPlayerIndex);


		DetermineButtonsToHide();
	}
	
	protected override void AddDialogAnimations() {
		base.AddDialogAnimations();

		TargetSmashGame game = (TargetSmashGame) Controller.Game;

		bool animateNow = AnimateBothTeamsTotals || game.AwayPlayerIndex == game.ActivePlayerIndex;

		if (animateNow) {
			AnimateScoreForPeriod(game, OpposingScoreP1, game.AwayPlayerIndex, 0, false,  game.GetScore);
			AnimateScoreForPeriod(game, OpposingScoreP2, game.AwayPlayerIndex, 1, false,  game.GetScore);
			AnimateScoreForPeriod(game, OpposingScoreP3, game.AwayPlayerIndex, 2, false,  game.GetScore);
			AnimateScoreForPeriod(game, OpposingScoreTotal, game.AwayPlayerIndex, GetPeriodsFinished(game, game.AwayPlayerIndex) - 1, true,  game.GetScore);
		}

		animateNow = AnimateBothTeamsTotals || game.HomePlayerIndex == game.ActivePlayerIndex;

		if (animateNow) {
			AnimateScoreForPeriod(game, ScoreLabelP1, game.HomePlayerIndex, 0, false,  game.GetScore);
			AnimateScoreForPeriod(game, ScoreLabelP2, game.HomePlayerIndex, 1, false,  game.GetScore);
			AnimateScoreForPeriod(game, ScoreLabelP3, game.HomePlayerIndex, 2, false,  game.GetScore);
			AnimateScoreForPeriod(game, ScoreLabelTotal, game.HomePlayerIndex, GetPeriodsFinished(game, game.HomePlayerIndex) - 1, true,  game.GetScore);
		}
	}

	private delegate int GetScore(int player, int period, bool cumulative);

	private void SetScoreForPeriod(TargetSmashGame game, TextBox textBox, int player, int period, bool cumulative, GetScore getScoreMethod) {
		bool animateNow = AnimateBothTeamsTotals || player == game.ActivePlayerIndex;

		// A negative index or a total at index 0 shows "0", since nothing comes before the first
		// period; the animating team's just-finished period also starts at "0" to count up from.
		if (period < 0 || (cumulative && period == 0) || ((animateNow && !cumulative) && GetPeriodsFinished(game, player) - 1 == period)) {
			textBox.Text = "0";
		} else	if (cumulative && GetPeriodsFinished(game, player) - (animateNow? 1: 0) == period) {
			// The total before the animating team's new period, or the other team's total after its
			// last finished period.
			int newPeriod = period - 1;
			// Keeps the score lookup within the game's last period.
			if (newPeriod >= game.PeriodsPerGame) {
				newPeriod = game.PeriodsPerGame - 1;
			}

			textBox.Text = string.Format(CommaFormattedNumber, getScoreMethod(player, newPeriod, cumulative));
		} else if (GetPeriodsFinished(game, player) > period) {
			textBox.Text = string.Format(CommaFormattedNumber, getScoreMethod(player, period, cumulative));
		} else {
			textBox.Text = "-";
		}
	}

	private void AnimateScoreForPeriod(TargetSmashGame game, TextBox textBox, int player, int period, bool cumulative, GetScore GetScoreMethod) {
		// Only the just-finished period and a non-negative total animate; e.g. with 2 finished,
		// the period-1 label counts from 0 to that period's score and the total counts from the
		// cumulative score through period 0 to that through period 1.
		if ((cumulative && period >= 0) || (!cumulative && GetPeriodsFinished(game, player) - 1 == period)) {
			TextNumberAction textAction = new TextNumberAction(textBox, 1.0f, cumulative && period > 0? GetScoreMethod(player, period - 1, cumulative): 0, GetScoreMethod(player, period, cumulative));
			textAction.StringFormat = "N0";
			ActionRunner.AddAction(textAction, cumulative);
		}
	}

	public void ShowReplay() {
	}

	private void DetermineButtonsToHide() {
		// Replay is offered only after a period has finished and recording is supported; when both
		// play buttons exist, the right-side one replaces the middle one whenever the replay
		// button shows.
		bool showReplayButtons = Controller.Game.PeriodsFinished > 0 && RecordingController.EveryplaySupported;
		ReplayButton.SetActive(showReplayButtons);
		
		if (MiddlePlayButton != null && RightSidePlayButton != null) {
			MiddlePlayButton.SetActive(!showReplayButtons);
			RightSidePlayButton.SetActive(showReplayButtons);
		}
	}
}
