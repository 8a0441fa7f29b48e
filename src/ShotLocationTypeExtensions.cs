/// <summary>
/// Maps a shot location style to its multiplier, 1 through 4; any other style falls back to 1.
/// </summary>
public static class ShotLocationTypeExtensions
{
	public static int GetMultiplier(this ShotLocationType type)
	{
		switch (type)
		{
		case ShotLocationType.X1:
			return 1;
		case ShotLocationType.X2:
			return 2;
		case ShotLocationType.X3:
			return 3;
		case ShotLocationType.X4:
			return 4;
		default:
			return 1;
		}
	}
}
