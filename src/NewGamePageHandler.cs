/*
 * Button handlers for the new-game page. Each mode button disables all mode buttons and the
 * language toggle, asks NewGamePageView to start that mode, and re-enables them only when the view
 * returns false. The button list is filled in Start. The language toggle comes from
 * SetLanguageToggle and may be null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class NewGamePageHandler : BasePopupHandler 
{
	public Button SinglePlayerButton;
	public Button PlayWithFriendsButton;
	public Button RandomOpponentButton;
	public Button PassNPlayButton;
	public Button SpeedPlayButton;

	public UICoinsBalance UICoinsBalance;
	public UISwitchFreePaid UISwitchFreePaid;

	public RectTransform ButtonLangSelection;

	private List<Button> _buttons = new List<Button>();
	private Toggle _languageToggle;

	/// <summary>
	/// Buttons are gathered once here; before Start runs, SetButtonsInteractable can reach only the
	/// language toggle.
	/// </summary>
	void Start()
	{
		_buttons.Add(SinglePlayerButton);
		_buttons.Add(PlayWithFriendsButton);
		_buttons.Add(RandomOpponentButton);
		_buttons.Add(PassNPlayButton);
		_buttons.Add(SpeedPlayButton);

	}

	public void SetLanguageToggle(Toggle value)
	{
		_languageToggle = value;
	}

	public void OnSinglePlayer()
	{
		// Everything is disabled before the view is asked. A true result leaves it disabled, and
		// so does a View that isn't a NewGamePageView.
		SetButtonsInteractable (false);
		var view = View as NewGamePageView;
		if (view != null) 
		{
			if (!view.OnSinglePlayer ())
			{
				SetButtonsInteractable(true);
			}
		}
	}
	public void OnPlayWithFriends()
	{
		SetButtonsInteractable (false);
		var view = View as NewGamePageView;
		if (view != null) 
		{
			if (!view.OnPlayWithFriends ())
			{
				SetButtonsInteractable(true);
			}
		}
	}

	public void OnRandomMatch()
	{
		SetButtonsInteractable (false);
		var view = View as NewGamePageView;
		if (view != null) 
		{
			if (!view.OnRandomMatch ())
			{
				SetButtonsInteractable(true);
			}
		}
	}

	public void OnPassAndPlay()
	{
		SetButtonsInteractable (false);
		var view = View as NewGamePageView;
		if (view != null) 
		{
			if (!view.OnPassAndPlay ())
			{
				SetButtonsInteractable(true);
			}
		}
	}

	public void OnSpeedPlay()
	{
		SetButtonsInteractable (false);
		var view = View as NewGamePageView;
		if (view != null) 
		{
			if (!view.OnSpeedPlay ())
			{
				SetButtonsInteractable(true);
			}
		}
	}

	public void SetButtonsInteractable(bool interactible)
	{
		foreach (Button button in _buttons) {
			button.interactable = interactible;
		}
		// The toggle is optional; when it is null, only the mode buttons change.
		if (_languageToggle != null) {
			_languageToggle.interactable = interactible;
		}
	}

	public void OnHelpNoAdsForCoins()
	{
		var view = View as NewGamePageView;
		view.OnHelpNoAds ();
	}
}
