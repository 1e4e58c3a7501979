/*
 * Holds one player's social identity (app and social ids, names, app ownership and a SocialInfo
 * record) and merges incoming NimbleUserInfo into it. UpdateSocialData compares each field through
 * UpdateValue, which sets Updated on any change, and posts UserInfoUpdated when something changed.
 * Anonymous users get a generated guest name and are queued in UserCache as pending. The
 * force-update methods can take a user off that queue and start coroutines that look up the
 * matching Facebook id on the server's /userlist endpoint, fetch the Facebook profile and feed it
 * back through UpdateSocialData. A static counter tracks running guest lookups for
 * CanScheduleUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using cyteria.bellevo.framework;
using Game;
using Game.Extensions;
using UnityEngine;
using Utils;

namespace Network
{
    public class SocialUser : ILoggable
    {
        /// <summary>
        /// Number of trailing characters of a guest's user id that are appended to the guest base
        /// name.
        /// </summary>
        private const int GUEST_NAME_LAST_X_NUMBERS = 4;
        /// <summary>
        /// Cap that CanScheduleUpdate checks against the count of running guest lookups.
        /// </summary>
        private const int NUMBER_OF_SIMULTANEOUS_UPDATES = 16;

        public SocialUser(){}

        private SocialInfo _socialData = new SocialInfo();
        public bool IsWaitingUser { get; set; }

        public string UserID { get; set; }
        public string SocialUserID { get; set; }

        public string MayhemUserID
        {
            // Never returns null: a missing id reads as an empty string.
            get { return _socialData.MayhemUserID == null ? string.Empty : _socialData.MayhemUserID; }
            set { _socialData.MayhemUserID = value; }
        }

        private string _userName;
        private string _displayName;
        public string Username
        {
            get
            {
                // Filled lazily from MayhemUserID the first time it is read with no name set, then
                // cached. With no MayhemUserID it stays null.
                if (_userName == null && !string.IsNullOrEmpty(MayhemUserID))
                    _userName = _userName.PatchEmptyPlayerName(0, MayhemUserID);
                return _userName;
            }
            set
            {
                // Null writes are ignored, so a name can be replaced but never cleared; a null
                // returned by UpdateValue ends here.
                if (value != null)
                {
                    _userName = value;
                }
            }
        }

        public string DisplayName
        {
            get
            {
                if (_displayName == null && !string.IsNullOrEmpty(MayhemUserID))
                    _displayName = _displayName.PatchEmptyPlayerName(0, MayhemUserID);
                return _displayName;
            }
            set
            {
                if (value != null)
                {
                    _displayName = value;
                }
            }
        }
        public bool HasScrabble { get; set; }
        
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// Applies only once, and only when a full name is known. It copies the full name into both
        /// the local names and the record names and returns true; later calls return false.
        /// </summary>
        public bool CheckAndTreatAsFriend()
        {
            if (_socialData.TreatedAsFriend || string.IsNullOrEmpty(_socialData.OriginalFullName))
            {
                return false;
            }
            _socialData.TreatedAsFriend = true;
            Username = DisplayName = _socialData.Username = _socialData.DisplayName = _socialData.OriginalFullName;
            return true;
        }


        public bool Updated { get; set; }
        public Authenticator Authenticator
        {
            get { return _socialData != null ? _socialData.Authenticator : Authenticator.NONE; }
        }

        public string ProfilePictureUrl
        {
            get { return _socialData != null ? _socialData.ProfilePictureUrl : string.Empty; }
        }

        public string NucleusID
        {
            get { return _socialData != null ? _socialData.NucleusID : string.Empty; }
        }
        
        public DateTime SignupTime
        {
            get { return _socialData.SignupTime; }
            set { _socialData.SignupTime = value; }
        }

        /// <summary>
        /// Whole days since signup, in local time. For example, 3 days 20 hours ago gives 3.
        /// </summary>
        public int SignupNBDays
        {
            get { return (DateTime.Now - SignupTime).Days; }
        }

        public TimeSpan LastActivity
        {
            get { return _socialData.LastActivity; }
            set { _socialData.LastActivity = value; }
        }

        public NimbleUserInfo SocialData
        {
            get { return _socialData; }
        }

        public void UpdateSocialData(NimbleUserInfo socialData)
        {
            if (socialData == null)
            {
                return;
            }

            // Snapshot of the flag before this merge, since UpdateValue below may set it.
            var alreadyUpdated = Updated;

            SocialUserID = UpdateValue(SocialUserID, socialData.UserID);
            // Guests get a name generated from their id instead of the incoming names, and are
            // queued in UserCache as pending.
            if (socialData.Authenticator == Authenticator.ANONYMOUS)
            {
                UpdateGuestName(socialData.UserID);
                Singleton<UserCache>.Instance.AddPendingSocialUser(this);
            }
            else
            {
                // Each name falls back to the other when empty: no Username but a DisplayName
                // gives both the display name. A null result is dropped by the setters.
                Username = UpdateValue(Username,
                    string.IsNullOrEmpty(socialData.Username) ? socialData.DisplayName : socialData.Username);
                DisplayName = UpdateValue(DisplayName,
                    string.IsNullOrEmpty(socialData.DisplayName) ? socialData.Username : socialData.DisplayName);
            }

            HasScrabble = UpdateValue(HasScrabble, socialData.HasApp);
            IsLoaded = UpdateValue(IsLoaded, true);

            // The record's own merge reports whether it changed anything, and that also counts as
            // an update.
            if (_socialData.Update(socialData))
            {
                Updated = true;
            }

            // Updated is not reset here, so after one change every later merge posts
            // UserInfoUpdated again until outside code clears the flag.
            if (Updated)
            {
                Singleton<GameSignals>.Instance.UserInfoUpdated.Post(MayhemUserID, SocialUserID);
            }
            else if (alreadyUpdated)
            {
                Updated = true;
            }
        }

        /// <summary>
        /// Shared across all users; it is raised and lowered only by
        /// TryToGetSocialUserInfoForGuest.
        /// </summary>
        private static int _runningUpdates = 0;

        public static bool CanScheduleUpdate()
        {
            return _runningUpdates < NUMBER_OF_SIMULTANEOUS_UPDATES;
        }
       

        public void ForceGuestIdentityIfNeeded()
        {
            // Runs when nothing has been loaded yet, or when a guest has no profile picture.
            if (!IsLoaded || (string.IsNullOrEmpty(ProfilePictureUrl) && _socialData.Authenticator == Authenticator.ANONYMOUS))
                ForceUpdateGuestIdentity();
        }

        private void ForceUpdateGuestIdentity()
        {
            // Merging an anonymous record first gives the user a guest name and queues it as
            // pending.
            var info = new NimbleUserInfoClient(Authenticator.ANONYMOUS);
            info.UserID = SocialUserID;
            info.HasApp = HasScrabble;
            UpdateSocialData(info);

            // With a Facebook login, the user is taken off the pending queue and a lookup of its
            // Facebook identity starts.
            if (GlobalContext.Get().GetInstance<INimbleManager>().IsLoggedIn(Authenticator.FACEBOOK) && MayhemUserID != null)
            {
                Singleton<UserCache>.Instance.RemovePendingSocialUser(this);
                CoroutineCreator.Instance.StartCoroutine( TryToGetSocialUserInfoForGuest());
            }
        }

        
        public void ForceUpdateIdentity()
        {
            if (GlobalContext.Get().GetInstance<INimbleManager>().IsLoggedIn(Authenticator.FACEBOOK) && MayhemUserID != null)
            {
                Singleton<UserCache>.Instance.RemovePendingSocialUser(this);
                // Passes false, so the fetched profile updates the picture and full name but
                // leaves the current names.
                CoroutineCreator.Instance.StartCoroutine( GetFacebookUserInfo(_socialData.FacebookID, false));
            }
        }

        public bool Invite()
        {
            // Only Facebook users with a known Facebook id can be invited; every other case
            // returns false. True means the request was sent, and its result arrives through
            // SendAppRequestCallback.
            switch (_socialData.Authenticator)
            {
                case Authenticator.ORIGIN:
                    break;
                case Authenticator.FACEBOOK:
                    if (!string.IsNullOrEmpty(_socialData.FacebookID))
                    {
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("appLinkURL", DefineConstants.GetFBMELink);

                        // Optional ones
                        param.Add("to", _socialData.FacebookID);
                        NimbleBridge_Facebook.GetComponent().SendAppRequest(param, "invitation", SendAppRequestCallback);
                        return true;
                    }
                    break;
            }
            return false;
        }

   

        private void SendAppRequestCallback(bool success, NimbleBridge_Error error)
        {
            if (this.IsLogEnabled())
            {
                this.Log("success:" + success, LoggingCategory.Nimble);
                if (!error.IsNull())
                {
                    this.LogError(error.GetReason(), LoggingCategory.Nimble);
                }
            }
            // Posted whatever the outcome, carrying the success flag.
            Singleton<NimbleManagerSignals>.Instance.FacebookFriendInvited.Post(success);
        }

        private void UpdateGuestName(string userID)
        {
            string wannabeGuestName = Singleton<MayhemClientDefines>.Instance.GuestUsername;

            if (!string.IsNullOrEmpty(userID))
            {
                // The last four characters are appended only when the id is longer than four. For
                // example, id 123456789 gives index 5 and suffix 6789, while a four-character id
                // gets no suffix.
                int index = userID.Length - GUEST_NAME_LAST_X_NUMBERS;
                if (index > 0)
                    wannabeGuestName += userID.Substring(index, GUEST_NAME_LAST_X_NUMBERS);
            }
            Username = UpdateValue(Username, wannabeGuestName);
            DisplayName = UpdateValue(DisplayName, wannabeGuestName);
        }

        IEnumerator TryToGetSocialUserInfoForGuest()
        {
            // Counted for CanScheduleUpdate until the lookup finishes.
            _runningUpdates++;

            WWWForm form = new WWWForm();
            form.AddField("application", "facebook");
            form.AddField("userIds", this.MayhemUserID);
            var mayhemManager = GlobalContext.Get().GetInstance<INimbleManager>();
            string kwyjiboURL = mayhemManager.GetServerUrl(ServerAPI.SERVER_MAYHEM);
            // Posts the application name and this user's id to the server's /userlist endpoint.
            WWW www = new WWW(kwyjiboURL + "/userlist", form.data, new Dictionary<string, string>());

            yield return www;

            // Keeps polling in short steps in case the first yield returns before the download is
            // done.
            while (www != null && !www.isDone)
            {
                yield return new WaitForSeconds(0.05f);
            }

            if (www != null && www.error == null)
            {
                var xmlDoc = new XmlDocument();
                // With no resolver set, loading the response does not fetch external resources
                // such as DTDs.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(www.text);

                XmlNodeList xUserList = xmlDoc.SelectNodes("/UserList/User");
                foreach (XmlNode xNode in xUserList)
                {
                    string mayhemUserId = xNode["mayhemUserId"] != null ? xNode["mayhemUserId"].InnerText : null;
                    string facebookId = xNode["applicationUserId"] != null ? xNode["applicationUserId"].InnerText : null;
                    // Only entries for this user with a non-empty Facebook id are followed, and
                    // each is fetched fully before the next entry.
                    if (!string.IsNullOrEmpty(mayhemUserId) && !string.IsNullOrEmpty(facebookId) && MayhemUserID == mayhemUserId)
                        yield return CoroutineCreator.Instance.StartCoroutine( GetFacebookUserInfo(facebookId));
                }
            }
            else if (this.IsLogEnabled())
            {
                this.LogError("TryToGetSocialUserInfoForGuest Error: " + (www != null ? www.error : "NULL"));
            }
            // Lowered on both the success and the error path.
            _runningUpdates--;

            yield return null;
        }

        private IEnumerator GetFacebookUserInfo(string facebookId, bool updateDisplayNameName = true)
        {
            string facebookToken = GlobalContext.Get().GetInstance<INimbleManager>().GetUserInfo(Authenticator.FACEBOOK).FacebookToken;
            string url = FactoryRequestFacebook.GetProfileInfo(facebookToken, facebookId);

            WWW www = new WWW(url);
            yield return www;

            while (www != null && !www.isDone)
            {
                yield return new WaitForSeconds(0.05f);
            }

            if (www != null && www.error == null)
            {
                NimbleUserInfoClient info = new NimbleUserInfoClient(Authenticator.FACEBOOK);
                // The response is keyed by the requested Facebook id; if that key is missing, the
                // coroutine ends without changes.
                var json = SimpleJSON.JSON.Parse(www.text);
                json = json[facebookId];
                if (json == null)
                    yield break;
                info.UserID = json["id"];
                info.FacebookID = json["id"];
                info.OriginalFullName = json["name"];
                // Short names derived from the full name are set only when requested. Otherwise
                // the names stay null, and UpdateSocialData keeps the current ones.
                if (updateDisplayNameName)
                    info.DisplayName = info.Username = StringUtils.GenShortNameFromFull(info.OriginalFullName);
                info.SetProfilePictureUrl(StringUtils.ParsePictureURLFromJsonAnswer(json));
                info.HasApp = true;
                // Merged with the Facebook authenticator, so UpdateSocialData takes the named,
                // non-guest branch.
                UpdateSocialData(info);
            }
            else if (this.IsLogEnabled())
            {
                this.Log("GetFacebookNameAndImageById id =" + facebookId + " error: " + (www != null ? www.error : "NULL"));
            }

            yield return null;
        }

        /// <summary>
        /// Returns the value to store and sets Updated when it differs. Identical references or two
        /// nulls keep the old value, a change to or from null counts as an update, and otherwise
        /// Equals decides. For example, old false and new true sets Updated and returns true, while
        /// two equal but distinct strings return the old one unchanged.
        /// </summary>
        public T UpdateValue<T>(T oldValue, T newValue)
        {
            if (ReferenceEquals(newValue, oldValue))
                return oldValue;
            bool newValueIsNull = newValue == null;
            bool oldValueIsNull = oldValue == null;
            if (newValueIsNull && oldValueIsNull)
                return oldValue;
            if ((!newValueIsNull && oldValueIsNull) || (newValueIsNull && !oldValueIsNull))
            {
                Updated = true;
                return newValue;
            }
            if (newValue.Equals(oldValue))
                return oldValue;

            Updated = true;
            return newValue;
        }
    }
}
