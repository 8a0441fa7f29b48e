/// <summary>
/// The conferences a team plays in, as named by the season game.
/// </summary>
public static class Conference
{
	public const Team.PRITANEXConference East = Team.PRITANEXConference.East;
}
