using UnityTest;

/// <summary>
/// A NUnit or UnitTest result abstraction. It allows the JSON client to parse the test results.
///
/// NUnit documentation: http://nunit.org/docs/2.5/xmlOutput.html
/// </summary>
public interface ITestResult
{
	/// <summary>
	/// The outcome is exposed three ways: ResultState plus the separate IsSuccess and IsIgnored
	/// flags.
	/// </summary>
	TestResultState ResultState { get; }
	string          Message     { get; }
	string          Logs        { get; }
	bool            Executed    { get; }
	string          Name        { get; }
	string          FullName    { get; }
	string          Id          { get; }
	bool            IsSuccess   { get; }
	/// <summary>
	/// Duration is a double with no unit fixed by this interface.
	/// </summary>
	double          Duration    { get; }
	string          StackTrace  { get; }
	bool            IsIgnored   { get; }
}
