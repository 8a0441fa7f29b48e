/// <summary>
/// Scene set-up of the bullseye bonus game: a goal scores by where in the goal it went in, as the
/// puck analyzer reports it.
/// </summary>
public class BullseyeGameSceneAdditions : GoalBonusGameSceneAdditions
{
	public const string BullseyeGameSceneLoadedNotification = "BullseyeGameSceneLoaded";

	protected override string NotificationName { get { return BullseyeGameSceneLoadedNotification; } }
}
