/*
 * Shows a square avatar made of a picture, an optional social icon, and a fallback
 * UIAvatarScrabble tile that displays the user name. The tile is taken from the ResourceCache pool
 * and parented under _avatarPlaceholder. UpdateAvatar picks the icon from the authenticator, shows
 * the name tile for the first URL, and requests the image. OnTextureUpdated hides the tile once a
 * sprite is assigned. Every update first removes the previous listener's requests from
 * WebImageCache. OnDestroy cancels those requests and returns the pooled tile to the cache.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

using Network;

public class AvatarSquareScript : MonoBehaviour, INetworkTextureUpdatedHandler<string>, ILoggable
{
	[SerializeField]
	private UIAvatarScrabble _avatarScrabblePrefab = null;

	[SerializeField]
	private RectTransform _avatarPlaceholder = null;

	private const string _fbSocialIcon = "tokenFBFriendsList";
	private const string _originSocialIcon = "tokenOriginFriendsList";
	private const string _aiIcon = "aiAvatar";	

	private UIAvatarScrabble _avatarScrabble;

	private string _pictureProfileURL = null;

	private NetworkSpriteListener<string> _networkSpriteListener;

	public bool Right;
	private const string _pnpAvatarImage = "pnpAvatar{0}";
	private const string _aiAvatarImage = "aiAvatar{0}";

	public Sprite Picture
	{
		get
		{
			return getCurrentPictureSprite();
		}

		set 
		{
			// A BrandedImage on the "Image" child is preferred, and the plain Image on the same
			// child is the fallback.
			var image = transform.Find("Image").GetComponent<Widgets.BrandedImage>();
			
			if (image == null){
				transform.Find("Image").GetComponent<Image>().sprite = value;
			}
			else{
				image.Sprite = value;
			}
		}
	}

	private Sprite getCurrentPictureSprite()
	{
		Sprite result;

		var image = transform.Find("Image").GetComponent<Widgets.BrandedImage>();
			
		if (image == null){
			result = transform.Find("Image").GetComponent<Image>().sprite;
		}
		else{
			result = image.Sprite;
		}

		return result;
	}

	public Sprite SocialIcon
	{
		get
		{
			Sprite result = null;

			var iconTransform = transform.Find("SocialIcon");
			if (iconTransform != null)
			{
				result = iconTransform.GetComponent<Image>().sprite;
			}

			return result;
		}

		set
		{
			var iconTransform = transform.Find("SocialIcon");
			if (iconTransform != null)
			{
				var icon = iconTransform.GetComponent<Image>();
				icon.sprite = value;
				// Assigning null hides the icon object, which is how callers remove the icon.
				icon.gameObject.SetActive(value != null);
			}
		}
	}

	public bool IsRalrelia
	{
		get { return false; }
	}

	private RectTransform _rectTransform;

	public RectTransform RectTransform
	{
		get
		{
			if (_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}
    
	private void ReleaseResources()
	{
		// When ResourceCache no longer exists, the tile is not returned and the reference is kept.
		if(SingletonMonoBehaviour<ResourceCache>.Instance == null)
		{
			return;
		}
    
		if (_avatarScrabble != null)
		{
			SingletonMonoBehaviour<ResourceCache>.Instance.PutBack(_avatarScrabble.gameObject);
			_avatarScrabble = null;
		}
	}

	private void CancelPendingImageRequest()
	{
		if (_networkSpriteListener != null && Singleton<WebImageCache>.Instance != null)
		{
			Singleton<WebImageCache>.Instance.RemoveRequests(_networkSpriteListener);
			// Clearing the field makes repeated calls no-ops until a new request is made.
			_networkSpriteListener = null;
		}
	}

	private void HideAvatarScrabble()
	{
		if (_avatarScrabble != null)
		{
			_avatarScrabble.SetGameObjectActive(false);
		}
	}

	private UIAvatarScrabble GetAvatarScrabble()
	{
		if (_avatarScrabble == null)
		{
			_avatarScrabble = SingletonMonoBehaviour<ResourceCache>.Instance.GetFromCache(_avatarScrabblePrefab.gameObject).GetComponent<UIAvatarScrabble>();
		}

		// A pooled instance may arrive under another parent. It is reparented here and reset to
		// unit scale, zero local position and zero sizeDelta.
		if (_avatarScrabble.RectTransform.parent != _avatarPlaceholder)
		{
			_avatarScrabble.RectTransform.SetParent(_avatarPlaceholder);
			_avatarScrabble.RectTransform.localScale = Vector3.one;
			_avatarScrabble.RectTransform.localPosition = Vector3.zero;
			_avatarScrabble.RectTransform.sizeDelta = Vector2.zero;
		}

		return _avatarScrabble;
	}

	public void Reset()
	{
		// Forgetting the URL makes the next UpdateAvatar with a URL show the name tile again.
		_pictureProfileURL = null;
		HideAvatarScrabble();
	}

	public void UpdateAvatar(
		string userName, string pictureProfileURL,
		Authenticator auth, bool localPlayer = false, bool showIcon = true)
	{
		CancelPendingImageRequest();

		if (auth == Authenticator.FACEBOOK && showIcon)
		{
			SocialIcon = AvatarSpriteConfig.GetSprite(_fbSocialIcon);
		}
		else if (auth == Authenticator.ORIGIN && showIcon)
		{
			SocialIcon = AvatarSpriteConfig.GetSprite(_originSocialIcon);
		}
		else
		{
			SocialIcon = null;
		}

		if (!string.IsNullOrEmpty(pictureProfileURL))
		{
			// The name tile is added only when no URL is remembered. For example, a first call
			// with URL A adds the tile and records A. A later call with URL B only requests B and
			// leaves the recorded URL as A.
			if (string.IsNullOrEmpty(_pictureProfileURL))
			{
				AddAvatarScrabble(userName);
				_pictureProfileURL = pictureProfileURL;
			}

			_networkSpriteListener = new NetworkSpriteListener<string>(this, gameObject.name);
			Singleton<WebImageCache>.Instance.RequestImage(pictureProfileURL, _networkSpriteListener);
		}
		else
		{
			AddAvatarScrabble(userName);
		}
	}

	public void UpdateAvatarLocal(string userName)
	{
		CancelPendingImageRequest();
		SocialIcon = null;
		AddAvatarScrabble(userName);
	}

	public void UpdateAvatarAI(int index)
	{
		CancelPendingImageRequest();
		SocialIcon = null;
		// The key is built by concatenation, so index 2 gives "aiAvatar2", the same key that
		// AvatarSpriteConfig.GetAISprite(2) builds.
		Picture = AvatarSpriteConfig.GetSprite(_aiIcon + index.ToString());
	}

	public void OnTextureUpdated(string id, Texture2D texture)
	{
		bool assigned = true;
		try
		{
			Picture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		} 
		catch (Exception)
		{
			assigned = false;
			if (this.IsLogEnabled())
			{
				this.Log("Can't create and assign sprite for " + id);
			}
		}

		if (assigned)
		{
			// The name tile is hidden only after a sprite was assigned, so a failed conversion
			// leaves it visible.
			HideAvatarScrabble();
		}
	}

	private void AddAvatarScrabble(string userName)
	{
		var avatarScrabble = GetAvatarScrabble();
		avatarScrabble.SetName(userName);
		avatarScrabble.SetGameObjectActive(true);

		// Clearing the picture stops an earlier downloaded or AI sprite from staying next to the
		// name tile.
		Picture = null;
	}

	private void OnDestroy()
	{
		CancelPendingImageRequest();

		ReleaseResources();
	}

}
