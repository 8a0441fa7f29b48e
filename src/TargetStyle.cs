/*
 * Target kinds; Small is zero, so an unset TargetStyle field reads as Small.
 */
using UnityEngine;

public enum TargetStyle
{
	Small,
	Medium,
	Large,
	TimeAdd,
	TimeRemove,
	SmallNegative,
	MediumNegative,
	LargeNegative,
	WaterBottle,
	BasicCurrency,
	Shield
}
