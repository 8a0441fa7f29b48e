/*
 * Fills one side of the save-conflict screen with a summary of a single save: device, date, teams,
 * season progress, play time and currency balances. Display reads MainData for metadata and season
 * state and the SaveGame for the timer and balances, and remembers the two teams it found.
 * TeamsLoaded later uses those teams to set the logos that Display clears, so Display must run
 * first.
 */
using UnityEngine;
using Rebar.Ui;

public class ConflictGameDisplayer : MonoBehaviour
{
    public TextBox SavingDeviceName;
    public TextBox SaveDate;

    public TextBox TeamName;
    public SpriteRenderer TeamLogo;

    public TextBox OpponentTeamName;
    public SpriteRenderer OpponentTeamLogo;

    public TextBox SeriesInfo;
    
    public TextBox TimePlayed;

    public TextBox Pucks;
    public TextBox Shields;

    private Team myTeam;
    private Team opponentTeam;

    public void Display(MainData data, SaveGame saveGame)
    {
        SavingDeviceName.Text = data.Metadata.SavingDeviceName ?? "Unknown device";
        SaveDate.Text = data.Metadata.SaveDate.ToString("g");

        myTeam = Team.GetTeam(data.GameData.PlayerTeamIdentifier);
        TeamName.Text = (myTeam == null) ? "Undecided" : myTeam.TeamName;

        opponentTeam = GetOpponent(data.GameData);
        OpponentTeamName.Text = opponentTeam == null ? "--" : opponentTeam.TeamName;

        // SeriesNumber is zero-based in the regular season, so 0 shows as game 1; a playoff
        // SeriesNumber is shown as its value minus 4, so 6 reads "Playoff round 2".
        if (Season.IsRegularSeason(data.GameData.Season.SeriesNumber))
        {
            SeriesInfo.Text = "Regular season game " + (data.GameData.Season.SeriesNumber + 1);
        }
        else if (Season.IsPlayoffSeries(data.GameData.Season.SeriesNumber))
        {
            SeriesInfo.Text = "Playoff round " + (data.GameData.Season.SeriesNumber - 4)
                + "; " + data.GameData.Season.CurrentSeries.Wins + " W - " + data.GameData.Season.CurrentSeries.Losses + " L";
        }
        else
        {
            SeriesInfo.Text = "Stanley Cup; " + data.GameData.Season.CurrentSeries.Wins + " W - "
                + data.GameData.Season.CurrentSeries.Losses + " L";
        }

        TimePlayed.Text = StringFormatting.FormatTotalPlayTime((int)saveGame.GameTimer.Value);

        Pucks.Text = saveGame.Currency.Basic.Balance.ToString("n0");
        Shields.Text = saveGame.Currency.Premium.Balance.ToString("n0");

        TeamLogo.sprite = null;
        OpponentTeamLogo.sprite = null;
    }

    /// <summary>
    /// Looks up the opponent in the player's schedule by series number; a number past the end, such
    /// as 20 with 10 scheduled games, falls back to the last scheduled team. Returns null when
    /// there is no player team or the season number is negative.
    /// </summary>
    private Team GetOpponent(GameData data)
    {
        int seriesNumber = data.Season.SeriesNumber;
        Team myTeam = Team.GetTeam(data.PlayerTeamIdentifier);
        int seasonNumber = data.Season.SeasonNumber;

        if (myTeam != null && seasonNumber >= 0)
        {
            Season season = SeasonManager.GetSeason(myTeam, seasonNumber);
            Team[] schedule = season.AllGames;

            if (seriesNumber < schedule.Length)
            {
                return schedule[seriesNumber];
            }
            else
            {
                return schedule[schedule.Length - 1];
            }
        }
        
        return null;
    }

    public void TeamsLoaded(TeamLogos logos)
    {
        if (myTeam != null) {
            TeamLogo.sprite = logos.UILogos[myTeam.Identifier];
        }

        if (opponentTeam != null) {
            OpponentTeamLogo.sprite = logos.UILogos[opponentTeam.Identifier];
        }
    }
}
