/// <summary>
/// Four shot location kinds, X1 to X4; X1 is zero and so the default.
/// </summary>
public enum ShotLocationType
{
	X1,
	X2,
	X3,
	X4
}
