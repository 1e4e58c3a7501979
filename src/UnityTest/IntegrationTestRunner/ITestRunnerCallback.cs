/*
 * Callbacks that report an integration test run: its start and planned tests, each test's start
 * and finish, and the run's end or interruption.
 */
using System.Collections.Generic;

namespace UnityTest.IntegrationTestRunner
{
	public interface ITestRunnerCallback
	{
		void RunStarted(string platform, List<TestComponent> testsToRun);

		void RunFinished(List<TestResult> testResults);

		void AllScenesFinished();

		void TestStarted(TestResult test);

		void TestFinished(TestResult test);

		void TestRunInterrupted(List<ITestComponent> testsNotRun);
	}
}
