/*
 * Pairs one texture with the holders that want it. UpdateHolders pushes the texture to all of
 * them, while failure and cancellation reach only holders implementing
 * IWebImageHolderWithFeedback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Network
{
public class WebImage
{
	public int HoldersCount
	{
		get
		{
			return this._holders.Count;
		}
	}

	/// <summary>
	/// The list allows duplicates: a holder added twice is notified twice, and each RemoveHolder
	/// call removes only one copy.
	/// </summary>
	public void AddHolder(IWebImageHolder holder)
	{
		this._holders.Add(holder);
	}

	public void RemoveHolder(IWebImageHolder holder)
	{
		this._holders.Remove(holder);
	}

	public void UpdateHolders()
	{
		foreach (IWebImageHolder webImageHolder in this._holders)
		{
			webImageHolder.TextureUpdated(this._texture);
		}
	}

	public void SendOnRequestFailedToHoldersIfNeeded()
	{
		foreach (IWebImageHolder webImageHolder in this._holders)
		{
			IWebImageHolderWithFeedback webImageHolderWithFeedback = webImageHolder as IWebImageHolderWithFeedback;
			if (webImageHolderWithFeedback != null)
			{
				webImageHolderWithFeedback.OnRequestFailed();
			}
		}
	}

	public void SendOnRequestCancelledToHoldersIfNeeded()
	{
		foreach (IWebImageHolder webImageHolder in this._holders)
		{
			IWebImageHolderWithFeedback webImageHolderWithFeedback = webImageHolder as IWebImageHolderWithFeedback;
			if (webImageHolderWithFeedback != null)
			{
				webImageHolderWithFeedback.OnRequestCancelled();
			}
		}
	}

	public Texture2D Texture
	{
		get
		{
			return this._texture;
		}
		set
		{
			this._texture = value;
		}
	}

	private Texture2D _texture;

	private List<IWebImageHolder> _holders = new List<IWebImageHolder>();
}
}
