/*
 * Runs the team selection scene. It announces that the scene has loaded and falls back to the
 * current save when no save was given. It passes the shared team logos to each selector. On
 * StartGame it builds a two-player season game from the first two selectors' choices and loads the
 * game scene with that game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

public class SelectTeamController : UnityEngine.MonoBehaviour
{
    public const String SelectTeamSceneLoadedNotification = "SelectTeamSceneLoaded";
    public TeamSelector[] Selectors;
    private TeamLogos logos;
    Game startingGame;
    public SaveGame SaveGame;

    void Awake()
    {
        NotificationCenter.DefaultCenter.PostNotification(SelectTeamSceneLoadedNotification, this);
        if (this.SaveGame == null) {
            this.SaveGame = SaveManager.CurrentSaveGame;
        }
    }

    public void LoadScene(SaveGame game) {
        this.SaveGame = game;
    }

    // Use this for initialization
    void Start()
    {
        // Selectors get logos only once the shared resource prefab has loaded, inside this
        // callback.
        ScenePrefabLoader.Load("CommonTeamResources", delegate(UnityEngine.GameObject obj) {
            this.logos = obj.GetComponent<TeamLogos>();
            foreach (TeamSelector selector in Selectors)
            {
                selector.TeamsLoaded(this.logos);
            }
        } );
    }

    public void StartGame()
    {
        // Only the first two selectors are read, so Selectors needs at least two entries.
        int selectedTeam1 = this.Selectors[0].SelectedTeam;
        int selectedTeam2 = this.Selectors[1].SelectedTeam;
        // The first team's player is named Player, and the second uses its team's own name.
        startingGame = new SeasonGame(new Player[] { new Player(Team.Teams[selectedTeam1], "Player", "0", 0, Stick.DefaultStick, null), new Player(Team.Teams[selectedTeam2], Team.Teams[selectedTeam2].Name, "0", 0, Stick.DefaultStick, null) });

        Dictionary<string, object> instanceConfig = new Dictionary<string, object>();
        instanceConfig["GameInstance"] = startingGame;

        // Make sure the audio listener is toggled off or else it crashes 
        // http://forum.unity3d.com/threads/createmixerthingdsp-failed-unable-to-create-dsps-from-filters-percentage-3.174855/
        UnityEngine.Camera.main.GetComponent<UnityEngine.AudioListener>().enabled = false;

        // Registered with the save and the config holding the new game before the level load
        // begins.
        SceneLoadHelper.RunOnLoad("GameSceneLoaded", this.SaveGame, instanceConfig);
        UnityEngine.Application.LoadLevel("GameScene");
    }
}
