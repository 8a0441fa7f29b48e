/*
 * Shows the opponent's (player 1) score for the current period of a SeasonGame, as its
 * PlausibleComputerScorePeriodInfo reports it at the elapsed time.
 */
using Rebar.Util;

/// <summary>
/// Updates the opponent score text during versus games.
/// </summary>
public class UpdateOpponentScoreText : UpdateScoreText {
	#region implemented abstract members of UpdateScoreText

	protected override int CurrentValue {
		get {
			SeasonGame game = Controller.Controller.Game as SeasonGame;
			// Shows zero when the game isn't a SeasonGame or no period is running.
			if (game == null || game.PeriodOver || !game.PeriodStarted) {
				return 0;
			}else{
				PlausibleComputerScorePeriodInfo info = game.GetPlayerInfo(1, game.CurrentPeriod) as PlausibleComputerScorePeriodInfo;
				if (info == null) {
					return 0;
				}
				return info.GetScoreAtTime(game.TimeElapsed);
			}
		}
	}
	#endregion
}
