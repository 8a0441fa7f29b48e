/*
 * Shows the results of a finished team tournament. It displays the team and player names, the team
 * logos and profile picture, three ranks, the prize group won in each of three standings, and
 * matching trophy icons. ConfigureDialog fills all of this and picks each prize group by
 * evaluating conditions against the ranks. The chosen groups are kept in fields so that closing
 * the dialog can award them and mark the tournament finished in the save data. ViewSeason then
 * either loads the TeamPlay scene with the tournament as a parameter or, when that scene's
 * controller already exists, shows the tournament there directly.
 */
using Rebar.Ui;
using System.Collections.Generic;
using UnityEngine;

public class TeamPlaySeasonSummaryDialog : DialogOld
{
    public TextBox TeamName;
    public TextBox PlayerName;
    public SpriteRenderer[] TeamLogos;
    public SpriteRenderer PlayerProfileImage;
    public TextBox TeamRank;
    public TextBox TeamMVPRank;
    public TextBox LeagueMVPRank;
    public TeamPlayPrizeDisplayer TeamPrize;
    public TeamPlayPrizeDisplayer TeamMVPPrize;
    public TeamPlayPrizeDisplayer LeaguePrize;
    public SpriteRenderer TeamTrophy;
    public SpriteRenderer TeamMVPTrophy;
    public SpriteRenderer LeagueMVPTrophy;

    private SceneController Controller;
    private TelratraTournament Tournament;
    private SaveGame SaveGame;

    /// <summary>
    /// Instance of the CommonTeamResources prefab, kept so OnDestroy can destroy it together with
    /// the dialog; it stays null when the load fails or the prefab lacks TeamLogos.
    /// </summary>
    private TeamLogos loadedLogos;
    /// <summary>
    /// Each prize group is null when no condition matched; null means nothing is awarded and a
    /// zero-count trophy icon is shown.
    /// </summary>
    private TeamPlayPrizeGroup teamPrizeGroup;
    private TeamPlayPrizeGroup teamMVPPrizeGroup;
    private TeamPlayPrizeGroup leagueMVPPrizeGroup;

    public void ConfigureDialog(SceneController controller, TelratraTournament tournament)
    {
        Controller = controller;
        Tournament = tournament;
        SaveGame = Controller.SaveGame;

        // The team can be null. In that case the name shows a placeholder and the logo callback
        // returns before assigning sprites.
        var team = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(tournament.PlayerClanID));
        TeamName.Text = team == null ? "- NO TEAM -" : team.Name;
        PlayerName.Text = tournament.Session.LocalPlayer.Name;

        // The logo sprites are assigned inside the load callback, not by the time this call
        // returns.
        Rebar.Util.PrefabLoader.Load("CommonTeamResources", go =>
        {
            if (go == null) return;

            // The copy is destroyed again if it has no TeamLogos component, which leaves
            // loadedLogos null so OnDestroy skips it.
            go = Instantiate(go);
            loadedLogos = go.GetComponent<TeamLogos>();
            if (loadedLogos == null)
            {
                Destroy(go);
                return;
            }

            if (team == null) return;
            foreach (var logo in TeamLogos)
            {
                // Every renderer in TeamLogos gets the same sprite, indexed by the team's
                // Identifier.
                logo.sprite = loadedLogos.UILogos[team.Identifier];
            }
        }, false);

        if (tournament.Session.LocalPlayer.DisplaySocialImage)
            FacebookProfilePicture.GetPicture(sprite =>
            {
                // Tests PlayerProfileImage with Unity's object truth check, so a picture that
                // arrives after the dialog is destroyed is ignored.
                if (sprite != null && PlayerProfileImage)
                    PlayerProfileImage.sprite = sprite;
            });

        TeamRank.Text = tournament.ClanScore.Rank.ToString();
        TeamMVPRank.Text = tournament.PlayerScore.ClanRank.ToString();
        LeagueMVPRank.Text = tournament.PlayerScore.OverallRank.ToString();

        // The prize conditions are evaluated against these three variables: teamRank, teamMVPRank
        // and leagueMVPRank.
        var evaluator = new Rebar.Util.Evaluator();
        var variables = new Rebar.Util.EvaluatorVariables();
        evaluator.Context = variables;
        variables.SetVariable("teamRank", tournament.ClanScore.Rank);
        variables.SetVariable("teamMVPRank", tournament.PlayerScore.ClanRank);
        variables.SetVariable("leagueMVPRank", tournament.PlayerScore.OverallRank);

        // Each array is scanned in order and the first match wins. For example, at team rank 2,
        // with a first group requiring rank 1 and a second requiring top three, the second group
        // is chosen.
        teamPrizeGroup = SelectPrize(evaluator, tournament.TeamPrizes);
        teamMVPPrizeGroup = SelectPrize(evaluator, tournament.TeamMVPPrizes);
        leagueMVPPrizeGroup = SelectPrize(evaluator, tournament.LeagueMVPPrizes);

        TeamPrize.DisplayPrize(teamPrizeGroup);
        TeamMVPPrize.DisplayPrize(teamMVPPrizeGroup);
        LeaguePrize.DisplayPrize(leagueMVPPrizeGroup);

