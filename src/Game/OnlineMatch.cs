using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Engine;
using Network;
using Utils;

namespace Game
{
    /// <summary>
    /// A match played through the game server. Its state comes from the MayhemMatch it wraps; the
    /// players are OnlineUsers built from the match's users, the logged user being the local one.
    /// </summary>
    public class OnlineMatch : ScrabbleMatch
    {
        private MayhemMatch _mayhemMatch;
        private ChatRoom _chatRoom;

        /// <summary>
        /// Time left on the running turn clock of a timed match, and when it was set.
        /// </summary>
        private int _timeRemainingMs;
        private DateTime _timeRemainingSetAt = DateTime.UtcNow;

        public OnlineMatch(OnlineMatchProperties props, MayhemMatch mayhemMatch, MatchMode sessionType)
            : base(props, sessionType)
        {
            _chatRoom = new ChatRoom();
            _chatRoom.OnlineMatch = this;
            MayhemMatch = mayhemMatch;
        }

        /// <summary>
        /// Setting the match also hands it this match's chat room.
        /// </summary>
        public MayhemMatch MayhemMatch
        {
            get { return _mayhemMatch; }
            set
            {
                _mayhemMatch = value;
                if (_mayhemMatch != null)
                {
                    _mayhemMatch.ChatRoom = _chatRoom;
                }
            }
        }

        public ChatRoom ChatRoom
        {
            get { return _chatRoom; }
        }

        private OnlineMatchProperties OnlineProperties
        {
            get { return _matchProperties as OnlineMatchProperties; }
        }

        #region ScrabbleMatch
        public override string MatchID
        {
            get { return _mayhemMatch != null ? _mayhemMatch.MatchID : string.Empty; }
        }

        public override string MatchID_Ext
        {
            get { return _mayhemMatch != null ? _mayhemMatch.MatchID_Ext : string.Empty; }
        }

        public override bool IsValid
        {
            get { return _mayhemMatch != null; }
        }

        public override bool IsNudgeAvailable
        {
            get { return _mayhemMatch != null && _mayhemMatch.IsNudgeAvailable; }
        }

        public override bool IsNudgeForceForfeitAvailable
        {
            get { return _mayhemMatch != null && _mayhemMatch.IsNudgeForceForfeitAvailable; }
        }

        public override bool IsDeleteMatchAvailable
        {
            get { return _mayhemMatch != null && _mayhemMatch.IsDeleteMatchAvailable; }
        }

        /// <summary>
        /// A private match is one made with chosen opponents.
        /// </summary>
        public override bool IsFriendsGame
        {
            get { return OnlineProperties != null && OnlineProperties.Access == Access.accessPrivate; }
        }

        public override EndGameCondition EndGameCondition
        {
            get
            {
                if (_mayhemMatch == null)
                {
                    return EndGameCondition.notEnded;
                }
                return NetworkClient.EndGameConditionFromString(_mayhemMatch.MatchData.Board.MatchEnding);
            }
        }

        public override bool IsCompleted
        {
            get { return _mayhemMatch != null ? _mayhemMatch.IsCompleted : base.IsCompleted; }
        }

        public override TimeSpan LastUpdateTime
        {
            get { return _mayhemMatch != null ? _mayhemMatch.Properties.LastUpdatedTimeDate : base.LastUpdateTime; }
        }

        /// <summary>
        /// Online matches are kept by the client's match manager; this asks it to save soon.
        /// </summary>
        public override void SaveMatch()
        {
            if (_mayhemMatch != null)
            {
                Singleton<GameSignals>.Instance.SaveRecentMatches.Post(_mayhemMatch.Client.Authenticator, false);
            }
        }

        /// <summary>
        /// After each turn the match is moved to the list that fits whose turn it is now.
        /// </summary>
        protected override void UpdateMoveStats()
        {
            Singleton<MatchSessionManager>.Instance.SortMatch(this);
        }

        /// <summary>
        /// A finished match goes to the completed list; the server keeps the player statistics.
        /// </summary>
        protected override void UpdateGameStats()
        {
            Singleton<MatchSessionManager>.Instance.SortMatch(this, true);
        }
        #endregion

        #region State
        public bool IsMyTurn
        {
            get { return _mayhemMatch != null && _mayhemMatch.IsUserTurn(_mayhemMatch.Client.LoggedUserMayhemId); }
        }

