/// <summary>
/// Scene set-up of the bottle bash bonus game: water bottles stand on the goal, and a shot that
/// touches one counts (the puck analyzer reports it).
/// </summary>
public class BottleBashGameSceneAdditions : GoalBonusGameSceneAdditions
{
	public const string BottleBashGameSceneLoadedNotification = "BottleBashGameSceneLoaded";

	protected override string NotificationName { get { return BottleBashGameSceneLoadedNotification; } }
}
