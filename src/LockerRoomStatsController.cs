/*
 * Fills the locker room stats panel once, in Start, from the save game's stats and season data.
 */
using Rebar.Ui;
using UnityEngine;

public class LockerRoomStatsController : MonoBehaviour
{
    public LockerRoomController Controller;
    public TextBox GamesPlayed;
    public TextBox WinLossPercent;
    public TextBox SeasonsCompleted;
    public TextBox HighestStreak;
    public TextBox HighestShotTotal;
    public TextBox BestPeriodScore;
    public TextBox HighestGameScore;
    public TextBox TotalTargetsHit;
    public TextBox TotalWaterBottlesHit;

    private void Start()
    {
        var saveGame = Controller.SaveGame;

        var totalGamesPlayed = saveGame.Stats.Data.GamesPlayed;
        GamesPlayed.Text = totalGamesPlayed.ToString();
        // Win rate as a percentage with two decimals; for example, 7 wins out of 20 games gives
        // 35.00. With no games a placeholder is shown, which avoids dividing by zero.
        WinLossPercent.Text = totalGamesPlayed > 0 ? (saveGame.Stats.Data.GameWins / (float)totalGamesPlayed * 100f).ToString("F2") : "--.--%";
        BestPeriodScore.Text = saveGame.Stats.Data.BestPeriodScore.ToString();

        var seasonsCompleted = 0;
        // Adds up SeasonNumber over every entry in the Seasons dictionary.
        foreach (var item in saveGame.GameData.Seasons.Values)
        {
            seasonsCompleted += item.SeasonNumber;
        }
        SeasonsCompleted.Text = seasonsCompleted.ToString();

        HighestStreak.Text = saveGame.Stats.Data.LongestStreak.ToString();
        HighestShotTotal.Text = saveGame.Stats.Data.BestSingleShot.ToString();
        HighestGameScore.Text = saveGame.Stats.Data.BestGameScore.ToString();
        TotalTargetsHit.Text = saveGame.Stats.Data.TargetsBroken.ToString();
        TotalWaterBottlesHit.Text = saveGame.Stats.Data.WaterBottlesBroken.ToString();
    }
}
