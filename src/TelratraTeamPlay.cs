/// <summary>
/// Schedule ID constants for the tournament schedule and the new schedule.
/// </summary>
public class TelratraTeamPlay
{
  public const long TournamentScheduleID = 1L;

  public const long NewScheduleID = 2L;
}
