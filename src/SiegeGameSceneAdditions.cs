using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Scene set-up of the siege bonus game: the goal is replaced by a treasure chest behind ice
/// blocks, and the shooter starts after the camera intro and countdown.
/// </summary>
public class SiegeGameSceneAdditions : BonusGameSceneAdditions
{
	public const string SiegeGameSceneLoadedNotification = "SiegeGameSceneLoaded";

	public PuckAnalyzer PuckAnalyzer;

	protected override string NotificationName { get { return SiegeGameSceneLoadedNotification; } }

	public SiegeGame SiegeGame { get { return (SiegeGame)Controller.Game; } }

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		Controller.PuckAnalyzer = PuckAnalyzer;
		Controller.Goal.SetActive(false);
		Controller.GoalColliders.SetActive(false);
	}

	protected override void Awake()
	{
		base.Awake();

		NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller);
		NotificationCenter.DefaultCenter.AddObserver(ShotFinished, "PlayerControllerFinishedShooting", Controller.PlayerController);
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void StartGameAfterIntroAnimation(Notification note)
	{
		Controller.PlayCountdownAnimation();
	}

	public override void HandleCountdownFinished()
	{
		SiegeGame.StartPeriod();
	}

	private void ShotFinished(Notification note)
	{
		Controller.Reset(true);
	}
}
