//
//  The singleton class which cached friends information.
// 
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Linq;
namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Caches friends from Origin and Facebook in three collections: _friends holds friends added
    /// through the CreateOrUpdate methods, _invitableFacebookFriends holds invitable Facebook
    /// friends, and _friendsHashMap lets GetFriendByApplicationID look friends up by key.
    /// </summary>
    internal class FriendListSingleton : ILoggable
    {
        #region private member fields

        private static FriendListSingleton _instance;

        private List<NimbleUserInfo> _friends = new List<NimbleUserInfo>();
        private List<NimbleUserInfo> _invitableFacebookFriends = new List<NimbleUserInfo>();
        /// <summary>
        /// Keys come from two places: ApplicationID values merged in by UpdateFriendsHashMap, and
        /// Facebook user ids for invitable friends added directly.
        /// </summary>
        private Dictionary<string, NimbleUserInfo> _friendsHashMap = new Dictionary<string, NimbleUserInfo>();

        #endregion

        #region Constructor

        private FriendListSingleton()
        {
        }

        #endregion

        #region public accessors
        // Singleton.
        public static FriendListSingleton Instance
        {
            get
            {
                // The instance is created on the first read of Instance and reused after that.
                if (_instance == null)
                {
                    _instance = new FriendListSingleton();
                }
                return _instance;
            }
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("====================Friends List======================\n");

            // Only friends with HasApp true are printed.
            foreach (var friend in _friends.Where(x => x.HasApp == true).ToList())
            {
                sb.Append(friend.ToString());
                sb.Append("---------------------------------------\n");
            }

            return sb.ToString();
        }
        internal void CreateOrUpdateOriginFriend(string nucleusID, string displayName)
        {

            // Searches the map values one by one. A new Origin friend goes only into _friends and
            // reaches the map later, through SetSynergyIds and UpdateFriendsHashMap.
            var user = _friendsHashMap.FirstOrDefault(x => x.Value.Authenticator == Authenticator.ORIGIN && x.Value.NucleusID.Equals(nucleusID));
            if (user.Value != null)
            {
                ((NimbleUserInfoOrigin)_friendsHashMap[user.Value.UserID]).UpdateFriendInfo(nucleusID, displayName);

            }
            else
            {
                _friends.Add(new NimbleUserInfoOrigin(nucleusID, displayName));
            }
        }

        internal void CreateOrUpdateFacebookFriend(string userID, string displayName, string imageURL)
        {
            // An existing Facebook friend is found by userID as a map key. A new one is added only
            // to _friends.
            if (_friendsHashMap.ContainsKey(userID))
            {
                ((NimbleUserInfoFacebook)_friendsHashMap[userID]).UpdateFacebookFriendInfo(displayName, imageURL);
            }
            else
            {
                _friends.Add(new NimbleUserInfoFacebook(userID, displayName, imageURL));
            }
        }
        internal void CreateOrUpdateInvitableFacebookFriend(string userID, string displayName, string imageURL)
        {

            if (_friendsHashMap.ContainsKey(userID))
            {
                ((NimbleUserInfoFacebook)_friendsHashMap[userID]).UpdateFacebookFriendInfo(displayName, imageURL);
            }
            else
            {
                // If userID is not a key, an existing Facebook entry with the same display name
                // and picture URL counts as a duplicate, and nothing is added.
                var user = _friendsHashMap.FirstOrDefault(x => x.Value.Authenticator == Authenticator.FACEBOOK && x.Value.DisplayName == displayName && x.Value.ProfilePictureUrl == imageURL);
                if (user.Value != null)
                {
                    return;
                }
                var friend = new NimbleUserInfoFacebook(userID, displayName, imageURL);
                // Invitable friends skip _friends and go straight into the map, keyed by userID,
                // and into the invitable list. The ContainsKey check above keeps Add from throwing
                // on a duplicate key.
                _friendsHashMap.Add(userID, friend);
                _invitableFacebookFriends.Add(friend);
            }
        }

        internal void ClearFacebookInvitableFriends()
        {
            _invitableFacebookFriends.Clear();
        }

        internal void ClearFriends(Authenticator auth)
        {
            // Rebuilds the map without any entries for this authenticator.
            _friendsHashMap = _friendsHashMap.Where(x => !(x.Value.Authenticator == auth)).ToDictionary(x => x.Key, x => x.Value);

            _friends.RemoveAll(x => x.Authenticator == auth);
            if (auth == Authenticator.FACEBOOK)
            {
                ClearFacebookInvitableFriends();
            }
        }

        internal List<NimbleUserInfo> GetFriends(Authenticator authenticator, bool hasApp = true)
        {
            // Returns a new filtered list. Passing hasApp false returns the friends without the
            // app instead.
            return _friends.Where(x => x.Authenticator == authenticator && x.HasApp == hasApp).ToList();
        }
        internal List<NimbleUserInfo> GetInvitableFriends(Authenticator authenticator)
        {
            if (authenticator == Authenticator.FACEBOOK)
            {
                // Returns the cached list itself, not a copy. Any other authenticator gets a new
                // empty list.
                return _invitableFacebookFriends;
            }
            return new List<NimbleUserInfo>();
        }
        internal string[] GetNucleusIds(Authenticator authenticator)
        {
            // Friends with a null or empty NucleusID are left out.
            return _friends.Where(x => x.Authenticator == authenticator && !string.IsNullOrEmpty(x.NucleusID)).Select(x => x.NucleusID).ToArray();
        }
        internal void SetSynergyIds(Authenticator authenticator, Dictionary<string, string> ids)
        {
            _friends.Where(x => x.Authenticator == authenticator).ToList().ForEach(x =>
            {

                // For example, with ids {"n1":"a1"}, friend n1 gets ApplicationID and UserID "a1",
                // while friend n2 gets "" for both.
                x.ApplicationID = (ids.ContainsKey(x.NucleusID)) ? ids[x.NucleusID] : string.Empty;
                x.UserID = x.ApplicationID;
            });
        }
        internal void CleanUpCached(Authenticator auth, HashSet<string> ids)
        {
            if (auth == Authenticator.FACEBOOK)
            {
                // Facebook friends are matched by UserID and Origin friends by NucleusID. The pass
                // below matches map entries the same way.
                _friends.RemoveAll(x => x.Authenticator == auth && !ids.Contains(x.UserID));
            }
            else if (auth == Authenticator.ORIGIN)
            {
                // if the nucleus ids aren't included in the hashset.
                _friends.RemoveAll(x => x.Authenticator == auth && !ids.Contains(x.NucleusID));
            }

            // Walks a snapshot of the map, so entries can be removed from the live dictionary
            // during the loop.
            var newDictionary = _friendsHashMap.ToList();
            for (var i = 0; i < newDictionary.Count; i++)
            {
                var info = newDictionary[i];

                // Origin entries are kept when their NucleusID is in ids. Entries for other
                // authenticators are kept when their map key is in ids. Entries for a different
                // authenticator are never removed.
                if (auth == info.Value.Authenticator && !ids.Contains(auth == Authenticator.ORIGIN ? info.Value.NucleusID : info.Key))
                {
                    _friendsHashMap.Remove(info.Key);
                }
            }
        }

        // call after CreateOrUpdate and SetSynergyIds.
        internal void UpdateFriendsHashMap()
        {
            // Only friends that received an ApplicationID are merged. Two friends with the same
            // ApplicationID would make ToDictionary throw.
            var newFriends = _friends.Where(x => !string.IsNullOrEmpty(x.ApplicationID)).ToDictionary(key => key.ApplicationID, value => value);
            if (newFriends.Count > 0)
            {
                // Existing entries come first in Concat, so on a shared key First keeps the old
                // entry. For example, map "a1"→old plus new "a1"→new keeps old.
                _friendsHashMap = _friendsHashMap.Concat(newFriends).GroupBy(x => x.Key).ToDictionary(
                                     x => x.Key, x => x.First().Value);
            }
            if (LogExtensions.IsLogEnabled(this))
            {
                this.Log("hashmap count=" + _friendsHashMap.Count.ToString(), LoggingCategory.Nimble);
            }
        }
        internal NimbleUserInfo GetFriendByApplicationID(string applicationID)
        {
            if (!string.IsNullOrEmpty(applicationID))
            {
                if (_friendsHashMap.ContainsKey(applicationID))
                {
                    return _friendsHashMap[applicationID];
                }
            }
            // An empty or unknown id never returns null. Instead it returns a new, uncached
            // anonymous entry whose UserID and ApplicationID both hold the argument.
            var info = new NimbleUserInfoClient(Authenticator.ANONYMOUS);
            info.UserID = applicationID;
            info.ApplicationID = applicationID;

            return info;
        }
    }
}
