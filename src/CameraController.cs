using UnityEngine;
using System;
using Rebar.Util;

public class CameraController : MonoBehaviour 
{
    //constants
    
    /// <summary>
    /// notification sent out when the camera animation is finished
    /// </summary>
    public const string AnimationFinishedNotification = "CameraAnimationFinished";
    /// <summary>
    /// notification sent out when the camera is doing a mid camera animation event
    /// </summary>
    public const string MidAnimationNotification = "CameraAnimationInProgress";

    /// <summary>
    /// The gameplay camera configurations, by their index in GameplayConfigurationConstants.CameraSettings.
    /// </summary>
    public enum SceneType { Gameplay_PreGame, Gameplay_Intro, Gameplay, Gameplay_Shot, Gameplay_GameOver, Gameplay_Ragdoll, Gameplay_WaterBottleHit }
    
    //cached values
    
    /// <summary>
    /// The game that this camera is representing
    /// </summary>
    public GameSceneController Game;
	
		/// <summary>
    /// saved cached value for the camera attached to this game object
    /// </summary>
    private Camera myCamera;
	
    //state variables
    /// <summary>
    /// saved value for where the target was hit, helpful to maintain
    /// </summary>
    private Vector3 lastTargetHitPosition;

    /// <summary>
    /// Index of the "current" camera configuration.
    /// </summary>
    public int CameraIndex {
        get { return cameraIndex; }
    }
    private int cameraIndex;

    /// <summary>
    /// Changes the camera to the specified camera index in the Constants. The camera configuration that this controls
    /// gets reset and transitions to the new position if a change is made.
    /// </summary>
    public void SetCameraIndex(int index, bool resetIfDifferent)
    {
        try {
            // Asking for the current index does nothing, even when resetIfDifferent is true, so an
            // active configuration is never restarted here.
            if (cameraIndex == index)
                return;
            myCamera = GetComponent<Camera>();
            // Both the new and the current index must lie inside CameraSettings. Otherwise the
            // index stays as it was and nothing is reported.
            if (myCamera && GameplayConfigurationConstants.Instance.CameraSettings.Length > index && GameplayConfigurationConstants.Instance.CameraSettings.Length > cameraIndex)
            {
                if (resetIfDifferent)
                    GameplayConfigurationConstants.Instance.CameraSettings[index].Reset(Game, myCamera);
                else
                    GameplayConfigurationConstants.Instance.CameraSettings[index].TransitionFrom(Game, myCamera, GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex]);
                // Updated only after TransitionFrom, so the transition reads the configuration
                // being left.
                cameraIndex = index;
            }
        }
        catch (NullReferenceException) {
            string msg = "SetCameraIndex(" + index + ", " + resetIfDifferent + "): NullReferenceException: ";
            // Unity's bool check on this is false once the component has been destroyed.
            if (!this)
                msg += "CameraController has been destroyed. ";
            else
            {
                msg += "GameplayConfigurationConstants.Instance = " + GameplayConfigurationConstants.Instance + "; ";
                if (GameplayConfigurationConstants.Instance != null)
                    msg += "GameplayConfigurationConstants.Instance.CameraSettings = " + GameplayConfigurationConstants.Instance.CameraSettings + "; ";
                if (GameplayConfigurationConstants.Instance != null && GameplayConfigurationConstants.Instance.CameraSettings != null)
                    msg += "GameplayConfigurationConstants.Instance.CameraSettings[index] = " + GameplayConfigurationConstants.Instance.CameraSettings[index] + "; ";
            }
            
            Debug.LogException(new Exception(msg));
        }
    }

    /// <summary>
    /// this function sets up all necessary values
    /// </summary>
    void Start() 
    {
        NotificationCenter.DefaultCenter.AddObserver(GamePhaseChangedOrGamePaused, "GameEventStateChanged", this.Game.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", this.Game.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(TargetHit, "GameEventTargetHit", this.Game.Events, false);
        myCamera = GetComponent<Camera>();
        // cameraIndex already starts at 0, so this call returns at once. The Reset below is what
        // applies configuration 0.
        SetCameraIndex(GameplayConfigurationConstants.PreGameCamera, false);
        Reset(null);
    }
    
    private void GamePhaseChangedOrGamePaused(Notification note)
    {
        var phase = Game.Game.GamePhase;
        // Phase changes while paused leave the camera as it is. Phases not listed below also keep
        // the current configuration.
        if (Game.Game.Paused)
            return;
        if (phase == GamePhase.Aiming)
            SetCameraIndex(GameplayConfigurationConstants.MainCamera, true);
        else if (phase == GamePhase.Shooting)
            SetCameraIndex(GameplayConfigurationConstants.ShotCamera, false);
        else if (phase == GamePhase.PeriodOver)
            SetCameraIndex(GameplayConfigurationConstants.GameOverCamera, true);
        else if (phase == GamePhase.Ragdolling)
            SetCameraIndex(GameplayConfigurationConstants.RagdollCamera, false);
    }

    private void Reset(Notification note)
    {
        // Restarts whichever configuration is current. Start calls this with a null note.
        GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Reset(Game, myCamera);
    }

    private void TargetHit(Notification note)
    {
        TargetInstance target;
        note.UserInfo.TryGetValue("target", out target);
        // Kept for LateUpdate, which passes it only to configuration 6.
        note.UserInfo.TryGetValue("hitPos", out lastTargetHitPosition);
        // This reads target.Target without a check, so every "GameEventTargetHit" notification
        // must carry a "target" entry.
        if (target.Target.Type.Style == TargetStyle.WaterBottle)
            WaterBottleHit();
    }

    /// <summary>
    /// "water bottle" hit, make the camera shake!
    /// </summary>
    private void WaterBottleHit()
    {
        SetCameraIndex(GameplayConfigurationConstants.WaterBottleCamera, false);
        // The shake starts even when configuration 6 was already active and the index call did
        // nothing.
        GameplayConfigurationConstants.Instance.CameraSettings[GameplayConfigurationConstants.WaterBottleCamera].Rotation.Shake();
    }

    /// <summary>
    /// apply the camera settings outlined in the CameraSettings array to the camera
    /// set up the LateUpdate so that the camera "continues" to update via lerping even 
    /// after the simulation has stopped
    /// </summary>
    void LateUpdate()
    {
        // While locked, no configuration moves the camera.
        if (!this.LockCamera) {
            // Only the water bottle configuration follows the hit point. All others receive a zero
            // vector.
            if (cameraIndex == GameplayConfigurationConstants.WaterBottleCamera)
                GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].UpdateAndChangeCamera(this.Game, myCamera, this.lastTargetHitPosition);
            else
                GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].UpdateAndChangeCamera(this.Game, myCamera, new Vector3());
        }
    }
    
    /// <summary>
    /// do not change the camera config. used only for the replay
    /// </summary>
    public bool LockCamera = false;

    /// <summary>
    /// triggered by animation event in contextual camera
    /// </summary>
    public void MidCameraAnimationEvent()
    {
        NotificationCenter.DefaultCenter.PostNotification(MidAnimationNotification, this);
    }
    
    /// <summary>
    /// sent by context camera animations to the world
    /// </summary>
    public void CameraAnimationFinished()
    {
        NotificationCenter.DefaultCenter.PostNotification(AnimationFinishedNotification, this);
    }
}
