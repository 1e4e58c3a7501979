/*
 * Write-only settings that schedule an assertion component's checks by frame or by time, plus read
 * access to that component.
 */
using UnityEngine;

namespace UnityTest
{
	public interface IAssertionComponentConfigurator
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
