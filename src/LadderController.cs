/*
 * Drives the ladder scene. It lays out a bottom-to-top column of rungs and fills each one with the
 * player's team, the opponent or a placeholder, and the scores so far. It then marks each rung
 * beaten, current or unbeaten and scrolls the current rung into view. Awake reads the save, shifts
 * rungs to make room for the team-play rung, and loads a shared team prefab whose callback runs
 * LoadRungs. It also queues one-time tutorial dialogs keyed by Prefs flags. Starting a game runs
 * StartGame, then LoadAwayUniforms, then StartGameAfterAwayUniformsLoaded, which either opens a
 * bonus-game dialog or spends stamina and loads the game scene. StartingGame, once set, turns
 * input off and blocks repeat starts and team-play hints until a failure path clears it.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// The Controller for the Ladder Scene
/// </summary>
/// <remarks>
/// Loading:
///
///		RungsInOrderFromBottomToTop: The list of rungs - some of which may be hidden
///		Scroller: The scroll controller that controls the vertical scrolling of all the rungs on screen
///		ScrollerContent: The contents of the scroller. The scroller shows/hides and moves the scroller content based on the players progress
///		RungExpansionSprite: The sprite that allows the bottom rung to expand to either full or half height (We need to calculate the vertical offset required when expanding/contracting).
///		SeasonTitle: The text box that holds the current season number.
///		UiRoot: Our debug UI - we keep this around so that we can activate/deactvate it from the top-level
/// </remarks>
public class LadderController : SceneController {
    /// <summary>
    /// Filled with SeasonNumber + 1, so a stored season 0 shows as "SEASON 1".
    /// </summary>
    private const string SeasonFormat = "SEASON {0}";

    public const string LadderSceneLoadedNotification = "LadderSceneLoaded";

    /// <summary>
    /// TeamPlayFirstHint and TeamPlayUnlocked are series numbers. At series 6 the first coach hint
    /// is queued, and from series 8 on the final hint must be queued before a game can start.
    /// TeamPlayUnlockedLadderRungIndex is instead a slot in RungsInOrderFromBottomToTop: the rung
    /// that is shown or hidden for team play.
    /// </summary>
    public const int TeamPlayFirstHint = 6;
    public const int TeamPlayUnlocked = 8;
    public const int TeamPlayUnlockedLadderRungIndex = 9;

    /// <summary>
    /// Must be ordered bottom to top. LoadRungs and SetRungSelectedAtIndex skip title rungs when
    /// counting, but MoveAllRungsAfterIndex and the team-play rung lookup index this array
    /// directly, titles included.
    /// </summary>
    public LadderRung[] RungsInOrderFromBottomToTop;
    public ScrollController Scroller;
    public SizeBehavior ScrollerContent;

    public NinePoint RungExpansionSprite;
    public TextBox SeasonTitle;
    public GameObject UiRoot;

    private ActionRunner ActionRunner;

    /// <summary>
    /// The distance a rung moves when the rung below it expands, worked out in Awake as the
    /// expansion sprite's desired height times the part scaled away. For example, height 100 at
    /// scale 0.4 gives 60. SetRungSelectedAtIndex moves rungs by whole or half steps of this value.
    /// </summary>
    private float rowHeightDelta = 0.0f;

    public FacebookRequestHandler FacebookRequestHandler;

    private Team playerTeam;

    private TeamLogos logos;

    private bool startingGame = false;

    private bool ShowingTeamPlayUnlockedRung = false;

    /// <summary>
    /// Static, so it lasts across loads of this scene for the life of the process. Once any
    /// download prompt has been reached, later starts skip the prompt when the download is
    /// optional.
    /// </summary>
    private static bool PromptedOptionalDownload = false;

    /// <summary>
    /// The rung currently selected in this scene instance, counted over non-title rungs; -1 means
    /// nothing is selected yet.
    /// </summary>
    private int SelectedIndex = -1;

    /// <summary>
    /// Static, so it survives scene reloads. LoadRungs compares it with the new selection to decide
    /// whether to animate a single step up.
    /// </summary>
    private static int previousSelectedIndex = -1;

    protected override string NotificationName
    {
        get
        {
            return LadderController.LadderSceneLoadedNotification;
        }
    }

    /// <summary>
    /// Setting true turns MixedUIUtil input off; setting false leaves input as it is.
    /// </summary>
    private bool StartingGame
    {
        get
        {
            return startingGame;
        }
        set
        {
            startingGame = value;
            if (value)
            {
                MixedUIUtil.InputEnabled = false;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        RemoteResourceDownloader.Instance.CheckContent(SceneClassificationInfo.Classifications.AwayUniforms);

        MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Menu;

        // Must be on this same GameObject, because SetRungSelectedAtIndex queues every rung move
        // on it.
        this.ActionRunner = GetComponent<ActionRunner>();

        // Moving rungs needs to know the height of the rung expansion sprite
        this.rowHeightDelta = this.RungExpansionSprite.DesiredSize.y * (1f - this.RungExpansionSprite.transform.localScale.y);

        // Needs rowHeightDelta from the previous line. It runs before LoadRungs, so rung
        // positions, the scroller position and the page count already allow for the team-play rung
        // when a rung is selected and centred.
        AdjustRungPositionsForTeamPlay();

        // The season title and rung contents are filled only inside this callback, after the
        // shared prefab loads. An instance is made because its TeamLogos component supplies the
        // sprites that LoadRungs and the game-start paths index by team Identifier.
        PrefabLoader.Load("CommonTeamResources", (GameObject obj) =>
        {
            obj = GameObject.Instantiate(obj);

            // A pending mulligan on the current series is resolved by losing the season before the
            // season number is read for the title and rungs.
            if (SaveGame.GameData.Season.CurrentSeries.MulliganRequested)
            {
                SaveGame.GameData.Season.LoseSeason(SaveGame);
            }

            SeasonTitle.Text = string.Format(SeasonFormat, SaveGame.GameData.Season.SeasonNumber + 1);

            logos = obj.GetComponent<TeamLogos>();
            LoadRungs(logos.UILogos);
        }, false);

        // At most one of these three dialogs is set up per Awake, in this priority order: the shop
        // tutorial; then the Facebook sign-in prompt for a player with no identity ID once the
        // shop tutorial is seen; then the stamina tutorial when stamina is 2 or less.
        Prefs prefs = SaveGame.Prefs;
        if (!prefs.GetHasSeenTutorial("ShopTutorialDialog"))
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("ShopTutorialDialog"),
                delegate(MessageQueue.MessageResult result)
                {
                    // Opens the store on the first "bundle" item, whatever result closed the
                    // dialog.
                    Hud.ActiveHud.OpenStore(Belvaren.Instance.Store.GetItems("bundle")[0], "ShopTutorialDialog");
                });
        }
        else if (!prefs.GetHasSeenTutorial("FacebookSignInDialog") && prefs.GetHasSeenTutorial("ShopTutorialDialog") && SaveGame.Identity.ID == null)
        {
            // The flag is set before the prompt is shown, so this branch and the matching check in
            // MainContentHidden do not set it up again.
            prefs.SetHasSeenTutorial("FacebookSignInDialog", true);

            ThreadingUtil.Instance.RunLater(()=>
                FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, MessageQueue.GameMessages, FacebookSigninFlow.Style.Normal, null), 0f);
        }
        else if (SaveGame.GameData.Stamina.Stamina <= 2 && !prefs.GetHasSeenTutorial("MenuStaminaDialog"))
        {
            prefs.SetHasSeenTutorial("MenuStaminaDialog", true);
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("StaminaTutorialDialog"), delegate(MessageQueue.MessageResult result)
            {
                if (result.Result == Dialog.Result.Yes)
                {
                    Hud.ActiveHud.OpenStore(Belvaren.Instance.Store.Get(1), "StaminaTutorialDialog");
                }
            });
        }

        // Each check sets its own Prefs flag when it queues a dialog, so each tutorial appears at
        // most once while that flag stays set. Several can be queued in one visit, and they show
        // in queue order.
        CheckForFirstLadderView();
        CheckForFirstBonusGame();
        CheckForFirstMinibossGame();
        CheckForFirstLadderGame();
        CheckForFirstChampionshipGame();
        CheckForTeamChangeHint();

        FacebookRequestHandler.FetchAppRequests();
    }

    /// <summary>
    /// Each time main content is shown again, this repeats the sign-in prompt check from Awake, so
    /// the prompt can still appear if its conditions become true after Awake. The ladder intro
    /// check runs after the prompt because it waits on the sign-in flag.
    /// </summary>
    public override bool MainContentHidden
    {
        get
        {
            return base.MainContentHidden;
        }
        set
        {
            base.MainContentHidden = value;
            if (!value)
            {
                Prefs prefs = SaveGame.Prefs;
                if (!prefs.GetHasSeenTutorial("FacebookSignInDialog") && prefs.GetHasSeenTutorial("ShopTutorialDialog") && SaveGame.Identity.ID == null)
                {
                    prefs.SetHasSeenTutorial("FacebookSignInDialog", true);

                    ThreadingUtil.Instance.RunLater(()=>
                    {
                        FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, MessageQueue.GameMessages, FacebookSigninFlow.Style.Normal, null);
                        CheckForFirstLadderView();
                    }, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Waits on the sign-in flag, so the ladder intro is never queued before the sign-in prompt has
    /// been set up.
    /// </summary>
    void CheckForFirstLadderView()
    {
        if (!SaveGame.Prefs.GetHasSeenTutorial("LadderIntroDialog") && SaveGame.Prefs.GetHasSeenTutorial("FacebookSignInDialog"))
        {
            SaveGame.Prefs.SetHasSeenTutorial("LadderIntroDialog", true);

            ThreadingUtil.Instance.RunLater(()=>
                MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_ladderintro",
                                                                                    null,
                                                                                    false),
                                                       null), 0f);
        }
    }

    /// <summary>
    /// Shown when the current series has a bonus game that is not yet finished.
    /// </summary>
    void CheckForFirstBonusGame()
    {
        if (Season.HasBonusGame(SaveGame.GameData.Season.SeriesNumber)
            && !SaveGame.GameData.Season.FinishedBonusGame
            && !SaveGame.Prefs.GetHasSeenTutorial("BonusGameIntroDialog"))
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_bonusgames"), null);
            SaveGame.Prefs.SetHasSeenTutorial("BonusGameIntroDialog", true);
        }
    }

    /// <summary>
    /// Considered only when the current series has no pending bonus game. It therefore never queues
    /// in the same visit as the bonus-game intro, whose condition is the exact opposite.
    /// </summary>
    void CheckForFirstMinibossGame()
    {
        if (!Season.HasBonusGame(SaveGame.GameData.Season.SeriesNumber)
            || SaveGame.GameData.Season.FinishedBonusGame)
        {
            if (SeasonManager.GetSeason(SaveGame).IsRegularSeasonSeriesAgainstPlayoffTeam(SaveGame.GameData.Season.SeriesNumber)
                && !SaveGame.Prefs.GetHasSeenTutorial("ToughTeamsDialog"))
            {
                MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_toughteams"), null);
                SaveGame.Prefs.SetHasSeenTutorial("ToughTeamsDialog", true);
            }
        }
    }

    /// <summary>
    /// Fires at series number Season.SeasonLength, the first series that LoadRungs treats as a
    /// playoff (playoffIndex 0), and only once FinishedBonusGame is set.
    /// </summary>
    void CheckForFirstLadderGame()
    {
        if (SaveGame.GameData.Season.SeriesNumber == Season.SeasonLength
            && SaveGame.GameData.Season.FinishedBonusGame
            && !SaveGame.Prefs.GetHasSeenTutorial("PlayoffsRuleDialog"))
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_stanleycupplayoffs"), null);
            SaveGame.Prefs.SetHasSeenTutorial("PlayoffsRuleDialog", true);
        }
    }

    /// <summary>
    /// Same pattern for series 33, the series that LoadRungs labels "Final" while its opponent is
    /// hidden.
    /// </summary>
    void CheckForFirstChampionshipGame()
    {
        if (SaveGame.GameData.Season.SeriesNumber == 33
            && SaveGame.GameData.Season.FinishedBonusGame
            && !SaveGame.Prefs.GetHasSeenTutorial("ChampionshipRuleDialog"))
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_stanleycupfinal"), null);
            SaveGame.Prefs.SetHasSeenTutorial("ChampionshipRuleDialog", true);
        }
    }

    /// <summary>
    /// Runs only at stored season 1 (shown as "SEASON 2") with series number 0. A Yes answer loads
    /// the locker room scene.
    /// </summary>
    void CheckForTeamChangeHint()
    {
        if ( SaveGame.GameData.Season.SeasonNumber == 1 &&
             SaveGame.GameData.Season.SeriesNumber  == 0 &&
             !SaveGame.Prefs.GetHasSeenTutorial("ChangeTeamsHintDialog") )
        {
            SaveGame.Prefs.SetHasSeenTutorial("ChangeTeamsHintDialog", true);
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_changeteams"), delegate(MessageQueue.MessageResult result) {
                if (result.Result == Dialog.Result.Yes)
                {
                    SceneLoadHelper.LoadWithBusyIndicator("LockerRoomScene", "LockerRoomSceneLoaded", SaveGame);
                }
            });
        }
    }

    /// <summary>
    /// Reached through PresentToBeatenAnimationFinished when a rung's animation ends. It is skipped
    /// once a game start is under way so that no dialog is queued over the scene load.
    /// </summary>
    void CheckForTeamPlayPreviewHints()
    {
        if (StartingGame)
        {
            return;
        }

        // From series 8 on, the final coach hint is queued until ViewedTeamPlayHintThree is set.
        // Setting all three flags right away also makes PlayerNeedsToSeeFinalTeamPlayHint false,
        // which lets StartGame proceed.
        if (PlayerNeedsToSeeFinalTeamPlayHint)
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("teamplayForeshadow_coach_3"),
                delegate(MessageQueue.MessageResult result) {
                    AnalyticsEvents.UnlockedTeamPlay();
                    if (result.Result == Dialog.Result.Yes)
                    {
                        TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
                    }
                }
            );
            // For Backwards compat
            if (!SaveGame.GameData.TeamPlay.UnlockedTeamPlay)
            {
                // With both flags true, AdjustRungPositionsForTeamPlay shows the team-play rung on
                // later loads.
                SaveGame.GameData.TeamPlay.UnlockedTeamPlay = true;
                SaveGame.GameData.Season.UnlockedTeamPlay = true;
                NotificationCenter.DefaultCenter.PostNotification("TeamPlayUnlocked");
            }
            // Correct for the sneaky player who regularly loads this scene into memory and refreshes through the hint cycle (Oops)
            // Jokes aside, will need to wait to prevent them from accidentally skipping the forced learning process
            SaveGame.PreferencesData.ViewedTeamPlayHintOne = true;
            SaveGame.PreferencesData.ViewedTeamPlayHintTwo = true;
            SaveGame.PreferencesData.ViewedTeamPlayHintThree = true;
        }
        else if (SaveGame.GameData.Season.SeriesNumber == TeamPlayFirstHint && !SaveGame.PreferencesData.ViewedTeamPlayHintOne)
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("teamplayForeshadow_coach_2"), null);
            SaveGame.PreferencesData.ViewedTeamPlayHintOne = true;
        }
    }

    /// <summary>
    /// Also gates StartGame, so from series 8 no game starts until this hint has been queued.
    /// </summary>
    bool PlayerNeedsToSeeFinalTeamPlayHint
    {
        get
        {
            return SaveGame.GameData.Season.SeriesNumber >= (TeamPlayUnlocked) && !SaveGame.PreferencesData.ViewedTeamPlayHintThree;
        }
    }

    /// <summary>
    /// Hides the team-play rung only when TeamPlay data says unlocked but the season flag does not;
    /// for example, both false or both true shows it. When shown, rungs above slot 9 rise by
    /// rowHeightDelta, and the scroller drops by the same amount and gains a page so the extra rung
    /// fits the scroll range.
    /// </summary>
    void AdjustRungPositionsForTeamPlay()
    {
        if (!SaveGame.GameData.TeamPlay.UnlockedTeamPlay || SaveGame.GameData.Season.UnlockedTeamPlay)
        {
            MoveAllRungsAfterIndex(rowHeightDelta, TeamPlayUnlockedLadderRungIndex);

            Vector3 scrollerPosition = Scroller.transform.position;
            scrollerPosition.y -= rowHeightDelta;
            Scroller.transform.position = scrollerPosition;

            Scroller.PageCountY++; // Might be a bit hacky, but it works...

            ShowingTeamPlayUnlockedRung = true;
        }
        else
        {
            RungsInOrderFromBottomToTop[TeamPlayUnlockedLadderRungIndex].gameObject.SetActive(false);
        }
    }

    public void PresentToBeatenAnimationFinished()
    {
        CheckForTeamPlayPreviewHints();
    }

    /// <summary>
    /// Walks the rungs bottom to top. seriesIndex advances only on series rungs, skipping title,
    /// bonus and team-play rungs, so it stays aligned with season.AllGames and the per-series score
    /// arrays. Afterwards it picks the rung to select and decides whether to animate onto it.
    /// </summary>
    void LoadRungs(Sprite[] logos)
    {
        SeasonData seasonData = SaveGame.GameData.Season;

        // A negative identifier is clamped to 0 so Team.Teams is never indexed below zero.
        int playerTeamId = Mathf.Max(0, SaveGame.GameData.PlayerTeamIdentifier);
        playerTeam = Team.Teams[playerTeamId];

        Season season = SeasonManager.GetSeason(playerTeam, seasonData.SeasonNumber);
        Team[] opposingTeams = season.AllGames;

        int seriesIndex = 0;
        foreach (LadderRung rung in RungsInOrderFromBottomToTop)
        {

            // Every rung, titles included, gets the controller so that its animation callback can
            // reach PresentToBeatenAnimationFinished.
            rung.Controller = this;

            if (rung.IsTitle)
            {
                continue;
            }

            if (!rung.IsBonus && !rung.IsTeamPlay)
            {
                rung.SetPlayerTeam(playerTeam, logos);
                // Zero at the first playoff series and negative for every regular-season series.
                int playoffIndex = seriesIndex - Season.SeasonLength;
                // Regular-season rungs always reveal their opponent. A playoff rung reveals it
                // when the player is past it, or is on it with no pending bonus game. For example,
                // with the current series at SeasonLength + 1, the rung above (playoffIndex 2)
                // shows "Round 3".
                if (playoffIndex < 0 ||
                    seasonData.SeriesNumber > seriesIndex ||
                    (seasonData.SeriesNumber >= seriesIndex &&
                        (!Season.HasBonusGame(seriesIndex) || seasonData.FinishedBonusGame)))
                {
                    if (playoffIndex >= 0)
                    {
                        // The current playoff series shows live wins and losses. A finished one
                        // always shows 3 player wins against that round's stored PlayoffLosses.
                        if (seriesIndex == seasonData.SeriesNumber)
                        {
                            rung.SetWinsLosses(seasonData.CurrentSeries.Wins, seasonData.CurrentSeries.Losses);
                        }
                        else
                        {
                            int playerWins = 3;
                            int opponentWins = seasonData.PlayoffLosses[playoffIndex];
                            rung.SetWinsLosses(playerWins, opponentWins);
                        }
                    }
                    else if (seriesIndex < seasonData.SeriesNumber)
                    {
                        rung.SetScore(seasonData.RegularSeasonPlayerScores[seriesIndex], seasonData.RegularSeasonOpponentScores[seriesIndex]);
                    }

                    Team opponent = opposingTeams[seriesIndex];
                    rung.SetOpposingTeam(opponent, logos[opponent.Identifier]);
                }
                else
                {
                    if (seriesIndex == 33)
                    {
                        rung.SetHiddenTeamPlaceholderText("Final");
                    }
                    else
                    {
                        rung.SetHiddenTeamPlaceholderText("Round " + (playoffIndex + 1));
                    }
                }
                seriesIndex++;
            }
        }

        // Slots at or past 9 move up by one unless the team-play rung is shown and
        // previousSelectedIndex equals TeamPlayUnlocked. With the rung hidden and the result
        // exactly 9, previousSelectedIndex becomes 9 and the selection becomes 10. The check below
        // then places rung 9 at once and animates onto rung 10 half a second later.
        int selectRungIndex = Season.SeriesNumberToLadderRung(seasonData.SeriesNumber, seasonData.FinishedBonusGame);
        if (selectRungIndex >= TeamPlayUnlockedLadderRungIndex)
        {
            if (!ShowingTeamPlayUnlockedRung)
            {
                if (selectRungIndex == TeamPlayUnlockedLadderRungIndex)
                {
                    previousSelectedIndex = TeamPlayUnlockedLadderRungIndex;
                }
                selectRungIndex++;
            }
            else if (previousSelectedIndex != TeamPlayUnlocked)
            {
                selectRungIndex++;
            }
        }

        // On the first visit in this process, previousSelectedIndex is -1 and the rung is selected
        // with animation. If the player is exactly one rung past the last selection, the old rung
        // is placed at once and the step up is animated after 0.5 s. Any other change is placed
        // without animation.
        if (previousSelectedIndex < 0)
        {
            SetRungSelectedAtIndex(selectRungIndex, true);
        }
        else if (selectRungIndex == previousSelectedIndex + 1)
        {
            SetRungSelectedAtIndex(previousSelectedIndex, false);
            ThreadingUtil.Instance.RunLater(SelectNextRung, .5f);
        }
        else
        {
            SetRungSelectedAtIndex(selectRungIndex, false);
        }
    }

    /// <summary>
    /// !this is Unity's destroyed-object test, because the delayed call can arrive after the scene
    /// has been unloaded.
    /// </summary>
    void SelectNextRung()
    {
        if (!this)
        {
            return;
        }
        SetRungSelectedAtIndex(SelectedIndex + 1, true);
    }

    /// <summary>
    /// Moves rungs relative to where the previous call left them. Rungs between the old and new
    /// selection drop a full rowHeightDelta, the old selected rung drops half and the new one drops
    /// half; title rungs in that span drop a full step. For example, going from -1 to 2 drops rungs
    /// 0 and 1 fully and rung 2 by half.
    /// </summary>
    void SetRungSelectedAtIndex(int selectRungIndex, bool animate)
    {
        // The early return keeps these relative moves from being applied twice for the same index.
        if (SelectedIndex == selectRungIndex)
        {
            return;
        }

        Vector3 selectedRungPosition = Vector3.zero; 
        int rungIndex = 0;
        // A zero move time when not animating.
        float moveSpeed = (animate ? 0.33f : 0f);

        foreach (LadderRung rung in RungsInOrderFromBottomToTop)
        {
            if (!rung.IsTitle)
            {
                if (rungIndex < selectRungIndex)
                {
                    if (rungIndex > SelectedIndex)
                    {
                        ActionRunner.AddAction(new MoveAction(rung.transform, moveSpeed,
                            rung.transform.localPosition + new Vector3(0f, -rowHeightDelta, 0f)), false);
                    }
                    else if (rungIndex == SelectedIndex)
                    {
                        ActionRunner.AddAction(new MoveAction(rung.transform, moveSpeed,
                            rung.transform.localPosition + new Vector3(0f, -rowHeightDelta / 2f, 0f)), false);
                    }

                    rung.SetRungMode(LadderRung.LadderRungMode.Beaten, animate);
                }
                else if (rungIndex == selectRungIndex)
                {
                    selectedRungPosition = rung.transform.localPosition + new Vector3(0, -rowHeightDelta / 2f);
                    ActionRunner.AddAction(new MoveAction(rung.transform, moveSpeed, selectedRungPosition), false);
                    rung.SetRungMode(LadderRung.LadderRungMode.Current, animate);
                }
                else
                {
                    rung.SetRungMode(LadderRung.LadderRungMode.UnBeaten, animate);
                }
                rungIndex++;
            }
            else if (rungIndex <= selectRungIndex && rungIndex > SelectedIndex)
            {
                ActionRunner.AddAction(new MoveAction(rung.transform, moveSpeed,
                    rung.transform.localPosition + new Vector3(0f, -rowHeightDelta, 0f)), false);
            }
        }

        // If no series rung has the requested index, the position stays zero and the scroller
        // centres on that.
        CenterRung(selectedRungPosition, animate);
        SelectedIndex = selectRungIndex;
        // Written here so the next scene load compares against the rung that was actually
        // selected.
        previousSelectedIndex = selectRungIndex;
    }

    /// <summary>
    /// Works out the scroll offset that puts the rung's target position at the scroller's vertical
    /// middle, allowing for where the content anchor sits in its height, and clamps it to
    /// 0..PageCountY. For example, scroller height 800, content 2000 with anchor 0.5 and rung y
    /// -900 give 400 - 1000 + 900 = 300.
    /// </summary>
    void CenterRung(Vector3 selectedRungPosition, bool animate)
    {
        float contentHeight = Scroller.PageCountY;

        SizeBehavior scrollerSizeBehavior = Scroller.GetComponent<SizeBehavior>();
        float scrollerHeight = scrollerSizeBehavior.Size.y;
        float scrollerContentHeight = this.ScrollerContent.Size.y;
        float scrollerContentScrollerAnchor = this.ScrollerContent.Anchor.y;

        float centeredPosition = (scrollerHeight / 2f) -
            (scrollerContentHeight * (1 - scrollerContentScrollerAnchor))
            - selectedRungPosition.y;
        centeredPosition = Mathf.Clamp(centeredPosition, 0f, contentHeight);
        if (animate)
        {
            // The animated path rounds to a whole page; the instant path below keeps the
            // fractional value.
            Scroller.SetTargetPageY(Mathf.RoundToInt(centeredPosition), true);
        }
        else
        {
            Scroller.CurrentPageY = centeredPosition;
        }
    }

    /// <summary>
    /// Does nothing while the final team-play hint is still owed or a start is already in progress,
    /// so repeated taps start one game.
    /// </summary>
    public void StartGame()
    {
        if (PlayerNeedsToSeeFinalTeamPlayHint)
        {
            return;
        }

        if (!StartingGame)
        {
            StartingGame = true;
            LoadAwayUniforms();
        }
    }

    /// <summary>
    /// Deterministic for a given seed. It picks a value from 0 to 6 and redraws only when the pick
    /// equals the last one and that last one had no predecessor or repeated it. For example, last 3
    /// and lastLast 3 redraws a 3, while last 3 and lastLast 5 allows 3 again.
    /// </summary>
    int PickBonusGame(int seed, int lastBonusGame, int lastLastBonusGame)
    {
        System.Random random = new System.Random(seed);

        int bonusGame = 0;

        do
        {
            bonusGame = random.Next(7);
        } while (lastBonusGame == bonusGame && (lastLastBonusGame == lastBonusGame || lastLastBonusGame == -1));

        return bonusGame;
    }

    void StartGameAfterAwayUniformsLoaded()
    {
        SeasonData seasonData = SaveGame.GameData.Season;

        if (Season.HasBonusGame(seasonData.SeriesNumber) && !seasonData.FinishedBonusGame)
        {
            // Input goes back on so the bonus-game dialog can be used; StartingGame stays true.
            MixedUIUtil.InputEnabled = true;

            //First calculate what the last bonus game played was, starting at seed.
            int lastBonusGame = -1;
            int lastLastBonusGame = -1;
            // Replays every bonus pick from series 0 to the current one, with a seed built from
            // team, season and the running sum of regular-season player scores, so the same save
            // always yields the same bonus game. For example, team 2 in season 1 starts from
            // (2*1000+1)*1000 = 2,001,000.
            int seed = (SaveGame.GameData.PlayerTeamIdentifier * 1000 + seasonData.SeasonNumber) * 1000;
            for (int i = 0; i <= seasonData.SeriesNumber; i++)
            {
                if (Season.IsRegularSeason(i))
                {
                    seed += seasonData.RegularSeasonPlayerScores[i];
                }
                if (Season.HasBonusGame(i))
                {
                    int bonusGame = PickBonusGame(seed, lastBonusGame, lastLastBonusGame);
                    lastLastBonusGame = lastBonusGame;
                    lastBonusGame = bonusGame;
                }
            }

            //START THE BONUS GAME

            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("BonusGameDialog", delegate(GameObject go)
                {
                    BonusGameDialog controller = go.GetComponent<BonusGameDialog>();
                    // After the loop, lastBonusGame holds the pick for the current series, which
                    // has a bonus game, and is cast to BonusGame.Kind.
                    Game g = BonusGame.NewInstance((BonusGame.Kind)lastBonusGame, SaveGame);
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters["GameInstance"] = g;
                    parameters["PlayerLogo"] = logos.UILogos[g.Players[0].Team.Identifier];
                    parameters["OpponentLogo"] = logos.UILogos[g.Players[1].Team.Identifier];
                    controller.SelectGame(lastBonusGame, SaveGame, parameters);
                }), null);
        }
        else
        {
            // Used when no bonus game is pending. If stamina cannot be spent, StartingGame is
            // cleared so StartGame can run again.
            StaminaSpender.SpendStamina(SaveGame, "InsufficientStaminaLadderScreen",
                delegate (bool result)
                {
                    if (result)
                    {
                        SeasonGame game = new SeasonGame(SaveGame);

                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters["GameInstance"] = game;
                        parameters["PlayerLogo"] = logos.UILogos[game.Players[0].Team.Identifier];
                        parameters["OpponentLogo"] = logos.UILogos[game.Players[1].Team.Identifier];

                        SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", SaveGame, parameters);
                    }
                    else
                    {
                        StartingGame = false;
                    }
                });
        }
    }

    /// <summary>
    /// Bundled uniforms load from a local asset bundle. Remote ones branch on whether they are
    /// already downloaded and on whether either remote probability makes the download required.
    /// </summary>
    void LoadAwayUniforms()
    {
        if (!SceneClassificationInfo.IsRemote(SceneClassificationInfo.Classifications.AwayUniforms))
        {
            StartCoroutine(LocalAssetBundleLoader.LoadAssetBundle(SceneClassificationInfo.Classifications.AwayUniforms, (bundle) =>
            {
                StartGameAfterAwayUniformsLoaded();
            }));
        }
        else
        {
            bool alreadyDownloaded = RemoteResourceDownloader.Instance.AreResourcesDownloaded(SceneClassificationInfo.Classifications.AwayUniforms);

            BelvarenTime belvarenTime = new BelvarenTime(SaveGame, 0, 0);
            float chanceGlobal = (float)Belvaren.Instance.GetValue("Gameplay.Defender.Global.Probability", belvarenTime, null, 0.0);
            float goalieChance = (float)Belvaren.Instance.GetValue("Gameplay.Goalie.Probability", belvarenTime, null, 0.0);

            // The download is required if there is any chance to see an away uniform.
            bool required = chanceGlobal > 0 || goalieChance > 0;

            // An optional download is offered once per process; after that, starts with an
            // optional download go straight to the game.
            if (PromptedOptionalDownload && !required)
            {
                StartGameAfterAwayUniformsLoaded();
                return;
            }
            PromptedOptionalDownload = true;

            // Starts loading through LoadResources. Only when a message comes back and the
            // download is required does the player wait in a dialog put at the front of the queue.
            // There, Dismissed resumes the start after 0.25 s with input off again, and any other
            // result ends the start; every other case proceeds to the game.
            Action ShowDownloadDialog = () =>
            {
                IQueueableMessage downloadingMessage = RemoteResourceDownloader.Instance.LoadResources(SceneClassificationInfo.Classifications.AwayUniforms);
                if (downloadingMessage != null && required)
                {
                    MixedUIUtil.InputEnabled = true;
                    MessageQueue.GameMessages.InsertMessage(0, downloadingMessage, delegate(MessageQueue.MessageResult downloadResult)
                    {
                        if (downloadResult.Result == Dialog.Result.Dismissed)
                        {
                            ThreadingUtil.Instance.RunLater(StartGameAfterAwayUniformsLoaded, .25f);
                            MixedUIUtil.InputEnabled = false;
                        }
                        else
                        {
                            StartingGame = false;
                        }
                    });
                }
                else
                {
                    StartGameAfterAwayUniformsLoaded();
                }
            };

            // Already downloaded and required still goes through ShowDownloadDialog, which
            // proceeds straight to the game when LoadResources returns no message.
            if (alreadyDownloaded)
            {
                if (required)
                {
                    ShowDownloadDialog();
                }
                else
                {
                    StartGameAfterAwayUniformsLoaded();
                }
            }
            else
            {
                // Optional => trying to download something, but either not started or it was interrupted
                string body = required ? "A download is required to continue playing." : "More content is available and can be downloaded in the background.";
                string title = required ? "Download Required" : "Content Available";
                string dismissText = required ? "Cancel" : "Later";

                // Input is turned on so the player can answer. "Get It" goes to
                // ShowDownloadDialog, the dismiss button proceeds when the download is optional,
                // and it ends the start when the download is required.
                MixedUIUtil.InputEnabled = true;
                MessageQueue.GameMessages.QueueMessage(new DialogMessage(body, title, "Get It", dismissText),
                    delegate(MessageQueue.MessageResult result)
                    {
                        if (result.Result == Dialog.Result.Yes)
                        {
                            // Try once more to download.
                            ShowDownloadDialog();
                        }
                        else if (!required)
                        {
                            StartGameAfterAwayUniformsLoaded();
                        }
                        else
                        {
                            StartingGame = false;
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Shifts the world y of every array slot after index, title rungs included; index counts array
    /// slots, not series.
    /// </summary>
    void MoveAllRungsAfterIndex(float moveAmountY, int index)
    {
        for(int i=0; i<RungsInOrderFromBottomToTop.Length; i++)
        {
            if(i > index)
            {
                Vector3 rungPosition = RungsInOrderFromBottomToTop[i].transform.position;
                rungPosition.y += moveAmountY;
                RungsInOrderFromBottomToTop[i].transform.position = rungPosition;
            }
        }
    }

    /// <summary>
    /// Casual way to navigate back to main menu - does not handle case where the game is already loading a scene (double tapping back)
    /// </summary>
    public void BackToMainMenu()
    {
        // Registered before the scene load starts, so it is in place when the main menu's loaded
        // notification is posted.
        SceneLoadHelper.RunOnLoad("MainMenuLoaded", SaveGame);
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    public override void NavigateBack()
    {
        BackToMainMenu();
    }
}
