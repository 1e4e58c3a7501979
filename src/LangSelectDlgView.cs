/*
 * Popup that lists the word lists and saves the chosen one. OnCreate adds one handler entry for
 * each WordsListDict value below 8, marks the current setting, and only then hooks OnLangSelected.
 * A pick is stored in GameSettings, saved, and passed to OnLangSelectionEnded when it is set.
 * GetShortDictName maps a dictionary type to a localization id.
 */
using System;
using Systems;
using Dictionary;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class LangSelectDlgView : PopupView
{

	public Action<Dictionary.WordsListDict> OnLangSelectionEnded;

	public override string PrefabName 
	{
		get {
			return "NewGame/LangSelectDialog";
		}
	}
	
	public override string ParentName 
	{
		get {
			return "NewGameDialog/Frame/Container/Dialog/ScrollArea/LangSelectBtn";
		}
	}
		
	private LangSelectDlgHandler Handler
	{
		get
		{
			return ViewHandler as LangSelectDlgHandler;
		}
	}

	public override void OnCreate()
	{
		// Walks the enum by integer increment from wordsListCollins up to 7, so the ids given to
		// the handler are these integers, and the handler's child order follows this loop.
		for (WordsListDict dictType = WordsListDict.wordsListCollins; (int)dictType < 8; dictType = (WordsListDict)((int)dictType+1))
		{
			DictType dict = Dictionary.Dictionary.GetDictionaryType(dictType);
			string dictName = GetShortDictName(dict);
			string longDictname = UIUtils.GetWordsListTitleLocString(dict);

			Sprite titleImage = DictionaryTitleImageConfig.GetTitleImage(dictType);
			Sprite flag = CountryFlagConfig.GetCountryFlag(dict);

			Handler.AddDictionaryChoice(flag, titleImage, dictName, longDictname, (int) dictType);
		}

		// The current list is marked before OnSelectAction is assigned, and SetSelected suppresses
		// the callback anyway, so opening the popup does not rewrite settings.
		Handler.SetSelected((int)GameSettings.Instance.WordsList);
		
		Handler.OnSelectAction = OnLangSelected;

		base.OnCreate();
	}

	public Toggle LanguageToggle { get { return Handler.ShowToggle; } }

	public override bool OnBackKey()
	{
		return false;
	}

	public void OnLangSelected(int dictionary)
	{
		WordsListDict dict = (WordsListDict)dictionary;
		GameSettings.Instance.WordsList = dict;

		GameSettings.Instance.SaveSettings(true);

		if (OnLangSelectionEnded != null)
		{
			OnLangSelectionEnded(dict);
		}
	}

	public static LangSelectDlgView Create(Action<WordsListDict> onLangSelectionEnded = null, BaseView parentView = null)
	{
		// The callback is assigned only when one is given; passing null leaves the field as it
		// was.
		LangSelectDlgView view = PopupView.ShowPopup<LangSelectDlgView>(parentView);
		if (onLangSelectionEnded != null)
		{
			view.OnLangSelectionEnded = onLangSelectionEnded;
		}
		
		return view;
	}

	public static string GetShortDictName(Dictionary.DictType dictType)
	{
		// An unmatched type logs an error and falls through to Localize with this initial id.
		string txtId = string.Empty;
		switch (dictType)
		{
			case DictType.dictEnglishTwl:
				txtId = "GSCNPP_TXT_WRDLST_TTL_TWL_STRID";
				break;
			case DictType.dictEnglishMerriamWebster:
				txtId = "GSCNPP_TXT_WRDLST_TTL_MW_STRID";
				break;
			case DictType.dictTypeFirst:
				txtId = "OPTNSPP_BTN_SLCTDCTNRY_CLLNS_STRID";
				break;
			case DictType.dictFrenchFirst:
				txtId = "GSCNPP_TXT_WRDLST_TTL_FWL_STRID";
				break;
			case DictType.dictSpanishFirst:
				txtId = "GSCNPP_TXT_WRDLST_TTL_SWL_STRID";
				break;
	
			case DictType.dictItalianFirst:
				txtId = "GSCNPP_TXT_WRDLST_TTL_IWL_STRID";
				break;
	
			case DictType.dictGermanFirst:
				txtId = "GSCNPP_TXT_WRDLST_TTL_GWL_STRID";
				break;
			case DictType.dictPortugueseFirst:
				txtId = "GSCNPP_TXT_WRDLST_TTL_PWL_STRID";
				break;
			default:
				Debug.LogError("Dictionary dlg view: invalid dict type");
				break;
		}
		
		return StringManager.Instance.Localize(txtId);
	}
}
