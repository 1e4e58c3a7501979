/*
 * Shows a user's name and avatar picture in a list cell, either from a profile picture fetched by
 * URL through the shared WebImageCache or from a sprite built from the name. Both update methods
 * first cancel requests held by the current listener, so the same cell can be reused for another
 * user. When a download finishes, OnTextureUpdated turns the texture into the avatar sprite.
 * OnDestroy cancels outstanding requests so the cache no longer calls back into a destroyed cell.
 */
using cyteria.bellevo.framework;
using Network;
using UnityEngine;
using UnityEngine.UI;

public class SquareAvatarInMainListScript : MonoBehaviour, INetworkTextureUpdatedHandler<string>, ILoggable
{
	[SerializeField] public Widgets.AvatarPainter Avatar = null;
	[SerializeField] public Image SocialIcon = null;

	private const string _fbIcon = "tokenFBFriendsList";
	private const string _originIcon = "tokenOriginFriendsList";

	private NetworkSpriteListener<string> _networkSpriteListener;

	private RectTransform _rectTransform;
	/// <summary>
	/// Looked up on first access and cached after that.
	/// </summary>
	public RectTransform RectTransform {
		get {
			if (_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}

	public void UpdateSocialAvatar(Authenticator authenticator, string userName, string pictureProfileURL)
	{
		Avatar.SetName(userName);

		// set icon if exist
		UpdateSocialIcon(authenticator);

		//  remove requests
		Singleton<WebImageCache>.Instance.RemoveRequests(_networkSpriteListener);

		// change sprite to default
		Avatar.Sprite = null;

		// With a null or empty URL, no request is made and the avatar keeps the cleared default
		// sprite.
		if (!string.IsNullOrEmpty(pictureProfileURL))
		{
			//  создаем листнер
			_networkSpriteListener = new NetworkSpriteListener<string>(this, gameObject.name);

			//  запрашиваем картинку по ссылке
			Singleton<WebImageCache>.Instance.RequestImage(pictureProfileURL, _networkSpriteListener);
		}
	}

	public void UpdateLocalAvatar(string userName)
	{
		Avatar.SetName(userName);

		//  remove requests
		Singleton<WebImageCache>.Instance.RemoveRequests(_networkSpriteListener);

		if (SocialIcon != null)
		{
			SocialIcon.SetGameObjectActive(false);
		}

		// The sprite is chosen from the user name text, and the social icon stays hidden because
		// local users have no provider.
		Avatar.Sprite = Game.Extensions.UserExtensions.GetUserCustomAvatarSpriteByText(userName);
	}

	/// <summary>
	/// Wraps the whole texture in a sprite with a centred pivot. If this fails, for example on a
	/// null texture, the avatar keeps its current sprite and the failure is only logged when
	/// logging is enabled.
	/// </summary>
	public void OnTextureUpdated(string id, Texture2D texture)
	{
		try
		{
			Avatar.Sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		catch (System.Exception)
		{
			if (this.IsLogEnabled())
			{
				this.Log("Can't create and assign sprite for " + id);
			}
		}
	}

	private void UpdateSocialIcon(Authenticator authenticator)
	{
		if (SocialIcon != null)
		{
			// Only these two providers get an icon; any other authenticator hides it.
			if (authenticator == Authenticator.FACEBOOK || authenticator == Authenticator.ORIGIN)
			{
				SocialIcon.SetGameObjectActive(true);

				SocialIcon.sprite = AvatarSpriteConfig.GetSprite(authenticator == Authenticator.FACEBOOK ? _fbIcon : _originIcon);
			}
			else
			{
				SocialIcon.SetGameObjectActive(false);
			}
		}
	}

	void OnDestroy()
	{
		// The cache singleton can be gone during shutdown, so it is checked before cancelling.
		if (Singleton<WebImageCache>.Instance != null)
		{
			Singleton<WebImageCache>.Instance.RemoveRequests(_networkSpriteListener);
		}
	}
}