        // The win-trophy counter in the save goes up each time ConfigureDialog runs with rank 1.
        // The icon uses count 1 for rank 1 and 0 for any other rank.
        if (tournament.ClanScore.Rank == 1)
            Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementClanWinTrophies();
        TeamTrophy.sprite = TeamPlayTrophy.WinningTeamTrophy.GetIconForCount(tournament.ClanScore.Rank == 1 ? 1 : 0);
        // The two MVP trophies depend on whether a prize group matched, not on a rank value.
        if (teamMVPPrizeGroup != null)
            Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementClanMVPTrophies();
        TeamMVPTrophy.sprite = TeamPlayTrophy.TeamMVPTrophy.GetIconForCount(teamMVPPrizeGroup == null ? 0 : 1);
        if (leagueMVPPrizeGroup != null)
            Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementOverallMVPTrophies();
        LeagueMVPTrophy.sprite = TeamPlayTrophy.LeagueMVPTrophy.GetIconForCount(leagueMVPPrizeGroup == null ? 0 : 1);
    }

    private TeamPlayPrizeGroup SelectPrize(Rebar.Util.Evaluator evaluator,
        TeamPlayPrizeGroup[] prizes)
    {
        // An empty array yields null; the array itself must not be null.
        foreach (var prize in prizes)
        {
            // Any nonzero result counts as a met condition.
            if (evaluator.Evaluate(prize.Condition) != 0)
                return prize;
        }

        return null;
    }

    private void OnDestroy()
    {
        if (loadedLogos)
            Destroy(loadedLogos.gameObject);
    }

    public void ViewSeason()
    {
        Yes();

        var controller = FindObjectOfType<TeamPlaySceneController>();
        if (controller == null)
        {
            // With no prize group won, the scene loads at once. Otherwise touch input is disabled
            // and the load is deferred by 1.9 seconds.
            if (teamMVPPrizeGroup == null && teamPrizeGroup == null && leagueMVPPrizeGroup == null)
            {
                SceneLoadHelper.LoadWithBusyIndicator("TeamPlay", "TeamPlaySceneLoaded",
                    SaveGame, new Dictionary<string, object>
                              {
                                  {"EndedTournamentToDisplay", Tournament}
                              });
            }
            else
            {
                TouchDispatcher.SetEnabled(false);
                Rebar.Util.ThreadingUtil.Instance.RunLater(() =>
                {
                    SceneLoadHelper.LoadWithBusyIndicator("TeamPlay",
                        "TeamPlaySceneLoaded",
                        SaveGame, new Dictionary<string, object>
                                  {
                                      {"EndedTournamentToDisplay", Tournament}
                                  });
                }, 1.9f);
            }
        }
        else
        {
            // Inside an open TeamPlay scene, queued team-play dialogs are cleared and the
            // tournament is shown in place instead of reloading.
            controller.TeamPlayDialogs.TeamPlayDialogQueue.Clear();
            ViewSeason(controller);
        }
    }

    private void ViewSeason(TeamPlaySceneController controller)
    {
        // Sets the start-up field as well as displaying the tournament immediately, then switches
        // to the TeamRankings screen.
        controller.endedTournamentToDisplayOnStart = Tournament;
        controller.DisplayEndedTournament(Tournament);
        controller.DisplayedScreen = new TeamPlayContentScreen(TeamPlayContentScreen.Type.TeamRankings);
    }

    protected override void AnimateOutAndDestroy(Result result)
    {
        // Prizes are awarded before closing. If any award animation was started, the base close is
        // postponed by one second.
        var awarded = AwardPrizesAndMarkTournamentAsDisplayed();
        if (awarded)
        {
            Rebar.Util.ThreadingUtil.Instance.RunLater(() =>
            {
                base.AnimateOutAndDestroy(result);
            }, 1f);
        }
        else
        {
            base.AnimateOutAndDestroy(result);
        }
    }

    public bool AwardPrizesAndMarkTournamentAsDisplayed()
    {
        var awarded = Award(teamPrizeGroup, TeamPrize);
        // Award is called first and OR-ed afterwards, so all three groups are always awarded;
        // putting awarded first would short-circuit and skip later groups once one returned true.
        awarded = Award(teamMVPPrizeGroup, TeamMVPPrize) || awarded;
        awarded = Award(leagueMVPPrizeGroup, LeaguePrize) || awarded;

        // Runs even when nothing was awarded: it copies the session's notification key into the
        // save and finishes the tournament by its ID.
        SaveGame.GameData.TeamPlay.NotificationKey = SaveGame.TeamPlay.Session.TournamentNotificationKey;
        SaveGame.GameData.TeamPlay.FinishTournament(Tournament.TournamentID);

        return awarded;
    }

    private bool Award(TeamPlayPrizeGroup prizeGroup, TeamPlayPrizeDisplayer prizeDisplayer)
    {
        bool awarded = false;
        if (prizeGroup != null)
        {
            // Each prize is applied to the save before its animation starts. The result is true if
            // any animation reported true. Quantity is truncated to int for the animation.
            foreach (var prize in prizeGroup.Prizes)
            {
                prize.Award(SaveGame);
                awarded = AnimatedAward.AnimateAward(prize.PrizeType, Controller.Hud, prizeDisplayer.transform.position,
                    (int)prize.Quantity) || awarded;
            }
        }

        return awarded;
    }
}
