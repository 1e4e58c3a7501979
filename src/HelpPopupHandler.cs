/// <summary>
/// Handler for HelpPopupView prefab.
/// </summary>
public class HelpPopupHandler : BasePopupHandler
{
	/// <summary>
	/// Gets HelpView reference.
	/// </summary>
	public HelpPopupView HelpView { get { return View as HelpPopupView; } }

	/// <summary>
	/// Each public method here forwards a button press to the same-named method on HelpView, so the
	/// handler's View must be a HelpPopupView.
	/// </summary>
	public void OnReplayTutorialButtonPressed()
	{
		HelpView.OnReplayTutorialButtonPressed();
	}

	public void OnDictionaryButtonPressed()
	{
		HelpView.OnDictionaryButtonPressed();
	}

	public void OnRulesButtonPressed()
	{
		HelpView.OnRulesButtonPressed();
	}

	public void OnGameTypeButtonPressed()
	{
		HelpView.OnGameTypeButtonPressed();
	}

	/// <summary>
	/// The nudge, teacher and best-word topics each open one informational popup through the view.
	/// </summary>
	public void OnNudgeButtonPressed()
	{
		HelpView.OnNudgeButtonPressed();
	}

	public void OnTeacherButtonPressed()
	{
		HelpView.OnTeacherButtonPressed();
	}

	public void OnBestWordButtonPressed()
	{
		HelpView.OnBestWordButtonPressed();
	}

	public void OnGameSceneButtonPressed()
	{
		HelpView.OnGameSceneButtonPressed();
	}

	public void OnSpeedPlayButtonPressed()
	{
		HelpView.OnSpeedPlayButtonPressed();
	}
}
