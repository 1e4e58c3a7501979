/*
 * Draws a letter-tile avatar for a user name and can be returned to the shared ResourceCache pool
 * for reuse. SetName picks the letter and the sprite, and Reset blanks the avatar by passing an
 * empty name.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Extensions;

public class UIAvatarScrabble : MonoBehaviour, IResourceCacheElement
{
  [SerializeField]
  Widgets.AvatarPainter _avatarPainter;

  char _letter;

  RectTransform _rectTransform;
  public RectTransform RectTransform
  {
    get
    {
      if(_rectTransform == null)
      {
        // Looked up once on first access and cached after that.
        _rectTransform = GetComponent<RectTransform>();
      }

      return _rectTransform;
    }
  }
  
  public void SetName(string userName)
  {
    if (string.IsNullOrEmpty(userName))
    {
      _letter = ' ';
    } 
    else
    {
      // Spaces are stripped first so a name like " Ann" still yields A; a name of only spaces
      // gives the blank letter.
      string letters = StringManager.Instance.Localize(userName, true).Replace(" ", string.Empty);
      _letter = letters.Length == 0 ? ' ' : char.ToUpper(letters[0]);
    }

    // The letter picks the tile sprite, while the custom sprite is chosen from the raw user name
    // rather than the localized one.
    _avatarPainter.TileId = Utils.LetterDefines.GetLetterSpriteIndex(_letter);
    _avatarPainter.Sprite = UserExtensions.GetUserCustomAvatarSpriteByText(userName);
  }

  public void Reset()
  {
    SetName(string.Empty);
  }

  public void Release() 
  {
    // Returns this object to the pool rather than destroying it.
    SingletonMonoBehaviour<ResourceCache>.Instance.PutBack(gameObject);
  }
}