        public bool IsAwaitingUsers
        {
            get { return _mayhemMatch != null && MayhemMatch.MatchStateFromString(_mayhemMatch.Properties.State) == MatchState.stateAwaitingUsers; }
        }

        public bool IsActive
        {
            get { return _mayhemMatch != null && MayhemMatch.MatchStateFromString(_mayhemMatch.Properties.State) == MatchState.stateActive; }
        }

        public bool IsMatchStateCompleted
        {
            get { return _mayhemMatch != null && _mayhemMatch.IsMatchStateCompleted; }
        }

        public bool IsContainingWaitingUser
        {
            get { return _mayhemMatch != null && _mayhemMatch.Users.Exists(user => user.IsWaitingUser); }
        }

        public bool IsUserInMatch(string mayhemUserId)
        {
            return _mayhemMatch != null && _mayhemMatch.GetUserWithMayhemID(mayhemUserId) != null;
        }

        public bool ThereWasForceUpdate { get; set; }

        public bool HasBeenSyncedAtleastOnceFromLaunch { get; set; }

        public bool ResignInitiated { get; set; }

        public void ResetNudgeAvailability()
        {
            if (_mayhemMatch != null)
            {
                _mayhemMatch.ResetNudgeAvailability();
            }
        }

        /// <summary>
        /// A user now treated as a friend changes how this match is listed, if the user plays in
        /// it.
        /// </summary>
        public void CheckUserAsFriendInMatch(User user)
        {
            if (user != null && IsUserInMatch(user.MayhemID))
            {
                Singleton<GameSignals>.Instance.MatchIsUpdated.Post(this);
            }
        }
        #endregion

        #region Players
        /// <summary>
        /// The logged user of the match's client plays locally; every other seat is remote.
        /// </summary>
        public PlayerType PlayerType(MayhemMatch mayhemMatch, int userIndex)
        {
            User user = mayhemMatch.GetUser(userIndex);
            if (!user.IsWaitingUser && mayhemMatch.IsLoggedUser(user.MayhemID))
            {
                return Engine.PlayerType.playerTypeLocal;
            }
            return Engine.PlayerType.playerTypeRemote;
        }

        /// <summary>
        /// Rebuilds the players from the match's users, one per seat; an empty seat gets its
        /// index as player id. Each takes its score and resignation from the server's match data,
        /// so a listed match shows them before it is opened. The seated opponents' ids are what a
        /// rematch invites.
        /// </summary>
        public void UpdateUsers(MayhemScrabbleMatchData matchData)
        {
            if (_mayhemMatch == null)
            {
                return;
            }

            ClearUsers();
            OnlineProperties.OpponentMayhemUserIds.Clear();
            for (int i = 0; i < _mayhemMatch.UserCount; i++)
            {
                User user = _mayhemMatch.GetUser(i);
                string playerId = user.MayhemID;
                if (string.IsNullOrEmpty(playerId))
                {
                    playerId = string.Format("{0}", i);
                }
                OnlineUser onlineUser = new OnlineUser(user, PlayerType(_mayhemMatch, i), playerId, i);
                if (matchData != null && i < matchData.Users.Count)
                {
                    MayhemMatchUserData userData = matchData.Users[i];
                    onlineUser.RefundGiven = userData.IsRefundGiven;
                    onlineUser.Points = userData.UserScore;
                    onlineUser.ScoreModifier = userData.Bonus - userData.Penality;
                    onlineUser.HasForfeited = userData.Status == "RESIGNED" || userData.Status == "RESIGNED_NOPENALTY";
                    if (!_mayhemMatch.IsLoggedUser(playerId))
                    {
                        OnlineProperties.OpponentMayhemUserIds.Add(playerId);
                    }
                }
                AddUser(onlineUser);
            }
        }

        /// <summary>
        /// Hands the players and the player on turn to the engine properties.
        /// </summary>
        public void UpdatePropertiesPlayers()
        {
            ClearEnginePlayers();
            foreach (ScrabbleUser user in Users)
            {
                AddEnginePlayer(user.PlayerId, user.PlayerType);
            }
            if (_mayhemMatch != null)
            {
                SetCurrentEnginePlayer(_mayhemMatch.CurrentPlayerBasedOnBoard);
            }
        }

        public OnlineUser GetNextUserToPlay()
        {
            if (_mayhemMatch == null)
            {
                return null;
            }
            return GetUser(_mayhemMatch.CurrentPlayerBasedOnBoard) as OnlineUser;
        }
        #endregion

