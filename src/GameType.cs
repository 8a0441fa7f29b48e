/*
 * Game modes with explicit numbers 0 to 10, which keep each mode's integer stable even if members
 * are reordered.
 */
using UnityEngine;

public enum GameType
{
	Season = 0,
	Tutorial = 1,
	DailySmash = 2,
	Versus = 3,
	HardestShot = 4,
	Onslaught = 5,
	Siege = 6,
	BottleBash = 7,
	SharpShot = 8,
	Bullseye = 9,
	IceBlockSmash = 10
}
