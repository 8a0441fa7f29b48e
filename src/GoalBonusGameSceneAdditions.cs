using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Scene set-up shared by the bonus games shot at the goal (hardest shot, onslaught, bottle bash,
/// bullseye): the additions' puck analyzer judges every shot, and the period starts after the
/// camera intro and the countdown.
/// </summary>
public abstract class GoalBonusGameSceneAdditions : BonusGameSceneAdditions
{
	public PuckAnalyzer PuckAnalyzer;

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		Controller.PuckAnalyzer = PuckAnalyzer;
	}

	protected override void Awake()
	{
		base.Awake();

		NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, GameSceneController.CameraIntroFinishedNotification, Controller);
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
		BonusGame.StartPeriod();
	}
}
