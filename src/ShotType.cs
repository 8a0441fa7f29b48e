/// <summary>
/// Two shot kinds; Wrist is zero, so an unset ShotType reads as Wrist.
/// </summary>
public enum ShotType
{
	Wrist,
	Slap
}
