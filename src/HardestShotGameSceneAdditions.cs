/// <summary>
/// Scene set-up of the hardest shot bonus game: shots at the goal, the hardest goal counts.
/// </summary>
public class HardestShotGameSceneAdditions : GoalBonusGameSceneAdditions
{
	public const string HardestShotGameSceneLoadedNotification = "HardestShotGameSceneLoaded";

	protected override string NotificationName { get { return HardestShotGameSceneLoadedNotification; } }
}
