/*
 * Controls the two-player versus setup screen. Awake loads the shared team logos and hands them to
 * both character editors. StartGame spends stamina and, if that succeeds, builds a versus game
 * from the editors' choices and loads the game scene. Back navigation returns to the main menu.
 */
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Controller for the VersusScene.
/// </summary>
public class VersusSceneController : SceneController
{
    /// <summary>
    /// This notification is sent when the versus scene is completely loaded and ready to Start. The 
    /// notification's derivedObject is the VersusSceneController.
    /// </summary>
    public const string LoadedNotification = "VersusSceneLoaded";

    private TeamLogos logos;

    public CharacterEditor[] CharacterEditors;

    protected override string NotificationName
    {
        get { return LoadedNotification; }
    }

    protected override void Awake()
    {
        base.Awake();

        MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Menu;

        PrefabLoader.Load("CommonTeamResources", delegate(GameObject obj)
        {
            obj = Instantiate(obj);
            this.logos = obj.GetComponent<TeamLogos>();

            // Exactly two editors are served, so CharacterEditors needs at least two entries.
            for (int i = 0; i < 2; ++i)
            {
                this.CharacterEditors[i].Logos = this.logos;
            }

            // The instantiated resource is destroyed right after both editors receive its
            // TeamLogos.
            Destroy(this.logos.gameObject);
        });
    }

    /// <summary>
    /// Returns to the <see cref="MainMenuController"/>, the home screen of the application.
    /// </summary>
    public void BackToMainMenu()
    {
        SceneLoadHelper.RunOnLoad("MainMenuLoaded", this.SaveGame);
        SceneManager.LoadScene("MainMenu");
    }

    public void StartGame()
    {
        // The win record is reset before the stamina check, so it is cleared even when stamina is
        // refused.
        VersusGame.ResetWinRecord();
        StaminaSpender.SpendStamina(this.SaveGame, "InsufficientStaminaVersusScreen", delegate(bool result)
        {

            // Nothing happens when stamina can't be spent.
            if (result)
            {
                Player[] players = new Player[2];
                for (int i = 0; i < 2; ++i)
                {
                    players[i] = new Player(Team.GetTeam(CharacterEditors[i].TeamIdentifier), CharacterEditors[i].Name, CharacterEditors[i].Number, CharacterEditors[i].SkinColorIndex, null, null);
                }

                VersusGame gameInstance = new VersusGame(this.SaveGame, players);

                Dictionary<string, object> userInfo = new Dictionary<string, object>();
                userInfo["GameInstance"] = gameInstance;
                // Logos are indexed by team Identifier: player 0's logo is the player logo and
                // player 1's is the opponent's.
                userInfo["PlayerLogo"] = logos.UILogos[players[0].Team.Identifier];
                userInfo["OpponentLogo"] = logos.UILogos[players[1].Team.Identifier];
                SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", SaveGame, userInfo);
            }
        });
    }

    public override void NavigateBack()
    {
        BackToMainMenu();
    }
}
