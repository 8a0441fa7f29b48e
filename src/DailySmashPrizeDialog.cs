/*
 * Shows what the daily ice-block smash game awarded. Identical prizes are grouped, each group gets
 * a displayer in the next slot, and their tally animations are queued before the base dialog
 * animations. Depending on whether this was a bonus game and on how many plays are left today, a
 * bonus notice, remaining-tries indicators, a come-back-tomorrow message or a smash-again option
 * is shown. Resmash asks for payment and continues only if it succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Ui;
using System;


public class DailySmashIceBlockDisplayer : IceBlockDisplayer
{
    /// <summary>
    /// Picks which of the daily game's ice blocks this displayer shows.
    /// </summary>
    public int Index;

    protected override IceBlock InitializeIceBlock()
    {
        return ((IceBlockSmashGameSceneAdditions)Additions).DailySmashGame.GetIceBlock(Index);
    }
}

public class DailySmashPrizeDialog : GameSceneDialogScreen
{
    public DailySmashPrizeDialogPrizeDisplayer PrizeDisplayerPrototype;
    public Transform[] slots;

    private List<DailySmashPrizeDialogPrizeDisplayer> InstantiatedPrizes = new List<DailySmashPrizeDialogPrizeDisplayer>();

    public override string DialogID
    {
        get { return "DailySmashPrizeDialog"; }
    }

    public override bool DarkenGameSceneWhileShowing
    {
        get { return false; }
    }

    /// <summary>
    /// Guards against instantiating the prizes again if SetupDialog runs more than once.
    /// </summary>
    private bool setupComplete = false;

    public SpriteRenderer[] RemainingTriesIndicators;
    public Sprite RemainingOnSprite;
    public Sprite RemainingOffSprite;

    public GameObject ComeBackTomorrow;
    public GameObject SmashAgain;
    public GameObject TrysRemaining;
    public GameObject BonusGameNext;
    
    protected override void SetupDialog()
    {
        base.SetupDialog();
        if (!setupComplete)
        {
            setupComplete = true;
            IceBlockSmashGame game = (IceBlockSmashGame)Controller.Game;
            DailySmashPrize[] prizes = game.PrizesWon;
            if (prizes.Length > 0)
            {
                // Sorting by type and then item ID puts equal prizes next to each other, so they
                // can be counted in runs.
                Array.Sort(prizes, delegate(DailySmashPrize p1, DailySmashPrize p2)
                {
                    int result = p1.PrizeType.CompareTo(p2.PrizeType);
                    if (result != 0) return result;
                    return p1.ItemID.CompareTo(p2.ItemID);
                });
                DailySmashPrize lastPrize = null;
                int count = 0;
                foreach (DailySmashPrize prize in prizes)
                {
                    // When the prize differs from the previous one, the previous run is flushed:
                    // sorted A, A, B gives AddPrize(A, 2) here and then AddPrize(B, 1) after the
                    // loop.
                    if (lastPrize != null && prize != lastPrize)
                    {
                        AddPrize(lastPrize, count);
                        count = 0;
                    }
                    lastPrize = prize;
                    ++count;
                }
                // Flushes the final run; lastPrize is non-null because the array was not empty.
                AddPrize(lastPrize, count);
            }


            if (game.isBonusGame)
            {
                ComeBackTomorrow.SetActive(false);
                SmashAgain.SetActive(false);
                TrysRemaining.SetActive(false);
                BonusGameNext.SetActive(true);
            }
            else
            {

                // A value of zero or less lights no indicators and shows the come-back-tomorrow
                // message.
                int PlaysRemaining = DailySmashData.MaxPlaysPerDay - Controller.SaveGame.GameData.DailySmash.PlaysToday;
                for (int i = 0; i < RemainingTriesIndicators.Length; ++i)
                {
                    // Indicator i is lit when i < PlaysRemaining: with 3 indicators and 1 play
                    // left, only the first is lit.
                    RemainingTriesIndicators[i].sprite = i < PlaysRemaining ? RemainingOnSprite : RemainingOffSprite;
                }
                ComeBackTomorrow.SetActive(PlaysRemaining <= 0);
                SmashAgain.SetActive(PlaysRemaining > 0);
                if (PlaysRemaining > 0)
                {
                    // The video is preloaded only when another play is possible.
                    IceBlockSmashGameSceneAdditions.PreloadVideo();
                }

            }
        }
    }

    void AddPrize(DailySmashPrize prize, int count)
    {
        GameObject copy = (GameObject)GameObject.Instantiate(PrizeDisplayerPrototype.gameObject);
        DailySmashPrizeDialogPrizeDisplayer displayer = copy.GetComponent<DailySmashPrizeDialogPrizeDisplayer>();
        displayer.DisplayPrize(prize, count);
        // The slot index is the number of groups already added, so there must be at least as many
        // slots as groups.
        displayer.transform.SetParent(slots[InstantiatedPrizes.Count]);
        displayer.transform.localPosition = Vector3.zero;
        displayer.gameObject.SetActive(true);
        InstantiatedPrizes.Add(displayer);
    }

    protected override void AddDialogAnimations()
    {
        IAction animation = null;
        foreach (DailySmashPrizeDialogPrizeDisplayer displayer in InstantiatedPrizes)
        {
            IAction prizeAnimation = displayer.GetTallyAnimation();
            if (prizeAnimation != null)
            {
                // Every non-null tally animation is folded with And into one action, which is
                // queued once before the base animations.
                animation = prizeAnimation.And(animation);
            }
        }
        if (animation != null)
        {
            ActionRunner.AddAction(animation);
        }
        base.AddDialogAnimations();
    }

    public void Resmash()
    {
        // The dialog continues only when payment succeeded; otherwise it stays open.
        IceBlockSmashGameSceneAdditions.PromptToPayToPlayAgain((IceBlockSmashGame)Controller.Game, paid =>
        {
            if (paid)
            {
                Continue();
            }
        });
    }
}
