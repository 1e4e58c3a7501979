/*
 * Shows a user's profile in a static popup: name, avatar, best score, best words, win and loss
 * diagrams, bingo count, ELO rating, sign-up date and last-update time. SetUser picks the user,
 * which is either the one passed in or the logged-in one, requests fresh stats and calls
 * ShowStats. GameSignals stats callbacks clear the updating label and call ShowStats again when
 * newer data arrives. ShowStats merges server stats, StatisticsManager counters and a SaveManager
 * snapshot handled by the nested CachedUserInfo. It writes that snapshot after an online render
 * and reads it back for guests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using cyteria.bellevo.framework;
using Game;
using Network;

using strange.extensions.mediation.impl;
using Game.Extensions;
using Systems;


/// <summary>
/// Popup with user avatar and informations.
/// </summary>
public class ProfilePopupView : ResizablePopupView, ILoggable
{
    /// <summary>
    /// The user being shown. SetUser sets it, and the stats callbacks compare against it so that
    /// data for other users is ignored.
    /// </summary>
    Network.User _user;
    StringManager _stringManager;
    WaiterWithCaptionView _waiterWithCaptionView;
    /// <summary>
    /// Stats timestamp of the last render. It starts at MinValue, so the first refresh with any
    /// real LastUpdate redraws.
    /// </summary>
    DateTime _lastUpdate = DateTime.MinValue;
    const int INVALID_ELO_RATING = 0;
    /// <summary>
    /// Rating used on the no-user path when there is no cache and no server rating, and also the
    /// default when the cached rating key is missing.
    /// </summary>
    const int DEFAULT_ELO_RATING = 1200;

    #region Mvc callbacks

    public override string PrefabName
    {
        get
        {
            return "MainMenu/ProfilePopup";
        }
    }

    public override bool IsStatic
    {
        get
        {
            return true;
        }
    }
    public ProfilePopupHandler Handler {
        get
        {
            return (ViewHandler as ProfilePopupHandler);
        }
    }
    #endregion
    /// <summary>
    /// Created with the view and stopped in OnDestroy. Each share press gives it a fresh
    /// post-building delegate.
    /// </summary>
    public FacebookPoster _facebookPoster = FacebookPoster.Create();
    public override void OnCreate()
    {
        base.OnCreate();
        // The share button stays hidden until ShowStats finds a logged-in social client for a
        // non-guest user.
        Handler.FBShareBtn.gameObject.SetActive(false);

        Singleton<GameSignals>.Instance.UsersStatsRefreshed.AddListener(OnUsersStatsRefreshed);
        Singleton<GameSignals>.Instance.UserStatsReceived.AddListener(OnUserStatsReceived);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);

        // Starts with the last-update label showing rather than the updating label.
        SetUpdatingState(false);
    }

    public override void OnDestroy()
    {
        _facebookPoster.Stop();

        // Each AddListener in OnCreate is matched here. The signals are singletons and would
        // otherwise call back into a destroyed popup.
        Singleton<GameSignals>.Instance.UsersStatsRefreshed.RemoveListener(OnUsersStatsRefreshed);
        Singleton<GameSignals>.Instance.UserStatsReceived.RemoveListener(OnUserStatsReceived);
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);

        base.OnDestroy();
    }

    void OnCloseAvailablePopups()
    {
        Close();
    }

    public void OnFBShareButton()
    {
        // With no network, the shared no-network UI is posted and nothing is shared.
        if (!NetworkState.IsConnectedToNetwork())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }
        System.Globalization.CultureInfo ci = Utils.CultureUtils.GetCultureInfo();
        // Removes the weekday token from the culture's long date pattern and trims the leftover
        // separators. For example, "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy". ShowStats builds
        // the same format for the sign-up label.
        var format = ci.DateTimeFormat.LongDatePattern.Replace("dddd", string.Empty).Trim(',', '.', ' ');
        // Copying the user into a local means the delegate uses the user shown at the moment of
        // the press, even if SetUser later replaces _user. The score text, however, is read when
        // the delegate runs.
        Network.User userTemp = _user;
        FacebookPoster.PreparePostDelegate del = new FacebookPoster.PreparePostDelegate(() =>
         {

             return FacebookWallPostHelper.GetProfilePostInfo(userTemp.SignupTime.ToString(format, ci), Handler.Score.text);
         });
        _facebookPoster.TryPost(del, OnPostIsShared);
    }

    void OnPostIsShared(bool isSuccess)
    {
        if (isSuccess)
        {
            // Only a successful share is tracked and starts the rate-app flow. A failure does
            // nothing.
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_SOCIAL_POSTS_INFO, "profile share");
            Singleton<RateAppManager>.Instance.StartRateAppProcess(RateAppManager.ImpressionType.Share);
        }
    }

    /// <summary>
    /// Set user to show
    /// </summary>
    /// <param name="userFromSignal">If userFromSignal is null, show logged user or online records</param>
    public void SetUser(Network.User userFromSignal)
    {
        // ShowStats localizes through this field. Every path into ShowStats comes after SetUser,
        // because the stats callbacks need a non-null _user, which only SetUser sets.
        _stringManager = StringManager.Instance;

        Network.User user = userFromSignal;
        // A null argument falls back to the main logged-in client's user, but only while online.
        // Otherwise _user stays null and ShowStats renders the guest view.
        if (user == null && NetworkState.IsConnectedToNetwork() && Singleton<NetworkClient>.Instance.HasLoggedInClient)
        {
            user = Singleton<NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
        }
        _user = user;

        if (NetworkState.IsConnectedToNetwork() && _user != null)
        {
            // The updating label replaces the last-update label until a stats signal clears it.
            SetUpdatingState(true);

            // If the social client manager returns a logged user for this user, that object
            // replaces _user and its stats are fetched through the contacts list when one exists.
            // Otherwise the user's own MayhemUser downloads them.
            Network.User userStats = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetLoggedUser(_user);
            if (userStats != null)
            {
                _user = userStats;
                if (Singleton<NetworkClient>.Instance.ContactsList != null)
                {
                    Singleton<NetworkClient>.Instance.ContactsList.DownloadStatsForUsers(new List<User> { _user });
                }
            }
            else
            {
                _user.MayhemUser.DownloadStats();
            }
        }

        // Renders at once with whatever stats are already present. The signal callbacks redraw
        // when the downloads finish.
        ShowStats();
        // With an ORIGIN main client, user data is also reloaded in a coroutine, which redraws
        // when done.
        if (Singleton<NetworkClient>.Instance.MainLoggedInClient.Authenticator == Authenticator.ORIGIN)
            CoroutineCreator.Instance.StartCoroutine(UpdateLoggedUser());
    }

    void OnUsersStatsRefreshed()
    {
        SetUpdatingState(false);

        // Redraws only when the stats are newer than the last render recorded in _lastUpdate.
        if (_user != null && _lastUpdate < _user.Stats.LastUpdate)
        {
            ShowStats();
        }

    }

    void OnUserStatsReceived(Network.User user)
    {
        SetUpdatingState(false);

        // Matches on MayhemID, so stats received for another user leave the content untouched. The
        // updating label is cleared either way.
        if (user != null && _user != null && user.MayhemID == _user.MayhemID)
        {
            ShowStats();
        }
    }

    public IEnumerator UpdateLoggedUser()
    {
        if (_user != null || NetworkState.IsConnectedToNetwork())
        {
            // Waits for the reload to finish before redrawing.
            yield return Singleton<NimbleManager>.Instance.ReloadUserData();
        }
        ShowStats();
    }

    private void ShowStats()
    {
        // Guest means there is no user or no network. In that case server stats are not read, and
        // the cache and local counters are used instead.
        bool isGuestPlayer = (_user == null || !NetworkState.IsConnectedToNetwork());
        MayhemUserStats userStats = isGuestPlayer ? null : _user.Stats;
        bool isLocalUser = false;
        StatisticsManager statsMan = Singleton<StatisticsManager>.Instance;

        MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;
        // The local user is the one whose ID matches the main client's logged user. For that user,
        // the social data is refreshed from NimbleManager's info for the client's authenticator.
        isLocalUser = _user != null && client != null && _user.ID == client.LoggedUser.ID;
        if (!isGuestPlayer && isLocalUser)
        {
            if (Singleton<NimbleManager>.Instance != null)
            {
                _user.UpdateSocialData(Singleton<NimbleManager>.Instance.GetUserInfo(client.Authenticator));
            }
        }
        // An anonymous local user, like a guest, gets the localized "you" name instead of a
        // display name.
        bool isAnonymous = isLocalUser && client.Authenticator == Authenticator.ANONYMOUS;

        string userName = (isAnonymous || isGuestPlayer) ? StringManager.Instance.Localize("EOG_LBL_PNAME_YOU_STRID") : _user.DisplayName;

        ScrabbleMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch;
        // If the user is a guest and is also the local player in the current match, the name comes
        // from the match and the user counts as local, which turns on the local stats section.
        if(match != null && _user != null && _user.IsGuestUser && match.LocalUser != null && match.LocalUser.PlayerId == _user.ID)
        {
            //user's stats is from match settings
            userName = match.LocalUser.OnlinePlayerName(match);
            isLocalUser = true; //current user
        }

        // Compares references, so this holds only when _user is the very object held by the
        // logged-in client.
        var isLoggedWithMayhemSocial = Singleton<NetworkClient>.Instance.HasLoggedInClient && _user == client.LoggedUser;
        // StatisticsManager counters are shown for the local user and for guests. The saved cache
        // is read only for guests.
        var hasLocalUserStats = isLocalUser || isGuestPlayer;
        var useLocallyCachedData = isGuestPlayer;

        CachedUserInfo cachedInfo = useLocallyCachedData ? CachedUserInfo.GetCachedLocalUserInfo() : null;

        if (isLoggedWithMayhemSocial)
        {
            Handler.FBShareBtn.gameObject.SetActive(!isGuestPlayer);
            List<MayhemUserStats> stats = new List<MayhemUserStats>();
            MayhemSocialClientManager man = Singleton<NetworkClient>.Instance.MayhemSocialClientManager;
            // Stats from each logged-in social client are merged. The ranking is then copied from
            // the shown user's own stats rather than from the merge.
            if (man.IsFacebookLoggedIn) { stats.Add(man.FacebookClient.LoggedUser.Stats); }
            if (man.IsOriginLoggedIn) { stats.Add(man.OriginClient.LoggedUser.Stats); }
            if(stats.Count > 0)
            {
                userStats = MayhemUserStats.MergeStats(stats);
                userStats.RankingValue = _user.Stats.RankingValue;
            }
        }
        // For a guest with a saved cache, the cached online stats stand in for server stats, so
        // hasOnlineUserStats can be true while offline.
        if (useLocallyCachedData && cachedInfo != null)
        {
            userStats = cachedInfo.OnlineStats;
        }
        bool hasOnlineUserStats = userStats != null;


        Handler.Caption.text = userName;

        // Until a non-guest user's stats have updated once, a loading overlay replaces the content
        // and the rest of the render is skipped. A later stats signal redraws.
        if (!isGuestPlayer && !userStats.HasUpdatedOnce)
        {
            SetLoadingOverlay(true);
            return;
        }
        SetLoadingOverlay(false);

        // The avatar URL and picture authenticator come from the user when there is one, otherwise
        // from the cache. With neither, they stay empty and ANONYMOUS.
        string avatarUrl = string.Empty;
        if (_user != null)
        {
            avatarUrl = _user.ProfilePictureUrl;
        }
        else if (cachedInfo != null)
        {
            avatarUrl = cachedInfo.ProfilePictureUrl;
        }

        //profile picture authenticator
        Authenticator pictureAuth = Authenticator.ANONYMOUS;
        if (_user != null)
        {
            pictureAuth = _user.SocialUser.Authenticator;
        }
        else if (cachedInfo != null)
        {
            pictureAuth = cachedInfo.Authenticator;
        }

        // The server high score and best-word score count only when at least one game is recorded.
        // With GameTotalValue 0, both read as 0.
        int onlineHighestScore = !hasOnlineUserStats ? 0 : (userStats.GameTotalValue > 0 ? userStats.HighestGameScoreValue : 0);
        int onlineBestWordScore = !hasOnlineUserStats ? 0 : (userStats.GameTotalValue > 0 ? userStats.BestWordScoreValue : 0);
        string onlineBestWord = !hasOnlineUserStats ? string.Empty : userStats.BestWord;

        // Online and local bingos add up. For example, 5 on the server plus 2 locally shows 7 for
        // the local user.
        int bingosCount = 0;
        if (hasOnlineUserStats)
        {
            bingosCount += userStats.GameBingoValue;
        }
        if (hasLocalUserStats)
        {   //no online session, count cached or just keep bingos in current sesion
            bingosCount += statsMan.BingosCount;
        }

        //Ranking elo
        int eloRating = userStats == null ? 0 : userStats.RankingValue;
        // The user's rating string is parsed, and a non-number gives 0. With no user and no server
        // rating, the cached rating is used, or 1200 when there is no cache. The label shows the
        // larger value, so no user, no cache and a server rating of 0 shows 1200.
        int localEloRating = 0;
        if (_user != null)
        {
            int.TryParse(_user.MayhemRating, out localEloRating);
        }
        else if (eloRating == 0)
        {
            localEloRating = cachedInfo != null ? cachedInfo.MayhemRating : DEFAULT_ELO_RATING;
        }


        // With no stats, the last-update label shows the current time.
        DateTime lastUpdate = userStats == null ? DateTime.Now : userStats.LastUpdate;


        if (Handler != null && Handler.Avatar != null)
        {
            // The "you" avatar text is used when there are no online stats, no user, or a local
            // guest user. Otherwise the user's display text is used.
            Handler.Avatar.UpdateSocialAvatar(pictureAuth,
                (!hasOnlineUserStats 
                || (isLocalUser && _user.IsGuestUser) || _user == null)? //local user or guest
                        UserExtensions.AvatarYouText() : UserExtensions.AvatarDisplayText(_user), avatarUrl);
        }

        // The score is the largest of the server high score, the server best-word score, and the
        // local best-word and best-game scores. The local scores count only after a completed
        // game. For example, server 320 and 45 with local 60 and 410 shows 410.
        if (hasLocalUserStats && hasOnlineUserStats)
        {
            Handler.Score.text = Mathf.Max(onlineHighestScore, onlineBestWordScore, statsMan.CompletedGamesCount > 0 ? statsMan.BestWordScore : 0, 
                statsMan.CompletedGamesCount > 0 ? statsMan.BestGameScore : 0).ToString();
        }
        else if (hasLocalUserStats)
        {
            Handler.Score.text = statsMan.CompletedGamesCount > 0 ? 
                Mathf.Max(statsMan.BestWordScore, statsMan.BestGameScore).ToString() : "0";
        }
        else
        {
            Handler.Score.text = Mathf.Max(onlineHighestScore, onlineBestWordScore).ToString();
        }
        // The online and local sections are toggled separately, so a local user with online stats
        // sees both.
        Handler.OnlineBestWord.SetGameObjectActive(hasOnlineUserStats);
        Handler.OnlineStats.SetGameObjectActive(hasOnlineUserStats);
        if (hasOnlineUserStats)
        {
            Handler.OnlineBestWord.UpdateBestWordAndAdjustScrollContent(onlineBestWord, userStats.BestWordScoreValue);
            Handler.OnlineStats.UpdateDiagram(userStats.GameWonValue, userStats.GameLostValue, userStats.GameDrawValue, userStats.GameTotalValue);
        }

        Handler.LocalBestWord.gameObject.SetActive(hasLocalUserStats);
        Handler.LocalStats.SetGameObjectActive(hasLocalUserStats);
        if (hasLocalUserStats)
        {
            Handler.LocalBestWord.UpdateBestWordAndAdjustScrollContent(statsMan.BestWordString, statsMan.BestWordScore);
            Handler.LocalStats.UpdateDiagram(statsMan.WinsCount, statsMan.LossesCount, statsMan.DrawsCount, statsMan.CompletedGamesCount);
        }

        Handler.BingoValue.text = bingosCount.ToString();
        Handler.ELOValue.text = Mathf.Max(eloRating, localEloRating).ToString();


        UnityEngine.UI.Image enabledImg = Handler.SignupTimeImage;
        // The sign-up badge shows a sprite only for FACEBOOK or ORIGIN pictures and is hidden
        // otherwise.
        if (pictureAuth == Authenticator.FACEBOOK)
        {
            enabledImg.gameObject.SetActive(true);
            enabledImg.sprite = Handler.TokenFBSprite;
        }
        else if (pictureAuth == Authenticator.ORIGIN)
        {
            enabledImg.gameObject.SetActive(true);
            enabledImg.sprite = Handler.TokenOriginSprite;
        }
        else
        {
            enabledImg.gameObject.SetActive(false);
        }


        // Falls back to the current time when there is neither a user nor a cache. A MinValue
        // sign-up time, as produced by a failed cache parse, clears the label.
        DateTime signupTime = DateTime.Now;
        if (_user != null)
        {
            signupTime = _user.SignupTime;
        }
        else if (cachedInfo != null)
        {
            signupTime = cachedInfo.SignupTime;
        }


        System.Globalization.CultureInfo ci = Utils.CultureUtils.GetCultureInfo();
        if (signupTime != DateTime.MinValue)
        {
            var format = ci.DateTimeFormat.LongDatePattern.Replace("dddd", string.Empty).Trim(',', '.', ' ');
            var playedSince = signupTime.ToString(format, ci);
            // The [PLAYED_SINCE_AGO] placeholder in the localized text is replaced by the
            // formatted date.
            Handler.SignupTime.text = _stringManager.Localize("FRNDLSTPRFL_TXT_PLYAGO_STRID").Replace("[PLAYED_SINCE_AGO]", playedSince);
        }
        else
        {
            Handler.SignupTime.text = string.Empty;
        }


        var update_t = lastUpdate.ToString(ci.DateTimeFormat.ShortTimePattern, ci);
        Handler.LastUpdate.text = string.Format("{0}: {1}", _stringManager.Localize("PROFILE_LAST_UPDATE_LBL_STRID"), update_t);
        // Recorded so that OnUsersStatsRefreshed can skip stats that are not newer.
        _lastUpdate = lastUpdate;

        //fix position when content height is changed
        CoroutineCreator.Instance.DelayActionOneFrame(() =>
        {
            // Runs one frame later, so the new content size is laid out before the frame is reset
            // and the scroll content returns to the top.
            ResetFrame();
            Handler.ScrollArea.content.anchoredPosition = new Vector2(Handler.ScrollArea.content.anchoredPosition.x, 0f);
        });

        //cache info
        if (hasOnlineUserStats && !isGuestPlayer)
        {
            // Only non-guest renders with stats are cached, so guests later see the data of the
            // last user shown while online.
            CachedUserInfo.CacheLocalUserInfo(_user, userStats);
        }
    }

    /// <summary>
    /// Saves and loads one profile snapshot through SaveManager under fixed keys. The presence of
    /// the auth-type key decides whether a cache exists at all.
    /// </summary>
    internal class CachedUserInfo
    {
        public string ProfilePictureUrl { get; set; }
        public int MayhemRating { get; set; }
        public Authenticator Authenticator { get; set; }
        public System.DateTime SignupTime { get; set; }
        public MayhemUserStats OnlineStats { get; set; }

        static string GetCacheStr(string key)
        {
            return SaveManager.Instance.GetString(key, string.Empty);
        }

        static int GetCacheInt(string key)
        {
            return SaveManager.Instance.GetInt(key, 0);
        }

        static DateTime GetCacheDate(string key)
        {
            string timeString = SaveManager.Instance.GetString(key, string.Empty);
            // A missing or unparsable string yields DateTime.MinValue, because a failed TryParse
            // overwrites this DateTime.Now default.
            DateTime time = DateTime.Now;
            DateTime.TryParse(timeString, out time);
            return time;
        }



        static void CacheLocalUserOnlineStats(MayhemUserStats onlineStats)
        {
            SaveManager.Instance.SetString("PROFILE_CACHE_BEST_WORD", onlineStats.BestWord);
            // Dates are written with DateTime.ToString() and read back with DateTime.TryParse,
            // both using the current culture.
            SaveManager.Instance.SetString("PROFILE_CACHE_LAST_UPDATE_TIME", onlineStats.LastUpdate.ToString());

            SaveManager.Instance.SetInt("PROFILE_CACHE_BEST_WORD_SCORE", onlineStats.BestWordScoreValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_ELO_RANKING", onlineStats.RankingValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_BINGO_COUNT", onlineStats.GameBingoValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_HIGHEST_GAME_SCORE", onlineStats.HighestGameScoreValue);

            SaveManager.Instance.SetInt("PROFILE_CACHE_GAME_WON_COUNT", onlineStats.GameWonValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_GAME_LOST_COUNT", onlineStats.GameLostValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_GAME_DRAW_COUNT", onlineStats.GameDrawValue);
            SaveManager.Instance.SetInt("PROFILE_CACHE_GAME_TOTAL_COUNT", onlineStats.GameTotalValue);
            
        }

        /// <summary>
        /// Rebuilds a stats object from the saved keys. Missing integers read as 0 and a missing
        /// string reads as empty.
        /// </summary>
        static MayhemUserStats GetCachedLocalUserOnlineStats()
        {
            MayhemUserStats onlineStats = new MayhemUserStats();
            onlineStats.BestWord = GetCacheStr("PROFILE_CACHE_BEST_WORD");
            onlineStats.SetLastUpdate(GetCacheDate("PROFILE_CACHE_LAST_UPDATE_TIME"));

            onlineStats.GameWonValue = GetCacheInt("PROFILE_CACHE_GAME_WON_COUNT");
            onlineStats.GameLostValue = GetCacheInt("PROFILE_CACHE_GAME_LOST_COUNT");
            onlineStats.GameDrawValue = GetCacheInt("PROFILE_CACHE_GAME_DRAW_COUNT");
            onlineStats.GameTotalValue = GetCacheInt("PROFILE_CACHE_GAME_TOTAL_COUNT");

            onlineStats.BestWordScoreValue = GetCacheInt("PROFILE_CACHE_BEST_WORD_SCORE");
            onlineStats.RankingValue = GetCacheInt("PROFILE_CACHE_ELO_RANKING");
            onlineStats.GameBingoValue = GetCacheInt("PROFILE_CACHE_BINGO_COUNT");
            onlineStats.HighestGameScoreValue = GetCacheInt("PROFILE_CACHE_HIGHEST_GAME_SCORE");
            return onlineStats;
        }

        public static CachedUserInfo GetCachedLocalUserInfo()
        {
            // Returns null when the auth-type key was never saved, which ShowStats treats as
            // having no cache.
            if (!SaveManager.Instance.HasKey("PROFILE_CACHE_PROFILE_AUTH_TYPE"))
            {
                return null;
            }

            CachedUserInfo cachedInfo = new CachedUserInfo();

            cachedInfo.Authenticator = (Authenticator)SaveManager.Instance.GetInt("PROFILE_CACHE_PROFILE_AUTH_TYPE", 0);
            // The rating defaults to 1200 when it was never saved.
            cachedInfo.MayhemRating = SaveManager.Instance.GetInt("PROFILE_CACHE_MAYHEM_RATING", ProfilePopupView.DEFAULT_ELO_RATING);
            cachedInfo.ProfilePictureUrl = SaveManager.Instance.GetString("PROFILE_CACHE_PROFILE_PICTURE_URL", string.Empty);
            DateTime signupTime = DateTime.Now;
            // As in GetCacheDate, a failed parse leaves MinValue rather than the current time.
            DateTime.TryParse(SaveManager.Instance.GetString("PROFILE_CACHE_SIGN_UP_TIME", string.Empty), out signupTime);
            cachedInfo.SignupTime = signupTime;

            cachedInfo.OnlineStats = GetCachedLocalUserOnlineStats();

            return cachedInfo;
        }

        public static void CacheLocalUserInfo(User user, MayhemUserStats onlineStats)
        {
            SaveManager.Instance.SetString("PROFILE_CACHE_SIGN_UP_TIME", user.SignupTime.ToString());
            SaveManager.Instance.SetInt("PROFILE_CACHE_PROFILE_AUTH_TYPE", user.SocialUser.Authenticator.GetHashCode());
            int mayhemRating = 0;
            // A rating that fails to parse is saved as 0.
            int.TryParse(user.MayhemRating, out mayhemRating);
            SaveManager.Instance.SetInt("PROFILE_CACHE_MAYHEM_RATING", mayhemRating);
            SaveManager.Instance.SetString("PROFILE_CACHE_PROFILE_PICTURE_URL", user.ProfilePictureUrl);

            CacheLocalUserOnlineStats(onlineStats);
        }
    }

    /// <summary>
    /// Enabling creates the waiter only if none exists, pushes it into LoadingOverlayArea and hides
    /// the scroll content. Disabling closes any existing waiter, shows the content again and resets
    /// the frame one frame later. Repeating a call with the same flag does nothing more.
    /// </summary>
    private void SetLoadingOverlay(bool enable)
    {
        if (enable)
        {
            if (_waiterWithCaptionView == null)
            {
                _waiterWithCaptionView = GlobalContext.Get().NewInstance<WaiterWithCaptionView>();
                //use ProfilePopupView.Handler.Frame will display loader on the center of the whole popup
                //we should display it inside content area
                PushView(_waiterWithCaptionView, Handler.LoadingOverlayArea);
                _waiterWithCaptionView.SetCaption(LoadingOverlayCaptionType.loadingCaptionType);
                Handler.ScrollArea.SetGameObjectActive(false);
            }
        }
        else
        {
            if (_waiterWithCaptionView != null)
            {
                _waiterWithCaptionView.Handler.Close();
                Handler.ScrollArea.SetGameObjectActive(true);
                CoroutineCreator.Instance.DelayActionOneFrame(() =>
                {
                    ResetFrame();
                });
            }
            _waiterWithCaptionView = null;

        }
    }

    /// <summary>
    /// The two labels are mutually exclusive: true shows the updating label, false shows the
    /// last-update time.
    /// </summary>
    private void SetUpdatingState(bool flag)
    {
        Handler.LastUpdate.gameObject.SetActive(!flag);
        Handler.Updating.gameObject.SetActive(flag);
    }
}
