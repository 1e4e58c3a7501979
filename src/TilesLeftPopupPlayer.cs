/*
 * One opponent row in the tiles-left popup: Configure sets the shown name and message and draws
 * the avatar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Game;
using Game.Extensions;

public class TilesLeftPopupPlayer : MonoBehaviour
{
  [SerializeField]
  SquareAvatarInMainListScript _avatar;
  [SerializeField]
  LocalizableText _name;

  [SerializeField]
  Text _message;

  public void Configure(ScrabbleUser user, String name, String message)
  {
    _name.text = name;
    _message.text = message;

    var onlineUser = user as OnlineUser;
    if (onlineUser != null)
    {
      // Online users get a social avatar from their authenticator, display text and profile
      // picture; any other user gets a local avatar from the username.
      _avatar.UpdateSocialAvatar(onlineUser.User.SocialUser.Authenticator, user.AvatarDisplayText(name), user.PictureProfileURL);
    }
    else
    {
      _avatar.UpdateLocalAvatar(user.Username);
    }
  }

}
