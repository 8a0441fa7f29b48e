/// <summary>
/// The period of an opponent that does not play it (the practice opponent): it stays at the
/// starting stats, a score of 0.
/// </summary>
public class DefaultPlayerPeriodInfo : PlayerPeriodInfo
{
}
