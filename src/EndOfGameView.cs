/*
 * Shows the end-of-game popup: on creation it ranks the match's players, fills one player card per
 * ranking entry with avatar, name, points and rank sprite, and marks ties. It also writes the
 * localized cause of the game's end and enables or disables the rematch and share buttons by match
 * type and end condition. The cached ranking in OrderedUsers feeds the cards, the cause text, the
 * win signals and the share flow. Button callbacks raise the public actions or start the share
 * flow. Orientation changes reparent and rescale the popup, and every change after the first skips
 * its animation.
 */
using Game;
using Game.Extensions;
using Network;
using Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class EndOfGameView : ResizablePopupView
{
    public override string PrefabName { get { return "Game/EndOfGamePopup"; } }
    public override string ParentName { get { return "AllPanels/CenterPanel/DialogContainer"; } }
    /// <summary>
    /// Read on each access from the session manager, so every use reflects whatever match is
    /// current at that moment.
    /// </summary>
    public ScrabbleMatch CurrentMatch { get { return MatchSessionManager.Instance.CurrentMatch; } }
    public List<KeyValuePair<ScrabbleUser, int>> OrderedUsers
    {
        // Lazily caches the ranking. It is rebuilt when the cache is null or empty, and rebuilt
        // again when any entry holds a null or invalid user. After that one rebuild the loop
        // stops, and the new list is returned without being checked again.
        get
        {
            // Updates users ranking.
            if (_orderedUsers == null || _orderedUsers.Empty())
                _orderedUsers = ScrabblePlayerHelper.GetCurrentPlayersRanking();

            // Checks that ScrabbleUsers are valid, otherwise re-updates users ranking.
            for (int i = 0; i < _orderedUsers.Count; i++)
            {
                if (_orderedUsers[i].Key != null && _orderedUsers[i].Key.IsValid)
                    continue;
                _orderedUsers = ScrabblePlayerHelper.GetCurrentPlayersRanking();
                break;
            }
            return _orderedUsers;
        }
    }

    private List<KeyValuePair<ScrabbleUser, int>> _orderedUsers;
    /// <summary>
    /// Raised by OnRematch and OnCloseEOG; nothing happens when no handler is attached.
    /// </summary>
    public Action OnRematchPressed;
    public Action OnClosePressed;
    private StringManager _stringManager;
    /// <summary>
    /// False until the first OnOrientationChanged call, so that call keeps the in-dialog animation
    /// and later calls skip it.
    /// </summary>
    private bool _initialOrientationChanged;
    /// <summary>
    /// Created with the field, so one poster serves the view for its whole lifetime; OnDestroy
    /// stops it.
    /// </summary>
    private FacebookPoster _facebookPoster = FacebookPoster.Create(false);

    /// <summary>
    /// Static, so the board/stats choice is shared by every instance and readable through BoardView
    /// without a view reference; OnCreate resets it to stats.
    /// </summary>
    private static bool _boardView = false;
    public static bool BoardView { get { return _boardView; } }

    // Handler accessor.
    private EndOfGameHandler EndOfGameHandler { get { return ViewHandler as EndOfGameHandler; } }
    
    public void OnViewBoard() { _boardView = true; }
    public void OnViewStats() { _boardView = false; }

    #region OVERRIDES
    //-----
    public override void OnCreate()
    {
        _boardView = false;

        // Plain and forced resignations both count as a resignation here: they disable sharing,
        // suppress the draw markers and select their own cause texts.
        var endCondition = CurrentMatch.EndGameCondition;
        var resignOccurred = endCondition == Engine.EndGameCondition.resigned ||
            endCondition == Engine.EndGameCondition.forcedResign;
        if (CurrentMatch.SessionType == Utils.MatchMode.gameModePassAndPlay || resignOccurred)
        {
            EndOfGameHandler.FBShareButton.interactable = false;        
            EndOfGameHandler.FBShareButton.image.color = Color.gray;
        }

        // Must be set before UpdateCause runs, because UpdateCause localizes every cause text
        // through it.
        _stringManager = StringManager.Instance;
        UpdatePlayerCards();
        // The window is sized for two players, and each extra player adds PlayerAreaHeight; for
        // example, four users add 2 × PlayerAreaHeight to the height.
        if (CurrentMatch.UsersCount > 2)
            EndOfGameHandler.EndOfGameWindow.sizeDelta = new Vector2(
                EndOfGameHandler.EndOfGameWindow.sizeDelta.x,
                EndOfGameHandler.EndOfGameWindow.sizeDelta.y + EndOfGameHandler.PlayerAreaHeight * (CurrentMatch.UsersCount - 2));


        // Read before the match is added to the recently-completed list below, so for an online
        // match it is false on the first showing and true afterwards. When false, the cards get
        // zero points and bonus, the full animation plays, and the completion tracking and
        // challenge checks run.
        var recentlyCompleted = GamesListSettings.Instance.IsGameInRecentlyCompleted(CurrentMatch.MatchID);

        // Adjusts the ranking for a plain resignation before the cards and the cause text read it;
        // a forced resignation leaves the ranking as it is.
        if (endCondition == Engine.EndGameCondition.resigned)
            ScrabblePlayerHelper.UpdateUserRankForfeit(OrderedUsers);

        for (int i = 0; i < OrderedUsers.Count; i++)
        {
            var users = OrderedUsers;
            var user = users[i].Key;
            var playerRank = users[i].Value;
            // Rank of the entry above; it is 0 for the first entry, where it is never compared
            // because the tie check requires i > 0.
            var rivalRank = i > 0 ? users[i - 1].Value : 0;

            // Cards are found by scene name EOGPlayer1, EOGPlayer2 and so on, so each card number
            // is the ranking position plus one.
            var player = GameObject.Find("EOGPlayersArea/EOGPlayer" + (i + 1).ToString())
                .GetComponent<EOGPlayer>();

            var avatar = player.Avatar;
            var username = GetUsername(user);

            // Online users take their avatar data from their own account. Other users get the
            // logged-in account's picture only when they are local outside pass-and-play;
            // otherwise they get a text-only avatar.
            if(user is OnlineUser)
                avatar.UpdateAvatar(UserExtensions.AvatarDisplayText(user as OnlineUser, CurrentMatch), user.PictureProfileURL,
                    (user as OnlineUser).User.SocialUser.Authenticator, user.IsLocal, false);
            else {
                Network.User localUser = null;
                if (CurrentMatch.SessionType != Utils.MatchMode.gameModePassAndPlay)
                    if (user.IsLocal && NetworkClient.Instance.HasLoggedInClient)
                        localUser = NetworkClient.Instance.MainLoggedInClient.LoggedUser;
                
                if (localUser != null)
                    avatar.UpdateAvatar(username, localUser.ProfilePictureUrl, localUser.SocialUser.Authenticator, user.IsLocal, false);
                else
                    avatar.UpdateAvatarLocal(username);
            }

            // The rank value doubles as the index into RankSprites.
            Sprite rankSprite = EndOfGameHandler.RankSprites.AtIndexOrDefalut(playerRank);
            var playerPoints = recentlyCompleted ? user.Points : 0;
            var playerBonusPoints = recentlyCompleted ? user.ScoreModifier : 0;
            player.Setup(username, playerPoints, playerBonusPoints, rankSprite, playerRank);

            
            // A rank equal to the entry above marks a tie, except after a resignation. For
            // example, at i = 1 both EOGPlayer1 and EOGPlayer2 hide their rating, EOGDraw1
            // appears, and the first player's avatar ring is hidden.
            if (i > 0 && playerRank == rivalRank && !resignOccurred)
            {
                GetChild("EOGWindow/EOGWBody/EOGPlayerAreaMask/EOGPlayersArea/EOGPlayer" 
                    + (i).ToString() + "/EOGPRating").SetGameObjectActive(false);
                GetChild("EOGWindow/EOGWBody/EOGPlayerAreaMask/EOGPlayersArea/EOGPlayer"
                    + (i + 1).ToString() + "/EOGPRating").SetGameObjectActive(false);
                GetChild("EOGWindow/EOGWBody/EOGPlayerAreaMask/EOGPlayersArea/EOGDraw"
                    + (i).ToString()).SetGameObjectActive(true);
                if (i == 1)
                {
                    GetChild("EOGWindow/EOGWBody/EOGPlayerAreaMask/EOGPlayersArea/EOGPlayer1/EOGPRating")
                        .SetGameObjectActive(false);
                    GetChild("EOGWindow/EOGWBody/EOGP1AvatarRing").SetGameObjectActive(false);
                }
            }
        }

        // Hide rematch button.
        if (CurrentMatch.IsOnline)
        {
            // The cast assumes that online matches carry OnlineMatchProperties.
            var onlineProperties = CurrentMatch.Properties as OnlineMatchProperties;

            // Rematch needs at least one opponent id and no id that is empty or "0"; a single bad
            // id disables it.
            var isRematchAvailable = onlineProperties.OpponentMayhemUserIds.Count > 0;
            foreach (var userId in onlineProperties.OpponentMayhemUserIds)
            {
                if (string.IsNullOrEmpty(userId) || userId.Equals("0"))
                {
                    if (this.IsLogEnabled())
                        this.LogError("OpponentId is empty!");
                    isRematchAvailable = false;
                    break;
                }
            }

            if (!isRematchAvailable)
            {
                // Disables both the board-view rematch button and the popup's own rematch button.
                EndOfGameHandler.BoardRematchButton.SetGameObjectActive(false);
                var rematchButton = GameObject.Find("EOGRematchBtn").GetComponent<Button>();
                rematchButton.interactable = false;
                rematchButton.image.color = Color.gray;
            }

            // Only online matches are recorded here, so an offline match takes the full
            // first-showing path every time it is shown.
            if (!recentlyCompleted)
                GamesListSettings.Instance.AddGameToRecentlyCompleted(CurrentMatch.MatchID);
        }

        UpdateCause();

        if (!recentlyCompleted)
        {
            // Completion tracking and win signals run only on a showing where the match was not
            // yet in the recently-completed list.
            RiverManager.Instance.GameCompletedGameInfo(false);
            CheckTieredChallenege();
        }

        var animationState = recentlyCompleted ? "ShowShortEOG" : "ShowEOG";
        EndOfGameHandler.Animation.SetBool(animationState, true);

        Audio.AudioSignals.Instance.GameEndReward.Send();
        // The base creation step runs only after all content and the animation flag are set.
        base.OnCreate();
    }

    /// <summary>
    /// Only a first-ranked local player counts as a win. Each such win posts WinAGame, and in a
    /// versus-AI game each expert AI user in the match also posts WinAgainstHardAI once.
    /// </summary>
    private void CheckTieredChallenege()
    {
        if (OrderedUsers[0].Key.IsLocal)
        {
            if (CurrentMatch.Properties.GameMode == Utils.MatchMode.gameModeVsAI)
            {
                foreach (var user in CurrentMatch.Users)
                {
                    if (user.PlayerType == Engine.PlayerType.playerTypeAIExpert)
                        GameSignals.Instance.WinAgainstHardAI.Post();
                }
            }

            GameSignals.Instance.WinAGame.Post();
        }
    }

    public override void OnDestroy()
    {
        // Stops the poster that was created with this view before the base teardown runs.
        _facebookPoster.Stop();
        base.OnDestroy();
    }

    /// Dynamically creates EoG popup.
    public static EndOfGameView Create()
    {
        // Send signals to close in-game windows.
        SceneGestureSignals.Instance.DictionarySwipeRight.Post();
        SceneGestureSignals.Instance.ChatSwipeRight.Post();

        EndOfGameView eog = PopupView.ShowPopup<EndOfGameView>();
        return eog;
    }

    /// Closes EOG without any special actions.
    public void ForceClose()
    {
        EndOfGameHandler.ForceClose();
    }
    #endregion
    
    // Callsbacks.
    #region CALLBACKS
    //-----
    public override bool OnBackKey()
    {
        // Back goes through the handler's close path, the same one the handler uses for closing.
        EndOfGameHandler.OnCloseEOG();
        return true;
    }

    public void OnRematch()
    {
        if (OnRematchPressed != null)
            OnRematchPressed();
    }

    public void OnCloseEOG()
    {
        if (OnClosePressed != null)
            OnClosePressed();
    }

    public void OnFBShare()
    {
        if (!NetworkState.IsConnectedToNetwork())
        {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return;
        }

        // Listeners are always removed first, so repeated taps or retries never subscribe
        // OnLoadedContacts twice.
        GameSignals.Instance.LoadingContactsSucceed.RemoveListener(OnLoadedContacts);
        GameSignals.Instance.LoadingContactsFailed.RemoveListener(OnLoadedContacts);
        // While contacts are refreshing, sharing waits for either the success or the failure
        // signal, and OnLoadedContacts then calls this method again.
        if (NetworkClient.Instance.IsContactsRefreshing())
        {
            GameSignals.Instance.LoadingContactsSucceed.AddListener(OnLoadedContacts);
            GameSignals.Instance.LoadingContactsFailed.AddListener(OnLoadedContacts);
        }
        else
        {
            // Offline-start sessions are treated as CPU games for the post text.
            bool isCPUMode = (CurrentMatch.SessionType == Utils.MatchMode.gameModeOfflineStart);
            FacebookPoster.PreparePostDelegate preparePostAction = delegate()
            {
                // The local player's rank value is used as the index of the first entry passed on.
                // The other index is 1 when that rank is 0 and 0 otherwise; for example, local
                // rank 1 passes entries 1 and 0.
                int winnerIndex = OrderedUsers.FirstOrDefault(x => x.Key.IsLocal).Value;
                int looserIndex = winnerIndex == 0 ? 1 : 0;
                return FacebookWallPostHelper.GetEOGResultPostInfo(isCPUMode, OrderedUsers[winnerIndex], 
                    OrderedUsers[looserIndex]);
            }; 
            // OnPostIsShared receives the outcome of the post.
            _facebookPoster.TryPost(preparePostAction, OnPostIsShared);
        }
    }

    private void OnPostIsShared(bool isSuccess)
    {
        if (isSuccess)
        {
            var orderedUsers = OrderedUsers;
            // Looks only at the top two entries: the local one becomes the player and the other
            // becomes the rival. The outcome comes from their points; for example, 320 against 290
            // is tracked as a win.
            var localPlayer = orderedUsers[0].Key.IsLocal ? orderedUsers[0].Key : orderedUsers[1].Key;
            var rival = !orderedUsers[0].Key.IsLocal ? orderedUsers[0].Key : orderedUsers[1].Key;

            var isWon = localPlayer.Points > rival.Points;
            var isDraw = localPlayer.Points == rival.Points;
            var gameResult = isWon ? "Win a game" : (isDraw ? "Draw" : "Lose a game");
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_SOCIAL_POSTS_INFO, gameResult);

			// A successful share also starts the rate-app flow with the Share impression type.
			RateAppManager.Instance.StartRateAppProcess(RateAppManager.ImpressionType.Share);
        }
    }

    public void OnLoadedContacts()
    {
        // Unsubscribes from both signals, since either one may be the one that fired, then retries
        // the share. The retry subscribes again if contacts are still refreshing.
        GameSignals.Instance.LoadingContactsSucceed.RemoveListener(OnLoadedContacts);
        GameSignals.Instance.LoadingContactsFailed.RemoveListener(OnLoadedContacts);
        OnFBShare();
    }
    #endregion

    // IOriented.
    #region IORIENTED
    //-----
    private void AdjustHUDScale(float buttonsScale, float bodyScale)
    {
        // The dialog body and the two board buttons take separate scales, although both callers
        // here pass equal values.
        EndOfGameHandler.DialogContainer.localScale = new Vector2(bodyScale, bodyScale);
        EndOfGameHandler.BoardViewStatsButton.localScale = new Vector2(buttonsScale, buttonsScale);
        EndOfGameHandler.BoardRematchButton.localScale = new Vector2(buttonsScale, buttonsScale);
    }

    public override void OnOrientationChanged()
    {
        // Move the popup to its parent layer
        var endOfGameArea = GameObject.Find(ParentName);
        // Passing false keeps the popup's local transform values under the new parent; if the
        // parent is not found, the popup stays where it is. The popup is then scaled to 0.6 when
        // the display is both portrait and landscape-like, and to 1 otherwise.
        if (endOfGameArea != null)
            EndOfGameHandler.gameObject.transform.SetParent(endOfGameArea.transform, false);
       
        // Adjust popup scale in landscape orientation
        if (DisplayManager.Instance.IsPortrait && DisplayManager.Instance.IsLansdcapeLike)
            AdjustHUDScale(0.6f, 0.6f);
        else
            AdjustHUDScale(1f, 1f);

        // Skip in-dialog animation when orientation changed.
        if (_initialOrientationChanged)
            EndOfGameHandler.SkipAnimation();
        
        // Set after the check, so only the first call keeps the animation.
        _initialOrientationChanged = true;
    }
    #endregion

    private void UpdatePlayerCards()
    {
        // The cast assumes the "GameWindow" entry is a GameWindowView; its player placeholder
        // receives the final scores of all match users.
        var gameWindowView = ViewManager.Instance.GetWindow("GameWindow") as GameWindowView;
        gameWindowView.Handler.PlayerPlaceholder.SetScoresForEOG(CurrentMatch.Users);
    }

    private List<KeyValuePair<ScrabbleUser, int>> GetWinnersInTieGame()
    {
        var winners = new List<KeyValuePair<ScrabbleUser, int>>();
        // Every entry that shares the first entry's rank is a winner; for example, ranks 0, 0, 2
        // give the first two entries, and an empty ranking gives an empty list.
        int winnerValue = OrderedUsers.Count > 0 ? OrderedUsers[0].Value : 0;
        foreach (var pair in OrderedUsers)
            winners.AddIf(pair, x => x.Value == winnerValue);

        return winners;
    }

    private void UpdateCause()
    {
        // The cause texts need a first and a second player, so with fewer than two ranked users
        // the label is left unchanged and the case is only logged.
        if (OrderedUsers.Count < 2)
        {
            if (this.IsLogEnabled())
                this.LogError("UpdateCause(): users count < 2!");
            return;
        }

        var endCondition = CurrentMatch.EndGameCondition;
        var firstPlayer = OrderedUsers[0].Key;
        var secondPlayer = OrderedUsers[1].Key;
        var causeString = string.Empty;

        if(endCondition == Engine.EndGameCondition.resigned)
        {
            // After a plain resignation the second-ranked player's name fills the text, or the
            // "you" text is used when that player is local.
            if (secondPlayer.IsLocal)
                causeString = _stringManager.Localize("EOG_CAUSE_FORFEIT_YOU_STRID");
            else
            {
                causeString = _stringManager.Localize("EOG_CAUSE_FORFEIT_STRID");
                causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(secondPlayer));
            }
        }
        else if(endCondition == Engine.EndGameCondition.forcedResign)
        {
            // For a forced resignation the first-ranked player is named and the second is the
            // opponent; a local first player gets the "you" text instead.
            if (firstPlayer.IsLocal)
            {
                causeString = _stringManager.Localize("EOG_CAUSE_FRCFORFEIT_YOU_STRID");
                causeString = causeString.Replace("[OPPONENT_NAME]", GetUsername(secondPlayer));
            }
            else
            {
                causeString = _stringManager.Localize("EOG_CAUSE_FRCFORFEIT_STRID");
                causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(firstPlayer));
                causeString = causeString.Replace("[OPPONENT_NAME]", GetUsername(secondPlayer));
            }
        }
        else if (ScrabblePlayerHelper.IsTieGame(OrderedUsers))
        {
            // The draw text names every winner except the last as a comma-separated list and puts
            // the last one in the opponent slot. For example, winners A, B, C give "A, B" and "C",
            // and two winners A, B give "A" and "B".
            causeString = _stringManager.Localize("EOG_CAUSE_DRAW_STRID");
            var winners = GetWinnersInTieGame();
            if (this.IsLogEnabled() && winners.Count == 0)
                this.LogAssert("There is no winners in tie game.");

            var firstWinner = GetUsername(winners[0].Key);
            for (int i = 1; i < winners.Count - 1; i++)
                firstWinner+= ", " + GetUsername(winners[i].Key);

            causeString = causeString.Replace("[PLAYER_NAME]", firstWinner);
            causeString = causeString.Replace("[OPPONENT_NAME]", GetUsername(winners.Last().Key));
        }
        else
        {
            // Setup modes that are not listed here leave the cause text empty.
            switch (CurrentMatch.Properties.SetupMode)
            {
                // Round limits name the leader and put 8 or 12 into the moves placeholder.
                case Utils.MatchSetupMode.setup8Round:
                case Utils.MatchSetupMode.setup12Round:
                    causeString = _stringManager.Localize("EOG_CAUSE_REGULAR_MVSLIMIT_STRID");
                    causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(firstPlayer));
                    causeString = causeString.Replace("[#_MOVES]", 
                        (CurrentMatch.Properties.SetupMode == Utils.MatchSetupMode.setup8Round? 8 : 12).ToString());
                    break;
                case Utils.MatchSetupMode.setup75Points:
                case Utils.MatchSetupMode.setup150Points:
                    var player = firstPlayer;
                    // The "you" text is used only for a local leader outside pass-and-play, which
                    // matches the rule in GetUsername.
                    if(player.IsLocal && CurrentMatch.SessionType != Utils.MatchMode.gameModePassAndPlay)
                        causeString = _stringManager.Localize("EOG_CAUSE_REGULAR_PTSLIMIT_YOU_STRID");
                    else
                    {
                        causeString = _stringManager.Localize("EOG_CAUSE_REGULAR_PTSLIMIT_STRID");
                        causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(player));
                    }
                    causeString = causeString.Replace("[#_POINTS]", 
                        (CurrentMatch.Properties.SetupMode == Utils.MatchSetupMode.setup75Points? 75 : 150).ToString());
                    break;
                case Utils.MatchSetupMode.setupClassic:
                    // For offline classic matches the cast gives null, so they take the regular
                    // text.
                    var onlineProperties = CurrentMatch.Properties as OnlineMatchProperties;
                    // Relies on the speed enum being ordered, so every timed speed from
                    // speedTimerFast upward takes the speed-play text.
                    if (onlineProperties != null && onlineProperties.Speed >= Network.Speed.speedTimerFast)
                    {
                        causeString = _stringManager.Localize("EOG_CAUSE_REGULAR_SPDPLAY_STRID");
                        causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(firstPlayer));
                    }
                    else
                    {
                        causeString = _stringManager.Localize("EOG_CAUSE_REGULAR_STRID");
                        causeString = causeString.Replace("[PLAYER_NAME]", GetUsername(firstPlayer));
                    }
                    break;
            }
        }

        // An empty cause string clears the label.
        GetChild<Text>("EOGWindow/EOGWBody/EOGCause").text = causeString;
    }

    private string GetUsername(ScrabbleUser user)
    {
        var username = string.Empty;
        // Local players in pass-and-play get their names instead of the "you" text.
        if (user.IsLocal && CurrentMatch.SessionType != Utils.MatchMode.gameModePassAndPlay)
            username = UserExtensions.AvatarYouText();
        else if (user.IsAI)
        {
            // Adjusts CPU user index.
            var cpuIndex = user.Index;
            // With several CPU players, index 1 is mapped to 0 before the AI label is picked;
            // other indices pass through unchanged.
            if (cpuIndex == 1 && CurrentMatch.IsMultipleCPU)
                cpuIndex = 0;
            username = UserExtensions.AvatarAiUserText(user, cpuIndex);
        }
        else
            username = user.Username.TruncateAvatarDisplayText();
        return username;
    }
}
