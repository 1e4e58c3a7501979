/*
 * Fills an opponent card with an avatar and a display name, then resizes the card so it is exactly
 * as wide as the avatar plus the name.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class OpponentCardHandler : MonoBehaviour
{
    public LocalizableText NameText;
    public AvatarSquareScript Avatar;

    private float AvatarWidth
    {
        get
        {
            // Measured on the avatar's parent rect; with no avatar the name gets the whole width.
            if (Avatar != null)
                return (Avatar.transform.parent as RectTransform).rect.width;
            else
                return 0;
        }
    }

    private float ParentWidth
    {
        get
        {
            return (transform.parent as RectTransform).rect.width;
        }
    }

    private void UpdateName (string name)
    {
        // The name may use only the width left beside the avatar: a 300-wide parent with an
        // 80-wide avatar leaves 220.
        NameText.CroppingSizeValue = ParentWidth - AvatarWidth;
        NameText.CropTextBy = LocalizableText.CropBy.Value;
        NameText.text = name;
        (transform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, AvatarWidth + NameText.preferredWidth);
    }

    public void UpdateCard (Network.User friend)
    {
        Avatar.UpdateAvatar (friend.Username, friend.ProfilePictureUrl, friend.SocialUser.Authenticator, false, true);
        UpdateName (friend.DisplayName);
    }

    public void UpdateCard (string displayName)
    {
        Avatar.UpdateAvatar (displayName, null, Authenticator.ANONYMOUS, false, true);
        UpdateName (displayName);
    }
}
