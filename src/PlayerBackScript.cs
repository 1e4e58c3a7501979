/*
 * Drives one player's card in the game's players area: name, score, avatar and active highlight.
 * Property setters store the value and push it straight into whichever text widgets are assigned.
 * Cards are pooled: Reset clears score, name and button listeners for reuse, and Release returns
 * the GameObject to ResourceCache. UpdateAvatar picks a social avatar for online users, the
 * logged-in account's avatar for a local player outside pass-and-play, and otherwise a local
 * avatar built from DisplayName.
 */
using UnityEngine;
using Widgets;
using cyteria.bellevo.framework;
using Utils;
using Game;
using Game.Extensions;
using UnityEngine.UI;

public class PlayerBackScript : MonoBehaviour, IResourceCacheElement
{
    const float _inactiveAlpha = 1.0f;
    bool _isActiveUser;
    private int _userScore;
    
    /// <summary>
    /// Index into the match data's player list, used to map this card to a player.
    /// </summary>
    public int PlayerIndex { get; set; }
    public bool IsLocal { get; set; }

    public LocalizableText Name;
    public LocalizableText Name2;
    public LocalizableText Score;
    public SquareAvatarInMainListScript Avatar;
    public GameObject AvatarPlaceholder;
    
    public RectTransform InfoArea;
    public bool Right;
    public int InfoOffset;

    private BrandedButton _brandedButton;
    /// <summary>
    /// Looked up once on first access and cached.
    /// </summary>
    public BrandedButton BrandedButton
    {
        get
        {
            if (_brandedButton == null)
            {
                _brandedButton = GetComponent<BrandedButton>();
            }
            return _brandedButton;
        }
    }

    private string _displayName = string.Empty;

    private bool _drawAvatars = true;
    /// <summary>
    /// The setter does nothing when the value is unchanged or there is no placeholder, so in that
    /// case _drawAvatars keeps its old value.
    /// </summary>
    public bool DrawAvatars
    {
        get
        {
            return _drawAvatars;
        }
        set
        {
            if (value == _drawAvatars || AvatarPlaceholder == null)
                return;
            AvatarPlaceholder.SetActive(value);
            _drawAvatars = value;
        }
    }

    public bool IsActiveUser
    {
        get { return _isActiveUser; }
        // The update runs on every assignment, even when the value is unchanged.
        set
        {
            _isActiveUser = value;
            OnActiveUserUpdate(_isActiveUser);
        }
    }

    public string DisplayName
    {
        get { return _displayName; }
        set
        {
            _displayName = value;
            if (Name != null)
            {
                Name.text = _displayName;
            }
            if (Name2 != null)
            {
                Name2.text = _displayName;
            }
        }
    }

    public int UserScore
    {
        get { return _userScore; }
        set
        {
            _userScore = value;
            if (Score != null)
                Score.text = _userScore.ToString();
        }
    }

	/// <summary>
	/// Reads DisplayName, so the name should be set before this is called. Example: a local player
	/// in pass-and-play always gets a local avatar drawn from DisplayName.
	/// </summary>
	public void UpdateAvatar(Game.ScrabbleUser user, MatchMode matchMode)
	{
        if (Avatar == null)
            return;

        var onlineUser = user as OnlineUser;
	    if (onlineUser != null)
	    {
            Avatar.UpdateSocialAvatar(onlineUser.User.SocialUser.Authenticator,
                user.AvatarDisplayText(DisplayName), user.PictureProfileURL);
		}
		else
		{
			Network.User loggedUser = null; 
			if (matchMode != MatchMode.gameModePassAndPlay
				&& IsLocal && Singleton<Network.NetworkClient>.Instance.HasLoggedInClient)
			{
				loggedUser = Singleton<Network.NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
			}
			if (loggedUser != null)
            {
			    // Facebook and Origin accounts show their username; any other logged-in account
			    // shows DisplayName.
			    string userName = loggedUser.IsFacebookUser || loggedUser.IsOriginUser ? loggedUser.Username : DisplayName;
                Avatar.UpdateSocialAvatar(loggedUser.SocialUser.Authenticator,
				    userName, loggedUser.ProfilePictureUrl);
			}
			else
			{
				Avatar.UpdateLocalAvatar(DisplayName);
			}
		}
	}

    public void Reset()
    {
        UserScore = 0;
        DisplayName = string.Empty;
            
        // Listeners are cleared so a pooled card does not keep handlers from its previous use.
        BrandedButton.OnClick.RemoveAllListeners();
    }

    public void Release()
    {
        ResourceCache.Instance.PutBack(gameObject);
    }

    /// <summary>
    /// Shows the child named Image only while active, then rewrites the alpha of every active child
    /// Graphic, keeping each one's RGB.
    /// </summary>
    void OnActiveUserUpdate(bool active)
    {
        var image = transform.Find("Image").gameObject;
        if (image != null)
            image.SetActive(active);
        foreach (Graphic graphic in transform.GetComponentsInChildren<Graphic>(false))
        {
            Color c = graphic.color;
            graphic.color = new Color(c.r, c.g, c.b, active ? _inactiveAlpha : _inactiveAlpha);
        }
    }
}
