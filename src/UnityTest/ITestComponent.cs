/*
 * Declares what a test runner can ask of each test component: its object and name, grouping,
 * expected exceptions, timeout, and whether it is ignored or excluded.
 */
using System;
using UnityEngine;

namespace UnityTest
{
	/// <summary>
	/// Interface for all components of the UnitTest framework
	/// </summary>
	public interface ITestComponent : IComparable<ITestComponent>
	{
		GameObject gameObject { get; }

		String Name { get; }

		void EnableTest(bool enable);

		bool IsTestGroup();
		ITestComponent GetTestGroup();

		bool IsExceptionExpected(string exceptionType);
		bool ShouldSucceedOnException();
		double GetTimeout();
		bool IsIgnored();
		bool ShouldSucceedOnAssertions();
		bool IsExludedOnThisPlatform();
	}
}
