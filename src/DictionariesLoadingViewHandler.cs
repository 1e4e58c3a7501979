/*
 * Scene-side handler for the dictionaries loading popup: it holds the references the view reads in
 * OnCreate and raises callbacks from the popup's buttons. The back key and outside clicks close
 * the popup only once State is Success or Fail. Before that, back suspends the application and
 * outside clicks are ignored. After the popup disappears, FinishAction runs two seconds later
 * through CoroutineCreator.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class DictionariesLoadingViewHandler : BasePopupHandler
{
	public System.Action FinishAction;
	public System.Action CancelAction;
	public System.Action ContinueDownloadAction;
	public System.Action ConfirmCancelDownloadAction;

	public GameObject PercentageObject;
	public GameObject DownloadProcessContainer;
	public GameObject ConfirmCancelProcessContainer;
	public GameObject ResultOkProcessContainer;
	public GameObject ResultFailureProcessContainer;
	public Text UpdatedDictictionariesList;

	private const float FINISH_ACTION_DELAY_SEC = 2f;

	private DictionariesLoadingPopupView DictsLoadingView
	{
		get { return View as DictionariesLoadingPopupView; }
	}

	public void OnBackPressed()
	{
		if (DictsLoadingView.State == DictionariesLoadingPopupView.EnumStates.Fail ||
			DictsLoadingView.State == DictionariesLoadingPopupView.EnumStates.Success)
		{
			Close();
		}
		else
		{
			GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
		}
	}

	public override void OnMisclick()
	{
		if (DictsLoadingView.State == DictionariesLoadingPopupView.EnumStates.Fail ||
			DictsLoadingView.State == DictionariesLoadingPopupView.EnumStates.Success)
		{
			base.OnMisclick();
		}
	}

	public void OnConfirmationClicked()
	{
		Close();
	}

	public override void Close() {
		// Unity's overloaded null check makes a handler whose object is already destroyed, as when
		// DelayClose's callback fires later, skip base.Close.
		if (this != null)
			base.Close ();
	}

	public void OnConfirmationCancelDownloadClicked()
	{
		// The popup closes before the confirm callback runs.
		Close();
		if (ConfirmCancelDownloadAction != null)
			ConfirmCancelDownloadAction();
	}

	public void OnContinueDownloadClicked()
	{
		DictsLoadingView.SwitchToDownloadProcessDialog();
		if (ContinueDownloadAction != null)
			ContinueDownloadAction();	
	}

	public void OnCancelClicked()
	{
		DictsLoadingView.SwitchToCancelDownloadConfirmationDialog();
		if (CancelAction != null)
			CancelAction();
	}

	public override void OnDisappear()
	{
		base.OnDisappear();

		if (FinishAction != null)
			CoroutineCreator.Instance.DelayAction(FinishAction, FINISH_ACTION_DELAY_SEC);
	}

	private void DelayClose(int timeInSeconds = 0)
	{
		// Zero or negative seconds close at once; ShowResultForSeconds(true, 3) shows the success
		// panel and closes three seconds later.
		if (timeInSeconds > 0)
		{
			CoroutineCreator.Instance.DelayAction(delegate
			{
				Close();
			}, timeInSeconds);
		}
		else
		{
			Close();
		}
	}

	public void ShowResultForSeconds(bool success, int seconds)
	{
		if (DictsLoadingView != null)
		{
			DictsLoadingView.ShowResult(success);
		}

		DelayClose(seconds);
	}
}
