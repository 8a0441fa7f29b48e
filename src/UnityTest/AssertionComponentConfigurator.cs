/*
 * Lets a caller set an AssertionComponent's frame- and time-based check schedule through
 * write-only properties and read the component.
 */
using UnityEngine;

namespace UnityTest
{
	public interface AssertionComponentConfigurator
	{
		int UpdateCheckStartOnFrame { set; }
		int UpdateCheckRepeatFrequency { set; }
		bool UpdateCheckRepeat { set; }
		float TimeCheckStartAfter { set; }
		float TimeCheckRepeatFrequency { set; }
		bool TimeCheckRepeat { set; }

		AssertionComponent Component { get; }
	}
}
