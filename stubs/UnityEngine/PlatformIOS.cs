// Stand-in for the Unity engine: UnityEngine.iOS, as far as src uses it (the repeat interval of a local
// notification). The Android build schedules nothing through it.
namespace UnityEngine.iOS
{
	public enum CalendarUnit
	{
		Era = 2,
		Year = 4,
		Month = 8,
		Day = 16,
		Hour = 32,
		Minute = 64,
		Second = 128,
		Week = 256,
		Weekday = 512,
		WeekdayOrdinal = 1024,
		Quarter = 2048
	}
}
