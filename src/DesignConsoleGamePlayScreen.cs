/*
 * Builds the gameplay tuning screen. Its sliders and toggles read and write fields of
 * GameplayConfigurationConstants.Instance and SeasonGame directly. Its buttons push editor
 * sub-screens or act on the running game scene. Bonus games start by wrapping the current save
 * game in a new Game and loading GameScene with it as a scene parameter. Actions on the live game
 * go through GameSceneController and do nothing when it is null.
 */
using Rebar.Util;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DesignConsoleGamePlayScreen : DesignConsoleScreen
{

    public DesignConsoleGamePlayScreen() : base("Game Play")
    {
        this.AddButton("Reset Puck", this.ResetPuck);
        this.AddSlider("Time Per Game",1f, 120f,
            () => GameplayConfigurationConstants.Instance.TimeAllowed,
            time => GameplayConfigurationConstants.Instance.TimeAllowed = time); // game round time
        this.AddButton("Make Time Per Game Really Long",
            () => GameplayConfigurationConstants.Instance.TimeAllowed = 60f * 60f * 24f * 30f); // so games don't have to be restarted

        this.AddButton("Edit Shot Locations", this.GotoShotLocationScreen);
        this.AddButton("Defender", this.EditDefender);
        this.AddButton("Bonus Games", this.StartBonusGame);
        this.AddButton("Goalie", this.EditGoalie);

        // The slider hands over a float and the int cast truncates it, so 12.7 stores 12.
        this.AddSlider("Opponent Score", -1, 1000, () => { return GameplayConfigurationConstants.Instance.OpponentScore; },
            f => { GameplayConfigurationConstants.Instance.OpponentScore = (int) f; });
        this.AddToggle("Adjust final score relative to opponent's",
            GameplayConfigurationConstants.Instance.AdjustFinalScoreRelativeToOpponentsScore,
            (b) => GameplayConfigurationConstants.Instance.AdjustFinalScoreRelativeToOpponentsScore = b);
        // The group's first lambda is its condition and reads the same flag the toggle above
        // writes. The inner group's condition, WinMargin >= 1000, is met only at the By slider's
        // top end. Each click of its button adds 10000, so a margin of 1000 becomes 11000.
        this.AddGroup(
            () => GameplayConfigurationConstants.Instance.AdjustFinalScoreRelativeToOpponentsScore, 
            new DesignConsoleControl[]
            {
                new DesignConsoleSliderControl("By", -1000, 1000,
                    () => GameplayConfigurationConstants.Instance.WinMargin,
                    f => GameplayConfigurationConstants.Instance.WinMargin = (int) f,
                    DesignConsoleSliderControl.IntDisplayer),
                new DesignConsoleControlGroup(
                    () => GameplayConfigurationConstants.Instance.WinMargin >= 1000,
                    new DesignConsoleControl[]
                    {
                        new DesignConsoleButtonControl("Win By Even More Points",
                            delegate { GameplayConfigurationConstants.Instance.WinMargin += 10000; })
                    })
            });
        
        this.AddToggle("Start on last period",GameplayConfigurationConstants.Instance.StartOnLastPeriod,b => GameplayConfigurationConstants.Instance.StartOnLastPeriod = b);

        // The current streak is read once here as the starting value. The 0 to 3 slider writes
        // back through an int cast.
        this.AddIntSlider("Default Item Loss Streak", 0, 3, SeasonGame.LossStreakWithDefaultItems, f=>SeasonGame.LossStreakWithDefaultItems = (int) f );

        this.AddButton("Give Player Shield", this.GivePlayerShield);
    }

    private void ResetPuck()
    {
        // Reset is called only when a game scene controller exists; otherwise the button has no
        // effect.
        if (this.GameSceneController != null)
        {
            this.GameSceneController.Reset(false);
        }
    }

    /// <summary>
    /// Writes value into the x, y or z field, chosen by component 0, 1 or 2, through the ref
    /// parameter, so the caller's variable changes. Any other index leaves the vector as it was.
    /// </summary>
    private void SetComponent(ref SerializableVector3 vector, int component, float value)
    {
        switch (component)
        {
            case 0:
                vector.x = value;
                break;
            case 1:
                vector.y = value;
                break;
            case 2:
                vector.z = value;
                break;
        }
    }

    #pragma warning disable 612
    private void GotoShotLocationScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleEditShotLocationsScreen());
    }

    private void EditDefender(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleEditDefenderScreen());
    }

    private void StartBonusGame(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The bonus-game menu is rebuilt on every click. Each lambda reads CurrentSaveGame when
        // its button is pressed, not when the menu is built.
        DesignConsoleScreen bonusGames = new DesignConsoleScreen("Bonus Games");
        bonusGames.AddButton("Hot Shot", () => this.StartGame(new HardestShotGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Onslaught", () => this.StartGame(new OnslaughtGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Siege", () => this.StartGame(new SiegeGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Bottle Bash", () => this.StartGame(new BottleBashGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Sharp Shot", () => this.StartGame(new SharpShotGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Bullseye", () => this.StartGame(new BullseyeGame(TelratraSaveManager.Instance.CurrentSaveGame)));
        bonusGames.AddButton("Crushed Ice", () => this.StartGame(new IceBlockSmashGame(TelratraSaveManager.Instance.CurrentSaveGame, true)));

        parameters.Displayer.PushScreen(bonusGames);
    }

    private void StartGame(Game newGame)
    {
        // The new game reaches the loaded scene under the "GameInstance" key of this dictionary,
        // alongside the current save game.
        Dictionary<string, object> sceneParameters = new Dictionary<string, object>();
        sceneParameters["GameInstance"] = newGame;
        SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", TelratraSaveManager.Instance.CurrentSaveGame, sceneParameters);
    }

    private void EditGoalie(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleEditGoalieScreen());
    }
    
    private void GivePlayerShield()
    {
        var controller = this.GameSceneController;
        // The as cast gives null for any game that is not a TargetSmashGame, so the armor event is
        // only added in that game type.
        var game = controller == null ? null : controller.Game as TargetSmashGame;
        if (game != null)
        {
            game.AddGameplayEvent(new PerkActivateArmor.ActivateArmorEvent(PeriodStats.ArmorType.PerkArmor));
        }
    }
    #pragma warning restore 612
}
