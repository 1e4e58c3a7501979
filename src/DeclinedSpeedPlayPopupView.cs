/*
 * Shows a popup with the opponent's card and runs an action supplied by the caller when it closes.
 * Create returns null for a null opponent. Otherwise it shows the popup, fills the card through
 * the handler and stores the action. The popup also closes itself on the shared
 * close-available-popups signal. DoClose clears the action after running it, so the action runs at
 * most once.
 */
using System;
using Game;
using UnityEngine;
using cyteria.bellevo.framework;

public class DeclinedSpeedPlayPopupView : PopupView
{
	Action _onCloseAction;

	DeclinedSpeedPlayPopupHandler Handler { get { return ViewHandler as DeclinedSpeedPlayPopupHandler; } }
	public override string PrefabName { get { return "Popup/DeclinedSpeedPlayPopup"; } }

	void UpdateContent(OnlineUser opponent)
	{
		Handler.OpponentCard.UpdateCard(opponent.User);
	}

	public static DeclinedSpeedPlayPopupView Create(OnlineUser opponent, Action onCloseAction)
	{
		if (opponent == null)
			return null;

		DeclinedSpeedPlayPopupView view = ShowPopup<DeclinedSpeedPlayPopupView>();
		view.UpdateContent (opponent);
		view._onCloseAction = onCloseAction;
		return view;
	}

	public override void OnCreate()
	{
		Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);
		base.OnCreate();
	}

	public override void OnDestroy()
	{
		// The same method is removed here that was added in OnCreate, so the listener is unregistered.
		Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);
		base.OnDestroy();
	}

	private void OnCloseAvailablePopups()
	{
		Close ();
	}

	public void DoClose()
	{
		if (_onCloseAction != null)
		{
			_onCloseAction();
			_onCloseAction = null;
		}
	}
}
