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

	/// <summary>
	/// Returns null and shows nothing when there is no opponent, so callers must handle a null
	/// view.
	/// </summary>
	public static DeclinedSpeedPlayPopupView Create(OnlineUser opponent, Action onCloseAction)
	{
		if (opponent == null)
			return null;

		DeclinedSpeedPlayPopupView view = ShowPopup<DeclinedSpeedPlayPopupView>();
		view.UpdateContent (opponent);
		// The callback is stored after the card is filled, and DoClose runs it at most once.
		view._onCloseAction = onCloseAction;
		return view;
	}

	public override void OnCreate()
	{
		// Any popup-wide close request closes this popup too.
		Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(() => 
		{ 
			Close (); 
		});
		base.OnCreate();
	}

	public override void OnDestroy()
	{
		// This lambda is a new delegate instance, so it does not match the one added in OnCreate
		// and the listener stays registered.
		Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(() => 
		{ 
			Close (); 
		});
		base.OnDestroy();
	}

	public void DoClose()
	{
		// Clearing the action after calling it keeps a second close from running it again.
		if (_onCloseAction != null)
		{
			_onCloseAction();
			_onCloseAction = null;
		}
	}
}
