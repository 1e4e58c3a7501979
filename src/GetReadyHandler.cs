/*
 * Scene-side handler for the get-ready popup that holds the content, masks, durations and avatar
 * transforms GetReadyView uses. Its public callbacks forward to that view, and the avatar-move and
 * flash coroutines run on this component.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class GetReadyHandler : BaseViewHandler 
{
	public GameObject GetReadyContent;
	public Mask GetReadyContentMask;
	public float MoveAvatarsDuration = 0.5f;
	public float AvatarFlashDuration = 0.5f;
	public GameObject MainMenuMask;

	public RectTransform[] Players;

	private GetReadyView GetReadyView
	{
		get
		{
			return View as GetReadyView;
		}
	}

	public void OnPresentationFinished()
	{
		this.GetReadyView.OnPresentationFinished ();
	}

	public void OnHideNamesFinished()
	{
		// All three animator flags are cleared and the animator is disabled before the move
		// coroutine starts, so the animator no longer drives the avatar transforms the coroutine
		// sets each frame.
		Animation.SetBool ("Start", false);
		Animation.SetBool ("Close", false);
		Animation.SetBool ("Wait", false);
		Animation.enabled = false;
		StartCoroutine (this.GetReadyView.MoveAvatarsToPlayerCards ());

	}

	public void OnGetReadyComplete()
	{
		if(this.GetReadyView != null)
		{
			this.GetReadyView.OnGetReadyComplete ();
		}
	}

	void OnApplicationFocus(bool focusStatus)
	{
		// When the application loses focus, the presentation skips straight to completion and the
		// popup closes.
		if (!focusStatus) 
		{
			OnGetReadyComplete();
		}
	}
}
