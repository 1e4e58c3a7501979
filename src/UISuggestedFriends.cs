/*
 * Fills a fixed set of friend slots and toggles a label for the empty state: AddFriend takes the
 * first inactive slot and hides the label, and Clean deactivates every slot and shows the label
 * again.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class UISuggestedFriends : MonoBehaviour 
{
    [SerializeField]
    private GameObject _labelNoFriends;
    [SerializeField]
    private List<UISuggestedFriendsElement> _elements;

    public UISuggestedFriends()
    {
    }

    public void AddFriend(Network.User friend)
    {
        _labelNoFriends.SetActive(false);
        // A slot counts as free while its GameObject is inactive, so hiding a slot through
        // SetActive also makes it available here.
        UISuggestedFriendsElement element = _elements.Find(e => { return !e.IsSetupDone; });
        if (element == null)
        {
			UnityEngine.Debug.LogWarning(this +" There are no empty friend containers");
            return;
        }
        element.Setup(friend.DisplayName, friend.ProfilePictureUrl, friend.SocialUser.Authenticator);
    }

    public void SetCheckState(int index, bool enable)
    {
        // Indexes at or beyond the slot count are ignored.
        if (index < _elements.Count)
        {
            _elements[index].SetChecked(enable);
        }
    }

    public void SetActive(int index, bool active)
    {
        if (index < _elements.Count)
        {
            _elements[index].gameObject.SetActive(active);
        }
    }

    public void Clean()
    {
        for(int i = 0;i<_elements.Count;i++)
        {
            _elements[i].Clean();
        }
        _labelNoFriends.SetActive(true);
    }
}
