/*
 * Sets up the sharp-shot scene by disabling defenders and the goal, swapping the camera animator
 * and puck analyzer, and spawning moving targets from load every 0.75 seconds. Notifications drive
 * the round: the camera intro starts the countdown and locks the camera, the countdown starts the
 * period, and a wall collision sets PuckHitWall. Targets read PuckHitWall to switch off their
 * colliders, and the flag clears when the shot finishes and the controller resets. The observers
 * registered in Awake are removed in OnDestroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class SharpShotGameSceneAdditions : BonusGameSceneAdditions
{
	public const string SharpShotGameSceneLoadedNotification = "SharpShotGameSceneLoaded";
	public PuckAnalyzer PuckAnalyzer;
	public RuntimeAnimatorController CameraAnimationController;
	public GoalEffectQueue EffectQueue;
	public GameObject[] TargetPrefabs;

	public struct GalleryTargetConfiguration
	{
		public Vector3 StartingPosition;
		public Vector3 Velocity;

		public GalleryTargetConfiguration(Vector3 position, Vector3 velocity)
		{
			StartingPosition = position;
			Velocity = velocity;
		}
	}

	private GalleryTargetConfiguration[] galleryTargetConfigurations;
	private int lastTargetType = -1;

	protected override string NotificationName { get { return SharpShotGameSceneLoadedNotification; } }

	public SharpShotGame SharpShotGame { get { return (SharpShotGame)Controller.Game; } }

	public bool PuckHitWall { get; private set; }

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		Controller.PuckAnalyzer = PuckAnalyzer;
		Controller.GameCamera.GetComponent<Animator>().runtimeAnimatorController = CameraAnimationController;

		Controller.DefenderSpawnController.SpawnEnabled = false;
		Controller.Goal.SetActive(false);
		Controller.GoalColliders.SetActive(false);

		Controller.ArenaConstants.GoalSize.x = 4f;
		Controller.ArenaConstants.GoalSize.y = 1.9f;

		MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Game;

		Controller.VoiceOver.enabled = false;

		Controller.Hud.GetComponent<HudHider>().AfterGame = HudHider.HideOrShow.Hide;

		// Four lanes share the same x and step down 0.5 in height. They alternate starting at z =
		// 6 or z = -6, moving toward the other side at speeds 2, 1, 3 and 2.
		galleryTargetConfigurations = new GalleryTargetConfiguration[4];
		galleryTargetConfigurations[0] = new GalleryTargetConfiguration(new Vector3(-26.733f, 1.933f, 6f), new Vector3(0f, 0f, -2f));
		galleryTargetConfigurations[1] = new GalleryTargetConfiguration(new Vector3(-26.733f, 1.433f, -6f), new Vector3(0f, 0f, 1f));
		galleryTargetConfigurations[2] = new GalleryTargetConfiguration(new Vector3(-26.733f, 0.933f, 6f), new Vector3(0f, 0f, -3f));
		galleryTargetConfigurations[3] = new GalleryTargetConfiguration(new Vector3(-26.733f, 0.433f, -6f), new Vector3(0f, 0f, 2f));

		// SpawnTarget is invoked by name, with no first delay, every 0.75 seconds.
		InvokeRepeating("SpawnTarget", 0f, 0.75f);
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	protected override void Awake()
	{
		base.Awake();

		NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller);
		NotificationCenter.DefaultCenter.AddObserver(ShotFinished, "PlayerControllerFinishedShooting", Controller.PlayerController);
		NotificationCenter.DefaultCenter.AddObserver(PuckCollided, "GameEventPuckCollision", Controller.Events);
	}

	private void StartGameAfterIntroAnimation(Notification note)
	{
		Controller.PlayCountdownAnimation();
		Controller.GameCamera.LockCamera = true;
	}

	public override void HandleCountdownFinished()
	{
		SharpShotGame.StartPeriod();
	}

	private void ShotFinished(Notification note)
	{
		// Clearing the flag per shot lets the next shot's puck hit targets again.
		PuckHitWall = false;
		Controller.Reset(true);
	}

	private void PuckCollided(Notification note)
	{
		var collisionType = (MaterialType)note.UserInfo["collisionType"];
		// Only wall collisions set the flag. Any other material leaves it unchanged until the shot
		// ends.
		if (collisionType == MaterialType.Wall) {
			PuckHitWall = true;
		}
	}

	private void SpawnTarget()
	{
		// Re-rolls until the prefab type differs from the previous spawn. The -1 start lets the
		// first spawn pick any type.
		var newTypeIndex = lastTargetType;
		while (newTypeIndex == lastTargetType) {
			newTypeIndex = UnityEngine.Random.Range(0, TargetPrefabs.Length);
		}
		lastTargetType = newTypeIndex;

		var targetObject = Instantiate(TargetPrefabs[newTypeIndex]);
		var target = targetObject.GetComponent<TargetDisplayer>();
		target.Additions = this;

		// The lane is chosen independently of the type, so consecutive targets can share a lane.
		var index = UnityEngine.Random.Range(0, galleryTargetConfigurations.Length);
		ConfigureTarget(target, galleryTargetConfigurations[index]);
	}

	public void ConfigureTarget(TargetDisplayer target, GalleryTargetConfiguration configuration)
	{
		target.Position = configuration.StartingPosition;
		target.Velocity = configuration.Velocity;
	}
}
