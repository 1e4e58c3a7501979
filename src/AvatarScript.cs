/*
 * Shows a player avatar on a UI object that has "Letter" and "Image" children, using either a
 * named sprite from AvatarSpriteConfig or a picture downloaded through WebImageCache. UpdateAvatar
 * puts up a placeholder sprite and then requests the URL through a NetworkSpriteListener built
 * with this object as its handler. OnTextureUpdated is the handler method that receives the
 * texture: it wraps it in a sprite and clears the letter. OnDestroy removes the outstanding
 * requests for the current listener from the cache.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Network;

public class AvatarScript : MonoBehaviour, INetworkTextureUpdatedHandler<string>, ILoggable
{
	private const string _fbSocialIcon = "tokenFBFriendsList";
	private const string _originSocialIcon = "tokenOriginFriendsList";
	private const string _randomMeLeftIcon = "randomMeLeft";
	private const string _randomMeRightIcon = "randomMeRight";
	private const string _aiAvatarImage = "aiAvatar{0}";
	private const string _pnpAvatarImage = "pnpAvatar{0}";
	private const string _randomOpponentLeftIcon = "randomOpponentLeft";
	private const string _randomOpponentRightIcon = "randomOpponentRight";
	private NetworkSpriteListener<string> _networkSpriteListener;
	private string _letter = string.Empty;

	public string Letter
	{
		get
		{
			return _letter;
		}
		set
		{
			_letter = value;

			// The child is looked up on every set, and the label is hidden when the value is null
			// or empty, so clearing the letter also hides it.
			var letter = transform.Find("Letter").GetComponent<LocalizableText>();
			letter.text = _letter;
			letter.gameObject.SetActive(!string.IsNullOrEmpty(_letter));
		}
	}

	public Sprite Picture
	{
		get
		{
			var image = transform.Find("Image");
			if (image != null)
			{
				// The Image component is checked first, so when both components exist only the
				// Image's sprite is returned.
				var image_Image = image.GetComponent<Image>();
				if (image_Image != null)
				{
					return image_Image.sprite;
				}

				var image_BrideLioImage = image.GetComponent<BrideLioImage>();
				if (image_BrideLioImage != null)
				{
					return image_BrideLioImage.Sprite;
				}
			}

			return null;
		}
		// Writes to both an Image and a BrideLioImage if both exist on the "Image" child; a
		// missing child makes this a no-op.
		set
		{
			var image = transform.Find("Image");
			if (image != null)
			{
				var image_Image = image.GetComponent<Image>();
				if (image_Image != null)
				{
					image_Image.sprite = value;
				}

				var image_BrideLioImage = image.GetComponent<BrideLioImage>();
				if (image_BrideLioImage != null)
				{
					image_BrideLioImage.Sprite = value;
				}
			}
		}
	}

	public void OnDestroy()
	{
		if (Singleton<WebImageCache>.Instance != null)
		{
			Singleton<WebImageCache>.Instance.RemoveRequests(_networkSpriteListener);
		}
	}

	public void UpdateAvatar(string pictureProfileURL)
	{
		Letter = string.Empty;
		// The placeholder replaces any earlier picture at once. It stays if the URL is null or
		// empty, or if no texture ever arrives.
		Picture = AvatarSpriteConfig.GetSprite(_randomOpponentLeftIcon);

		if (!string.IsNullOrEmpty(pictureProfileURL))
		{
			// Each call replaces the listener field, so OnDestroy removes requests only for the
			// most recent listener.
			_networkSpriteListener = new NetworkSpriteListener<string>(this, gameObject.name);
			Singleton<WebImageCache>.Instance.RequestImage(pictureProfileURL, _networkSpriteListener);
		}
	}

	public void UpdateAvatarLocal(int localPlayerIndex, bool isAI = false)
	{
		// AI players always get "aiAvatar1". Human players with an index above zero get
		// "pnpAvatar" plus the index, so 2 gives "pnpAvatar2". An index of 0 or less with isAI
		// false leaves the letter and picture unchanged.
		if (isAI)
		{
			Letter = string.Empty;
			Picture = AvatarSpriteConfig.GetSprite(string.Format(_aiAvatarImage, 1));
		}
		else if (localPlayerIndex > 0)
		{
			Letter = string.Empty;
			Picture = AvatarSpriteConfig.GetSprite(string.Format(_pnpAvatarImage, localPlayerIndex));	
		}
	}

	public void OnTextureUpdated(string id, Texture2D texture)
	{
		try
		{
			// The sprite covers the whole texture with a centred pivot. Any exception, for example
			// a null texture failing on width, is logged and the old picture is kept. The letter
			// is cleared only when the assignment succeeds.
			Picture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			Letter = string.Empty;
		}
		catch (Exception)
		{
			if (this.IsLogEnabled())
			{
				this.Log("Can't create and assign sprite for " + id);
			}
		}
	}
}
