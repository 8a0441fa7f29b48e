using System.Collections.Generic;

/// <summary>
/// Scene set-up of the onslaught bonus game: after the first shot, both defenders rush the shooter
/// on every shot.
/// </summary>
public class OnslaughtGameSceneAdditions : GoalBonusGameSceneAdditions
{
	public const string OnslaughtGameSceneLoadedNotification = "OnslaughtGameSceneLoaded";

	protected override string NotificationName { get { return OnslaughtGameSceneLoadedNotification; } }

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		Controller.DefenderSpawnController.SpawnEnabled = true;
	}
}
