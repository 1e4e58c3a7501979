/*
 * Unity-side handler for the friends list screen that forwards search edits, suggested-friend
 * presses and per-frame updates to its FriendsListView. It also keeps a two-step history of the
 * search text so that a canceled edit can put back earlier text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Game;

public class FriendsListHandler : BaseViewHandler
{
	public int MaximumSelectedFriends;
	public Image SearchImagePlaceholder;
	public InputField SearchField;
	public NetworkRefreshableScrollRect RefreshableScrollRect;
	public UISuggestedFriends UISuggestedFriends;
	public FastScrollContent ScrollContent;
	public RectTransform PullToUpdateTransform;
    public Widgets.AlphabetScroller AlphaScroller;

	private string _beforeTextChanged, _afterTextChanged;
	public float AutomaticScrollTime = 1f;

	private FriendsListView FriendsView { get { return View as FriendsListView; } }

	public void OnTextChanged(string text)
	{
		if (!SearchField.wasCanceled)
		{
			// _beforeTextChanged holds the latest text and _afterTextChanged the one before it;
			// canceled edits are left out of this history.
			_afterTextChanged = _beforeTextChanged;
			_beforeTextChanged = SearchField.text;
		}
		SearchImagePlaceholder.SetGameObjectActive(String.IsNullOrEmpty(text));
		FriendsView.OnTextChanged(text);
	}

	public void OnEndEdit(string text)
	{
		// On cancel the field gets back the text from one change before the latest, then both
		// slots are reset to the final text so the next edit starts fresh.
		if (SearchField.wasCanceled)
			SearchField.text = _afterTextChanged;
		_afterTextChanged = _beforeTextChanged = SearchField.text;
	}

	public void OnSuggestedPressed(int idx)
	{
		FriendsView.OnSuggestedPressed(idx);
	}

	/// <summary>
	/// Runs every frame and only forwards the update to the view.
	/// </summary>
	protected void Update()
	{
		// A closed view is destroyed only at the end of the frame; until then it has no view.
		if (FriendsView != null)
			FriendsView.Update();
	}

	public void OnStartTextEdit()
	{
		MoveTextEndDelayed(SearchField);
	}
}
