/*
 * Shows one suggested friend as an avatar and a first-name label, and uses the object's own active
 * state to mark the slot as in use.
 */
using System;
using cyteria.bellevo.framework;
using Game.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class UISuggestedFriendsElement : MonoBehaviour 
{
    [SerializeField]
    private SquareAvatarInMainListScript _avatar;
    [SerializeField]
    private Text _labelName;
    [SerializeField]
    private GameObject _check;

    private const int NON_TRUNCATED_SYMBOLS_NUMBER = 5;

    public UISuggestedFriendsElement()
    {
    }

    public void Setup(string userName, string pictureProfileURL, Authenticator auth)
    {
        gameObject.SetActive(true);
        // The avatar receives the truncated name, while the label shows only the text before the
        // first space once the outer spaces are trimmed, so a truncated name of " Ann Lee" becomes
        // "Ann".
        userName = userName.TruncateAvatarDisplayText(NON_TRUNCATED_SYMBOLS_NUMBER);
        _avatar.UpdateSocialAvatar(auth, userName, pictureProfileURL);
        userName = userName.Trim(' ');
        _labelName.text = userName.Split(' ')[0];
    }

    public void Clean()
    {
        gameObject.SetActive(false);
    }

    public bool IsSetupDone { get { return gameObject.activeSelf; } }

    public void SetChecked(bool value)
    {
        _check.SetActive(value);
    }
}
