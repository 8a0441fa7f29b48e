/// <summary>
/// Describes where a shot was taken, with two defender positions and a location style, and clamps
/// scoring multipliers to 1..5.
/// </summary>
[System.Serializable]
public struct ShotLocation
{
	public const int MinMultiplier = 1;

	public const int MaxMultiplier = 5;

	public SerializableVector2 Location;

	public SerializableVector2 DefenderA;

	public SerializableVector2 DefenderB;

	public ShotLocationType Style;

	public static int ClampMultiplier(int multiplier)
	{
		return UnityEngine.Mathf.Clamp(multiplier, MinMultiplier, MaxMultiplier);
	}
}
