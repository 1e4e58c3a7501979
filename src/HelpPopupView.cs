/*
 * Each help topic button opens a popup dialog with a localized caption, body and OK button. The
 * replay-tutorial button instead restarts onboarding and closes both the options popup and this
 * one. OnCreate caches StringManager.Instance in _stringManager before base.OnCreate, and each
 * topic handler reads it, so they depend on OnCreate having run. Most bodies are one string; the
 * rules and teacher topics join several localized paragraphs with blank lines.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using System.Text;

/// <summary>
/// View for HelpPopupView prefab.
/// </summary>
public class HelpPopupView : ResizablePopupView
{
	/// <summary>
	/// Set only in OnCreate; null until then.
	/// </summary>
	private StringManager _stringManager; 

	/// <summary>
	/// Gets the name of the prefab.
	/// </summary>
	public override string PrefabName
	{
		get
		{
			return "MainMenu/HelpPopup";
		}
	}

	public override bool IsStatic
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Gets the handler for this view.
	/// </summary>
	public HelpPopupHandler Handler { get { return ViewHandler as HelpPopupHandler; } }

	public override void OnCreate()
	{
		_stringManager = StringManager.Instance;
		base.OnCreate();
	}

	/// <summary>
	/// Order: the tutorial restarts first, then an open options popup is closed if found, then this
	/// popup closes itself.
	/// </summary>
	public void OnReplayTutorialButtonPressed()
	{
		Game.OnboardingManager.Instance.RestartTutorial();
		BaseView optionsWindow = ViewManager.Instance.GetWindow("OptionsPopup");
		if(optionsWindow != null)
			optionsWindow.Close();
		Close();
	}

	public void OnDictionaryButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_WRDLST_TTL_STRID);
		string message = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_WRDLST_MSG_STRID);
		// Every topic popup uses the same localized OK label string.
		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}

	public void OnRulesButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_WHTIS_TTL_STRID);
		// The body joins 21 localized paragraphs, with a blank line after each but the last.
		var builder = new StringBuilder();
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_WHTIS_MSG_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_PLYNG_MSGFREE_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_PLYNG_MSG2_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_PLYNG_MSG3_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_TILES2_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_TILES1_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_TLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_FRTILES_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_FRNCHTLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_SPNTILES_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_SPNTLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_ITTILES_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_ITTLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_GERTILES_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_GERMNTLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_PORTILES_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_PORTLSDSTRBTN_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_BONUS_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_BONUS2_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_BINGO_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SCRNG_END_STRID));
		// Unlike most topics, the rules and game-type popups also call SetTextAlignement with
		// MiddleCenter after creation.
		PopupDlgView.Create(caption, builder.ToString(), _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false).SetTextAlignement(TextAnchor.MiddleCenter);
	}

	public void OnGameTypeButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_GMMDS_GSTYL_TTL_STRID);
		string message = _stringManager.Localize(StringConstants.HLP_TXT_GMMDS_GSTYL_MSG_STRID);
		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false).SetTextAlignement(TextAnchor.MiddleCenter);
	}

	public void OnNudgeButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_ATMTCNDGS_TTL_STRID);
		string message = _stringManager.Localize(StringConstants.HLP_TXT_ATMTCNDGS_MSG_STRID);
		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}

	public void OnTeacherButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_TCHR_TTL_STRID);

		// Two paragraphs joined by one blank line.
		var builder = new StringBuilder();
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_TCHR_MSG1_STRID)).Append("\n\n");
		builder.Append(_stringManager.Localize(StringConstants.HLP_TXT_TCHR_MSG2_STRID));

		PopupDlgView.Create(caption, builder.ToString(), _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}

	public void OnBestWordButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_BSTWRD_TTL_STRID);
		string message = _stringManager.Localize(StringConstants.HLP_TXT_BSTWRD_MSG_STRID);
		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}
	
	public void OnGameSceneButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_GSCN_TTL_STRID);
		string message = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_GSCN_MSG_STRID);
		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}

	public void OnSpeedPlayButtonPressed()
	{
		string caption = _stringManager.Localize(StringConstants.MENU_TMR_TITLE_STRID);
		// The empty initial value is always overwritten on the next statement.
		string message = string.Empty;

		message = _stringManager.Localize(StringConstants.HLP_TXT_GMPLY_SPEEDPLAY_MSG_STRID);

		PopupDlgView.Create(caption, message, _stringManager.Localize(StringConstants.LNCH_TXT_MNDTRYUPDT_OK_STRID), true, TextAnchor.MiddleCenter, false, false);
	}
}
