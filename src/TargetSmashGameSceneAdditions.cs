/*
 * Scene hook for target smash mode. After base loading it keeps the game typed as TargetSmashGame,
 * enables defender spawning and registers its puck analyzer with the controller. It also turns the
 * back action into a pause toggle.
 */
using UnityEngine;






using System.Collections.Generic;

using Rebar;



using Rebar.Util;





public class TargetSmashGameSceneAdditions : GameSceneAdditions

{

  #pragma warning disable 0414

  #region Notification

  public const string TargetSmashGameSceneLoadedNotification = "TargetSmashGameSceneAdditionsLoaded";

  #pragma warning restore 0414



  public TargetSmashPuckAnalyzer PuckAnalyzer;

  public GameObject Goalie;



  public Transform  ScoreBoardTransform;

  public StreakInfoUpdater StreakInfo;


  public PauseScreenController PauseScreenController;



  protected override string NotificationName { get { return TargetSmashGameSceneLoadedNotification; } }

  #endregion



  #region Game



  public TargetSmashGame TargetSmashGame { get; private set; }



  #endregion



  #region Scene overrides

  public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)

  {

    base.LoadScene (game, userInfo);



    // The cast throws if the controller's game is another type.
    TargetSmashGame = (TargetSmashGame)Controller.Game;



    Controller.DefenderSpawnController.SpawnEnabled = true;

    Controller.PuckAnalyzer = PuckAnalyzer;



  }





  #endregion



  public override bool HandleNavigateBack()

  {

    PauseScreenController.TogglePaused();

    // Returning true reports the back action as handled.
    return true;

  }





}