        #region Timer mode
        public bool IsTimerMode()
        {
            return OnlineProperties != null && OnlineProperties.Speed >= Speed.speedTimerFast;
        }

        public string SpeedAsString
        {
            get { return OnlineProperties != null ? NetworkDefines.GetSpeedString(OnlineProperties.Speed) : string.Empty; }
        }

        public bool IsTimerModeMatchAwaitingUser
        {
            get { return IsTimerMode() && IsAwaitingUsers; }
        }

        public void SetTimeRemaining(int timeRemainingMs)
        {
            _timeRemainingMs = timeRemainingMs;
            _timeRemainingSetAt = DateTime.UtcNow;
        }

        /// <summary>
        /// The time set last, less the time passed since; never below 0.
        /// </summary>
        public int GetTimeRemaining()
        {
            double left = _timeRemainingMs - (DateTime.UtcNow - _timeRemainingSetAt).TotalMilliseconds;
            return left > 0 ? (int)left : 0;
        }

        public int TimerModeMatchTimeRemaining
        {
            get { return GetTimeRemaining(); }
        }

        /// <summary>
        /// The full turn time of the match's speed, from the remote settings.
        /// </summary>
        public int TimerModeMatchDuration
        {
            get { return (int)Singleton<RemoteConstants.RemoteConstantsManager>.Instance.GetTimeValue(SpeedAsString); }
        }

        public bool IsTimerChallengePopupShown { get; set; }

        /// <summary>
        /// A timed challenge from a friend that this user has not answered yet: no play made and
        /// the match not created by this user.
        /// </summary>
        public bool ShouldShowATimerModeFriendChallengePopup
        {
            get
            {
                return IsTimerMode() && IsFriendsGame && _mayhemMatch != null && !IsCompleted && _mayhemMatch.PlaysCount == 0
                    && _mayhemMatch.UserCount > 0 && !_mayhemMatch.IsLoggedUser(_mayhemMatch.GetUser(0).MayhemID);
            }
        }

        /// <summary>
        /// A timed challenge of this user that the friend declined, i.e. resigned without penalty.
        /// </summary>
        public bool ShouldShowDeclinedTimerModeChallengePopup
        {
            get
            {
                if (!IsTimerMode() || !IsFriendsGame || _mayhemMatch == null || !_mayhemMatch.IsMatchStateCompleted)
                {
                    return false;
                }
                foreach (MayhemMatchUserData userData in _mayhemMatch.MatchData.Users)
                {
                    if (!_mayhemMatch.IsLoggedUser(userData.UserId) && userData.Status == "RESIGNED_NOPENALTY")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsRefundGivenForCurrentUser
        {
            get
            {
                if (_mayhemMatch == null)
                {
                    return false;
                }
                foreach (MayhemMatchUserData userData in _mayhemMatch.MatchData.Users)
                {
                    if (_mayhemMatch.IsLoggedUser(userData.UserId))
                    {
                        return userData.IsRefundGiven;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Tells the player that the ad-free purchase for this match was given back, because the
        /// opponent resigned or declined.
        /// </summary>
        public void ShowMatchRefundDialog(bool opponentResigned)
        {
            StringManager strings = StringManager.Instance;
            PopupDlgView.Create(strings.Localize("MATCH_REFUND_TITLE_STRID"),
                strings.Localize(opponentResigned ? "MATCH_REFUND_RESIGN_STRID" : "MATCH_REFUND_DECLINE_STRID"),
                strings.Localize("OK_STRID"));
        }
        #endregion

        #region Chat
        private string ChatMsgCountKey
        {
            get { return "ChatMsgCount_" + MatchID; }
        }

        private string ChatMutedKey
        {
            get { return "ChatMuted_" + MatchID; }
        }

        /// <summary>
        /// The number of chat messages the player has already seen in this match.
        /// </summary>
        public int GetChatMsgCount()
        {
            return Systems.SaveManager.Instance.GetInt(ChatMsgCountKey, 0);
        }

        public void SerializeChatMsgCount()
        {
            Systems.SaveManager.Instance.SetInt(ChatMsgCountKey, _chatRoom.ChatMsgCount);
        }

        public void SerializeIsChatMuted(bool muted)
        {
            Systems.SaveManager.Instance.SetBool(ChatMutedKey, muted);
        }
        #endregion
    }
}
