/*
 * Wraps one online match's server data for the client: its parsed state, its user list, whose turn
 * it is, its nudge availability and a cached rack. The constructor and UpdateMatchData copy
 * incoming MayhemScrabbleMatchData, turn the state string into MatchState and take the turn holder
 * from the board. UpdateMatchData fully rebuilds the user list only when this match is neither the
 * session's current online match nor one being created, or when the data is a FullUpdate;
 * otherwise it only merges nudge dates. UpdatePlayData can later move the turn holder away from
 * the board's value, and the Synched property reports that gap. Shutdown detaches the users from
 * the client's collections.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;

namespace Network
{
    public class MayhemMatch : ICollectionElement, ILoggable
    {
        /// <summary>
        /// Per-instance sequence number taken from _staticCounter in the constructor; it only shows
        /// up in MatchID_Ext.
        /// </summary>
        private int _debugID;

        private MayhemSocialClient _client;
        private ChatRoom _chatRoom;
        private MayhemScrabbleMatchData _matchData;
        /// <summary>
        /// Can hold the client's single WaitingUser several times, once for each empty seat added
        /// by UpdateMatchData.
        /// </summary>
        private List<User> _users = new List<User>();
        private MatchState _matchState;
        private NudgeStatus _nudgeStatus;

        private bool _hasLocalUserForfeited;
        private string _matchID = string.Empty;

        /// <summary>
        /// Set from the board's turn holder on construction and full updates, but overwritten by
        /// UpdatePlayData. It can therefore differ from the board until the next full update.
        /// </summary>
        private string _currentUserBasedOnPlays;
        private MayhemMatchRackData _cachedRack;

        public MayhemMatch(MayhemSocialClient client, MayhemScrabbleMatchData matchData)
        {
            _debugID = ++_staticCounter;

            _client = client;
            _chatRoom = null;

            _nudgeStatus = NudgeStatus.nudgeUnavailable;
            _cachedRack = null;

            // At this point _matchData is still null, so the copy gets nothing from earlier data.
            _matchData = new MayhemScrabbleMatchData(matchData, this._matchData);

            // Unknown state strings become stateActive; see MatchStateFromString.
            _matchState = MatchStateFromString(_matchData.Properties.State);

            _currentUserBasedOnPlays = _matchData.Board.CurrentTurnUserId;

            string pattern = "/matches/";

            // Removes as many leading characters as the pattern has, without checking that they
            // match it. For example, "/matches/123" gives "123". A Uri no longer than the pattern
            // leaves _matchID empty.
            if (Uri.Length > pattern.Length)
                _matchID = Uri.Substring(pattern.Length);
        }

        public void Shutdown()
        {
            _cachedRack = null;

            // Remove referencias a estes object em colecoes do client
            foreach(User user in Users)
            {
                // Waiting users are the client's shared placeholder, so they are not removed from
                // the client's collection.
                if(!user.IsWaitingUser)
                {
                    _client.RemoveUserFromCollection(user);
                }
            }

            _users.Clear();
        }

        private static int _staticCounter = 0;

        public void AddUser(User newUser)
        {
            _users.Add(newUser);
        }

        public List<User> Users
        {
            get {
                return _users;
            }
        }

        public User GetUser(int index)
        {
            return _users[index];
        }

        public SocialUser GetSocialUserWithMayhemID(string mayhemUserId)
        {
            // List.Find returns null when no ID matches, so this throws NullReferenceException for
            // an unknown user.
            SocialUser s = GetUserWithMayhemID(mayhemUserId).SocialUser;
            return s;
        }

        public User GetUserWithMayhemID(string mayhemUserId)
        {
            User user = Users.Find(
                delegate (User u) {
                    // Matches on the ID property, whereas GetPlayerIndex compares MayhemID.
                    return u.ID == mayhemUserId;
                }
            );

            return user;
        }

        public void ResetNudgeAvailability()
        {
            _nudgeStatus = NudgeStatus.nudgeUnavailable;
        }

        public int UserCount { 
            get{ 
                return _users.Count; 
            } 
        }

        public int PlaysCount { 
            get{ 
                return _matchData.Plays.Count; 
            } 
        }

        public bool IsUserTurn(string mayhemUserID)
        {
            // Uses the play-based turn holder, not the board's CurrentTurnUserId.
            return _currentUserBasedOnPlays == mayhemUserID;
        }

        public bool IsCompleted
        {
            get
            {
                // && binds tighter than ||. The match counts as completed when its state is
                // completed, or when it is still active but the local user has forfeited.
                return IsMatchStateCompleted || _matchState == MatchState.stateActive && _hasLocalUserForfeited;
            }
        }

        public bool IsMatchStateCompleted
        {
            get
            {
                // A non-empty MatchEnding on the board marks the match completed even if the state
                // string is still active.
                return _matchState == MatchState.stateComplete || _matchState == MatchState.stateArchive || !string.IsNullOrEmpty(_matchData.Board.MatchEnding);
            }
        }

        public bool IsDeleteMatchAvailable
        {
            get { return _matchData.Board.DeleteAvailability == "DELETE"; }
        }

        public bool IsNudgeAvailable { 
            get{ 
                return _nudgeStatus == NudgeStatus.nudgeNormal; 
            } 
        }

        public bool IsNudgeForceForfeitAvailable { 
            get{ 
                return _nudgeStatus == NudgeStatus.nudgeForceForfeit; 
            } 
        }

        public bool IsLoggedUser(string userId)
        {
            return _client.LoggedUserMayhemId == userId;
        }

        public int GetPlayerIndex(string mayhemUserID)
        {
            int index = 0;

            foreach(User user in _users)
            {
                // The returned index is the user's position in _users, padding waiting users
                // included.
                if(user.MayhemID == mayhemUserID)
                {
                    return index;
                }

                ++index;
            }

            // An unknown ID logs an assert, if logging is enabled, and returns -1, so callers must
            // check for -1 before indexing.
            if (this.IsLogEnabled())
                this.LogAssert("MayhemMatch::GetPlayerIndex(): This mayhem player isn't in this match!!");

            return -1;
        }

        public int StartingPlayerCount
        {
            get { return _matchData.Properties.StartUserCount; }
        }

        private void PartlyUpdateData(MayhemScrabbleMatchData matchData)
        {
            // Only NextNudgeDate is merged, for users present in both lists. Users found only in
            // the incoming data are ignored, and the stored list keeps its length.
            foreach (var matchUserData in _matchData.Users)
            {
                foreach (var sourceMatchUserData in matchData.Users)
                {
                    if (matchUserData.UserId == sourceMatchUserData.UserId)
                    {
                        matchUserData.NextNudgeDate = sourceMatchUserData.NextNudgeDate;
                    }
                }
            }

            // constructing is false, so a UI signal is posted whenever an opponent's nudge is
            // available.
            UpdateNudgeStatus(matchData.Users, false);
        }

        public void UpdateMatchData(MayhemScrabbleMatchData matchData)
        {
            bool isCurrentMatch = false;
            bool isScrabbleTimerMode = false;
            // Finds out whether this instance is the match now open in the session, and whether
            // that match runs in timer mode.
            if (Singleton<MatchSessionManager>.Instance.CurrentMatch != null
                && Singleton<MatchSessionManager>.Instance.CurrentMatch.IsOnline)
            {
                var onlineMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
                if (onlineMatch != null)
                {
                    isCurrentMatch = onlineMatch.MayhemMatch == this;
                    isScrabbleTimerMode = onlineMatch.IsTimerMode();
                }
            }

            bool isCreatingMatch = false;
            // A match still being created also takes the partial-update path, so its players are
            // not rebuilt under it.
            if (!isCurrentMatch)
            {
                List<ScrabbleMatch> matchesInCreatingState = Singleton<MatchSessionManager>.Instance.GetAllMatchesInCreatingState();
                foreach (var scrabbleMatch in matchesInCreatingState)
                {
                    var onlineMatch = scrabbleMatch as OnlineMatch;
                    if (null != onlineMatch && onlineMatch.MayhemMatch == this)
                    {
                        isCreatingMatch = true;
                        break;
                    }
                }
            }

            if (isCurrentMatch || isCreatingMatch)
            {
                // Incremental data for an open or creating match updates only nudge data, plus the
                // state in timer mode. Only a FullUpdate replaces the board, users and turn holder
                // of such a match.
                if (matchData.MatchDataSrc != MatchDataSource.FullUpdate)
                {
                    if (isScrabbleTimerMode)
                    {
                        var lastState = this._matchState;
                        // Only _matchState changes here; _matchData.Properties.State keeps its
                        // older value until a full update.
                        this._matchState = MatchStateFromString(matchData.Properties.State);
                        // Leaving AwaitingUsers while this is the session's current match forces a
                        // timer-mode refresh and closes the landing page.
                        if (lastState == MatchState.stateAwaitingUsers && MatchState.stateAwaitingUsers != this._matchState
                            && Singleton<MatchSessionManager>.Instance.CurrentMayhemMatch != null
                            && Singleton<MatchSessionManager>.Instance.CurrentMayhemMatch.MatchID == this.MatchID)
                        {
                            Singleton<GameSignals>.Instance.TimerModeForceUpdateMatch.Send(Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch);
                            Singleton<GameSignals>.Instance.TimerModeLandingPageClose.Send(true);
                        }
                    }
                    PartlyUpdateData(matchData);
                    return;
                }
            }

            _matchData = new MayhemScrabbleMatchData(matchData, this._matchData);
            // A full update discards any turn holder set by UpdatePlayData and syncs it to the
            // board again.
            _currentUserBasedOnPlays = _matchData.Board.CurrentTurnUserId;

            var lastMatchState = this._matchState;
            _matchState = MatchStateFromString(_matchData.Properties.State);
            // Same landing-page close as the timer-mode branch, but without the forced match
            // update.
            if (lastMatchState == MatchState.stateAwaitingUsers && MatchState.stateAwaitingUsers != this._matchState
                && Singleton<MatchSessionManager>.Instance.CurrentMayhemMatch != null 
                && Singleton<MatchSessionManager>.Instance.CurrentMayhemMatch.MatchID == this.MatchID)
            {
                Singleton<GameSignals>.Instance.TimerModeLandingPageClose.Send(true);
            }

            // Users are rebuilt from scratch, so User objects from before are no longer in this
            // list.
            _users.Clear();

            foreach (MayhemMatchUserData mayhemUserData in matchData.Users)
            {
                AddUser(_client.CreateUserFromMatch(new MayhemMatchUserData(mayhemUserData)));
            }

            // Fills empty seats with the shared waiting user. For example, StartUserCount 4 with 2
            // server users adds 2 waiting entries; with 4 or more users none are added.
            for (int i = matchData.Users.Count; i < this.StartingPlayerCount; ++i)
            {
                this.AddUser(_client.WaitingUser);
            }

            this.UpdateNudgeStatus(matchData.Users);
        }

        public void UpdatePlayData(MatchPlayData matchPlayData)
        {
            // Can make AreCurrentUserBoardAndPlaySynched false until the board catches up.
            _currentUserBasedOnPlays = matchPlayData.NextPlayerTurn;
        }

        public void UpdateBoardData(MayhemMatchBoardData boardData)
        {
            // Copies into the existing board object rather than replacing it.
            _matchData.Board.CopyFrom(boardData);
        }

        public void UpdateNudgeStatus(List<MayhemMatchUserData> users, bool constructing = false)
        {
            // Starting from unavailable means a list with no nudgeable opponent leaves the nudge
            // off, and in that case no signal is posted.
            ResetNudgeAvailability();

            bool updated = false;
            foreach (MayhemMatchUserData mayhemUserData in users)
            {
                bool isNudgeAvailableForUser = mayhemUserData.NudgeAvailability == "NUDGE";
                bool isNudgeForceForfeitAvailableForUser = mayhemUserData.NudgeAvailability == "NUDGE_FORFEIT";

                if (isNudgeAvailableForUser || isNudgeForceForfeitAvailableForUser)
                {
                    // The logged user's own entry is skipped. The first other user marked "NUDGE"
                    // or "NUDGE_FORFEIT" decides the status, and the loop stops there.
                    if (!IsLoggedUser(mayhemUserData.UserId))
                    {
                        if (isNudgeAvailableForUser)
                        {
                            _nudgeStatus = NudgeStatus.nudgeNormal;
                        }
                        else
                        {
                            _nudgeStatus = NudgeStatus.nudgeForceForfeit;
                        }

                        updated = true;
                        break;
                    }
                }
            }

            // Callers pass constructing true to set the status without notifying the UI.
            if (updated && !constructing)
            {
                Singleton<UISignals>.Instance.UpdateNudgeStatus.Post(this);
            }
        }

        public string CurrentPlayerBasedOnPlays
        {
            get { return _currentUserBasedOnPlays; }
        }

        public string CurrentPlayerBasedOnBoard
        {
            get { return _matchData.Board.CurrentTurnUserId; }
        }

        public bool AreCurrentUserBoardAndPlaySynched
        {
            get { return CurrentPlayerBasedOnPlays == CurrentPlayerBasedOnBoard; }
        }


        public string MatchID { 
            get{ 
                return _matchID; 
            } 
        }

        public string MatchID_Ext { 
            get{ 
                // For example, match ID "123" on the fifth instance gives "123+5", which tells
                // instances of the same match apart.
                return _matchID + "+" + _debugID.ToString(); 
            } 
        }

        public string Uri { 
            get{ 
                return _matchData.Properties.MatchURI; 
            } 
        }

        public MayhemMatchRackData LocalUserRack { 
            get{ 
                return _matchData.Rack; 
            } 
        }

        public MayhemMatchProperties Properties { 
            get{
                return _matchData.Properties; 
            } 
        }

        public MayhemScrabbleMatchData MatchData { 
            get{ 
                return _matchData; 
            } 
        }

        public string LoggedUserChatMuteStatus
        {
            get
            {
                string ret = string.Empty;

                // The getter returns the last entry belonging to the logged user, or an empty
                // string if there is none. The setter writes every such entry.
                foreach (MayhemMatchUserData user in this.MatchData.Users)
                {
                    if(IsLoggedUser(user.UserId))
                    {
                        ret = user.ChatMuteStatus;
                    }
                }

                return ret;
            } 
            set
            {
                foreach (MayhemMatchUserData user in this.MatchData.Users)
                {
                    if (IsLoggedUser(user.UserId))
                    {
                        user.ChatMuteStatus = value;
                    }
                }        
            }
        }


        public bool IsGameEndedOnResign
        {
            get
            {
                // Looks only at the last play: a match counts as ended by resignation only if its
                // final play was a resign.
                if (_matchData.Plays.Count > 0)
                {
                    MatchPlayData playData = _matchData.Plays.Last();
                    return playData.GetPlayType() == MatchPlayData.PlayType.resign;
                }
                return false;
            }
        }
        public string ID { 
            get{ 
                // Keyed by the full URI rather than the shortened MatchID.
                return Uri; 
            } 
        }

        public MayhemSocialClient Client {
            get {
                return _client;
            } 
        }

        public ChatRoom ChatRoom {
            get {
                return _chatRoom;
            }
            set {
                _chatRoom = value;
            }
        }

        public MayhemMatchRackData CachedRack
        {
            get { return _cachedRack; }
            set { 
                // Storing null clears the cache. Any other value is stored as a new
                // MayhemMatchRackData built from it, not as the reference passed in.
                if(_cachedRack != null)
                {
                    _cachedRack = null;
                }

                if(value != null)
                {
                    _cachedRack = new MayhemMatchRackData(value);
                }
            }
        }

        public void ResetLastUpdateTime()
        {
            // Builds a TimeSpan whose ticks equal the current UTC DateTime ticks, that is, the
            // time elapsed since 0001-01-01.
            _matchData.Properties.LastUpdatedTimeDate = new System.TimeSpan(System.DateTime.UtcNow.Ticks);
        }

        public bool Forfeited
        {
            get { return _hasLocalUserForfeited;}
            set { _hasLocalUserForfeited = value;}
        }

        public static MatchState MatchStateFromString(string stringState)
        {
            // A null or unrecognised string falls back to stateActive.
            MatchState state = MatchState.stateActive;
            if(stringState == "AWAITING_USERS")
            {
                state = MatchState.stateAwaitingUsers;
            }
            else if(stringState == "ACTIVE")
            {
                state = MatchState.stateActive;
            }
            else if(stringState == "COMPLETE")
            {
                state = MatchState.stateComplete;
            }
            else if(stringState == "COMPLETE_ARCHIVE" 
                    || stringState == "INACTIVE_ARCHIVE")
            {
                state = MatchState.stateArchive;
            }
            else if(stringState == "INACTIVE")
            {
                state = MatchState.stateInactive;
            }
            else if(stringState == "INITIALIZING")
            {
                state = MatchState.stateInitializing;
            }

            return state;
        }

        /// <summary>
        /// Orders matches newest first by last update time. Ties are broken by numeric MatchID,
        /// highest first.
        /// </summary>
        public class ChronologicalMatchSort : IComparer<MayhemMatch>
        {
            public int Compare(MayhemMatch x, MayhemMatch y)
            {

                long dateX = x.Properties.LastUpdatedTimeMs;
                long dateY = y.Properties.LastUpdatedTimeMs;

                if (dateX != dateY)
                {
                    // Reversed comparison gives descending order. For example, x at 100 and y at
                    // 200 returns 1, so y sorts before x.
                    return dateY.CompareTo(dateX);
                }

                long xID = 0;
                long yID = 0;

                // If either ID is not a valid Int64, the two matches compare as equal and their
                // relative order is left to the sort.
                if (!System.Int64.TryParse(y.MatchID, out yID) ||
                    !System.Int64.TryParse(x.MatchID, out xID))
                {
                    return 0;
                }

                if (xID == yID)
                {
                    return 0;
                }

                return yID.CompareTo(xID);
            }
        }
    }
}
