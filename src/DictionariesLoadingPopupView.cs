/*
 * Popup for dictionary download progress, loaded from the prefab named in PrefabName. OnCreate
 * takes the percentage label, the updated-list text and four panel containers from the attached
 * DictionariesLoadingViewHandler, so the handler must have them assigned, then opens the download
 * panel. Each switch method and ShowResult sets State and activates exactly one of the four
 * containers. The handler reads State to decide what the back key and outside clicks do.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class DictionariesLoadingPopupView : ResizablePopupView
{
	/// <summary>
	/// Canceled is set as soon as the cancel confirmation panel opens, before the user confirms;
	/// continuing the download sets it back to InProgress.
	/// </summary>
	public enum EnumStates { InProgress, Success, Fail, Canceled }
	public EnumStates State { get; private set; }

	private LocalizableText _percentageText;
	private GameObject _downloadProcessContainer;
	private GameObject _confirmCancelProcessContainer;
	private GameObject _resultOkProcessContainer;
	private GameObject _resultFailureProcessContainer;
	private Text _updatedDictionariesDist;


	public override string PrefabName
	{
		get { return "Loading/DictionariesLoadingPopup"; }
	}

	public DictionariesLoadingViewHandler DictionariesLoadingPopupHandler
	{
		get { return ViewHandler as DictionariesLoadingViewHandler; }
	}

	public override void OnCreate()
	{
		base.OnCreate();

		GameObject percentage = DictionariesLoadingPopupHandler.PercentageObject;
		_percentageText = percentage.GetComponent<LocalizableText>();

		_downloadProcessContainer = DictionariesLoadingPopupHandler.DownloadProcessContainer;
		_confirmCancelProcessContainer = DictionariesLoadingPopupHandler.ConfirmCancelProcessContainer;
		_resultOkProcessContainer = DictionariesLoadingPopupHandler.ResultOkProcessContainer;
		_resultFailureProcessContainer = DictionariesLoadingPopupHandler.ResultFailureProcessContainer;
		_updatedDictionariesDist = DictionariesLoadingPopupHandler.UpdatedDictictionariesList;

		SwitchToDownloadProcessDialog();
	}

	public static DictionariesLoadingPopupView Create()
	{
		var popupView = PopupView.ShowPopup<DictionariesLoadingPopupView>();
		return popupView;
	}
	/// <summary>
	/// The back key is passed to the handler, which closes the popup or suspends the application
	/// depending on State.
	/// </summary>
	public override bool OnBackKey()
	{
		DictionariesLoadingPopupHandler.OnBackPressed();
		return true;
	}

	public void SetDownloadProgress(int percentage)
	{
		// Example: 42 shows as "42%"; the value is not clamped to 0–100.
		_percentageText.text = percentage + "%";
	}

	public void SetUpdatedDicts(List<string> updatedDicts)
	{
		_updatedDictionariesDist.text = string.Empty;
		// Each name is followed by a newline, so three names give three lines and a trailing
		// newline; an empty list leaves the text empty.
		foreach (string dict in updatedDicts)
			_updatedDictionariesDist.text += dict + "\n";
	}

	public void SwitchToDownloadProcessDialog()
	{
		State = EnumStates.InProgress;

		_downloadProcessContainer.SetActive(true);
		_confirmCancelProcessContainer.SetActive(false);
		_resultOkProcessContainer.SetActive(false);
		_resultFailureProcessContainer.SetActive(false);
	}

	public void SwitchToCancelDownloadConfirmationDialog()
	{
		State = EnumStates.Canceled;

		_confirmCancelProcessContainer.SetActive(true);
		_downloadProcessContainer.SetActive(false);
		_resultOkProcessContainer.SetActive(false);
		_resultFailureProcessContainer.SetActive(false);
	}

	public void ShowResult(bool success)
	{
		State = success ? EnumStates.Success : EnumStates.Fail;
		
		_downloadProcessContainer.SetActive(false);
		_confirmCancelProcessContainer.SetActive(false);
		_resultOkProcessContainer.SetActive(success);
		_resultFailureProcessContainer.SetActive(!success);
	}
}
