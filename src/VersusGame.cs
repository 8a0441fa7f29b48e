/*
 * A local head-to-head match of three periods, with a separate LocalPlayerPeriodInfo for each
 * player and period. Both constructors set Players and then call FinishInit, which makes player 1
 * home, builds the period info and picks a game time that OverrideBelvarenTime reports instead of
 * the current season, series and game. Wins are counted in a static record shared by all instances
 * until ResetWinRecord; a game with no winner records nothing, and PlayerWon always reports true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class VersusGame : TargetSmashGame
{
    public VersusGame(SaveGame saveGame)
        : base(saveGame)
    {
        Player[] players = new Player[2];
        int playerTeamIndex = saveGame.GameData.PlayerTeamIdentifier;
        // A negative team identifier gives teams 14 and 13; otherwise both players use the
        // player's own team. Both take the same name, number and skin color from preferences.
        players[0] = new Player(Team.GetTeam(playerTeamIndex < 0 ? 14 : playerTeamIndex),
                                saveGame.PreferencesData.PlayerName,
                                saveGame.PreferencesData.PlayerNumber,
                                saveGame.PreferencesData.SkinColor);
        players[1] = new Player(Team.GetTeam(playerTeamIndex < 0 ? 13 : playerTeamIndex),
                                saveGame.PreferencesData.PlayerName,
                                saveGame.PreferencesData.PlayerNumber,
                                saveGame.PreferencesData.SkinColor);
        Players = players;

        FinishInit();
    }

    /// <summary>
    /// periodInfo is sized for two players, so the given array is expected to hold two.
    /// </summary>
    public VersusGame(SaveGame saveGame, Player[] players)
        : base(saveGame)
    {
        Players = players;

        FinishInit();
    }

    /// <summary>
    /// Indexed as [player, period], matching two players and PeriodsPerGame of 3.
    /// </summary>
    private LocalPlayerPeriodInfo[,] periodInfo = new LocalPlayerPeriodInfo[2, 3];
    /// <summary>
    /// Static, so totals carry over from one VersusGame to the next until ResetWinRecord.
    /// </summary>
    private static int[] WinRecord = new int[2];
    private BelvarenTime overrideTime;

    public override int PeriodsPerGame
    {
        get { return 3; }
    }

    public override PlayerPeriodInfo GetPlayerInfo(int playerIndex, int period) {
        return periodInfo[playerIndex, period];
    }

    /// <summary>
    /// playerIndex must be 0 or 1.
    /// </summary>
    public static int GetWins(int playerIndex)
    {
        return WinRecord[playerIndex];
    }

    public static void ResetWinRecord()
    {
        WinRecord[0] = WinRecord[1] = 0;
    }

    private void FinishInit()
    {
        // The second player is the home player.
        HomePlayerIndex = 1;

        for (int playerIndex = 0; playerIndex < 2; playerIndex++) {
            for (int period = 0; period < 3; period++) {
                periodInfo[playerIndex, period] = new LocalPlayerPeriodInfo(SaveGame);
            }
        }

        // The default is the player's current season, series and game (period and shot 0), and it
        // also serves as the upper bound: only entries strictly earlier in season, then series, then
        // game order are kept.
        overrideTime = new BelvarenTime(SaveGame, 0, 0);
        Dictionary<string, object> versus = Belvaren.Instance.Versus;
        if (versus != null) {
            List<object> times = versus.GetList<string>("gameTimes");
            List<BelvarenTime> candidateTimes = new List<BelvarenTime>();
            if (times != null) {
                foreach (object t in times) {
                    string str = t.ToString();
                    // Each entry is read as one-based "season-series-game"; extra parts are
                    // ignored and entries with fewer than three parts are skipped without a log.
                    string[] parts = str.Split(new char[] { '-' });
                    if (parts.Length >= 3) {
                        int season, series, game;
                        if (!int.TryParse(parts[0].Trim(), out season) ||
                            !int.TryParse(parts[1].Trim(), out series) ||
                            !int.TryParse(parts[2].Trim(), out game)) {
                            Debug.Log("Unable to parse " + str);
                        }
                        else {
                            // Converted to zero-based; e.g. "2-5-1" becomes season 1, series 4,
                            // game 0, and it is kept only if it comes before the current time,
                            // such as season 1, series 4, game 2.
                            BelvarenTime candidateTime = new BelvarenTime(
                                season - 1, series - 1, game - 1, 0, 0, 0);
                            if ((candidateTime.Season < overrideTime.Season) ||
                                (candidateTime.Season == overrideTime.Season &&
                                    (candidateTime.Series < overrideTime.Series ||
                                     (candidateTime.Series == overrideTime.Series &&
                                      candidateTime.Game < overrideTime.Game)))) {
                                candidateTimes.Add(candidateTime);
                            }
                        }
                    }
                }
            }
            // If nothing qualifies, the player's current season, series and game are kept.
            if (candidateTimes.Count > 0) {
                // Each earlier time has an equal chance, since the maximum is excluded.
                overrideTime = candidateTimes[UnityEngine.Random.Range(0, candidateTimes.Count)];
            }
        }
    }

    public override bool PlayerWon()
    {
        return true;
    }

    public override void OverrideBelvarenTime(ref int season, ref int series,
                                              ref int game, ref int period,
                                              ref int shot, ref int level)
    {
        // Only season, series and game are replaced; period, shot and level keep the caller's
        // values.
        season = overrideTime.Season;
        series = overrideTime.Series;
        game = overrideTime.Game;
    }
    
    protected override bool SkipPeriod(int playerIndex, int period)
    {
        // no skipping in versus mode
        return false;
    }

    public override void SaveDataAfterFinishingGame()
    {
        int winner = GetWinner();
        // A negative winner index records nothing.
        if (winner >= 0) {
            WinRecord[winner]++;
        }
    }
}
