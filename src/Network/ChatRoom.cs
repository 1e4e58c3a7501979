/*
 * Keeps the chat of one online match. It fetches chat entries from the Mayhem client, stores them
 * with their IDs, counts unread messages from other users and posts signals for new messages,
 * downloads, unread counts, mute changes and errors. The client answers through the
 * IGameDataListener callbacks, which clear the in-progress flag and route results by request type.
 * Loading happens only in the running state, which is set through Enabled and toggled by Pause and
 * Resume. Posting, loading and ChatMuted reach the client through OnlineMatch, so it must be set
 * before they are used.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using UnityEngine;
using Utils;
using Game;
using Network;

namespace Network
{
    public class ChatRoom : IGameDataListener, ILoggable
    {
        public enum State
        {
            stateStopped,
            stateRunning,
            statePause
        }

        private Game.OnlineMatch _onlineMatch = null;
        private ChatRoom.State _state;

        /// <summary>
        /// IDs of all stored entries, in arrival order; used to skip duplicates and, through its
        /// last element, as the starting point for incremental loads.
        /// </summary>
        private List<int> _chatIDs = new List<int>();
        private List<MayhemChatEntryData> _chatEntries = new List<MayhemChatEntryData>();
        private Signal<MayhemChatEntryData> _chatMessageSignal;
        private Signal _chatRoomDownloaded;
        private Signal _chatErrorSignal;
        private Signal<int> _newChatMessageCountUpdated;
        private Signal<bool> _muteStatusChanged;
        /// <summary>
        /// Unread messages from other users since the last reset, sent through
        /// NewChatMessageCountUpdated each time UpdateChatEntryData raises it.
        /// </summary>
        private int _unreadMessagesCount = 0;

        /// <summary>
        /// Keeps get-chat-room requests from overlapping; LoadLastMessage does nothing while it is
        /// set.
        /// </summary>
        private bool _requestInProgress = false;

        public ChatRoom()
        {
            ListSignals listSignals = cyteria.bellevo.framework.Singleton<ListSignals>.Instance;
            this._chatMessageSignal = listSignals.ChatMessageSignal;
            this._chatRoomDownloaded = listSignals.ChatRoomDownloaded;
            this._newChatMessageCountUpdated = listSignals.NewChatMessageCountUpdated;
            this._muteStatusChanged = listSignals.MuteStatusChanged;

            NetworkErrorsStateSignals errorsSignals = cyteria.bellevo.framework.Singleton<NetworkErrorsStateSignals>.Instance;
            this._chatErrorSignal = errorsSignals.NetworkMayhemGetChatRoomError;

            this._state = ChatRoom.State.stateStopped;
        }

        /// <summary>
        /// Clears only the stored entries and IDs; the state, unread counter and match stay as they
        /// are, and the next load fetches the whole room again.
        /// </summary>
        public void Unload()
        {
            this._chatIDs.Clear();
            this._chatEntries.Clear();
        }

        /// <summary>
        /// Returns the live list, so callers also see entries added later.
        /// </summary>
        public List<MayhemChatEntryData> Messages
        {
            get
            {
                return this._chatEntries;
            }
        }

        private MayhemMatch MayhemMatch 
        {
            get
            {
                return this._onlineMatch != null ? this._onlineMatch.MayhemMatch : null;
            }
        }

        public Game.OnlineMatch OnlineMatch
        { 
            get
            {
                return this._onlineMatch;
            }
            set
            {
                this._onlineMatch = value;
            }
        }

        /// <summary>
        /// Acts only when more entries are stored than the count OnlineMatch holds: it saves the
        /// count, zeroes the unread counter and sends 0. Otherwise the counter is left unchanged.
        /// </summary>
        public void AllMessagesShowed()
        {
            if(ChatMsgCount > OnlineMatch.GetChatMsgCount())
            {
                OnlineMatch.SerializeChatMsgCount();
                ResetUnreadMessagesCounter();
                _newChatMessageCountUpdated.Send(0);
            }
        }

        public void ResetUnreadMessagesCounter()
        {
            _unreadMessagesCount = 0;
        }

        /// <summary>
        /// Adds unseen entries and raises the unread counter by the number of messages from other
        /// users. On the first batch, when no IDs were stored yet, the count that OnlineMatch holds
        /// is subtracted unless the result would be negative. For example, a first batch with 8
        /// messages from others and a held count of 5 adds 3, a first batch with 4 and a held count
        /// of 5 adds 4, and any later batch with 2 adds 2.
        /// </summary>
        public void UpdateChatEntryData(MayhemChatRoomData chatRoomData)
        {
            int unreadMsgCount = 0, diffMsgCount = 0;
            bool allMessagesWasPushed = (_chatIDs.Count == 0);

            foreach (MayhemChatEntryData chatEntryData in chatRoomData.ChatEntries)
            {
                if (!IsOldMessage(chatEntryData.ChatEntryID))
                {
                    AddMessageToList(chatEntryData);
                    if(chatEntryData.UserId != MayhemMatch.Client.LoggedUserMayhemId)
                        unreadMsgCount++;
                }
            }

            // A batch with only the user's own messages or only known IDs changes nothing and
            // sends no count.
            if(unreadMsgCount != 0)
            {
                int dataHoldingMsgCount = OnlineMatch.GetChatMsgCount();
                diffMsgCount = unreadMsgCount - dataHoldingMsgCount;
                allMessagesWasPushed = (allMessagesWasPushed && !(diffMsgCount < 0));
                int numMsgsToMakeUnread = allMessagesWasPushed ? diffMsgCount : unreadMsgCount;
                _unreadMessagesCount += numMsgsToMakeUnread;
                _newChatMessageCountUpdated.Send(_unreadMessagesCount);
            }
        }

        public void PostChatMessage(string stringMessage)
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CHAT_SEND_USAGE_INFO, MatchSessionManager.Instance.CurrentMatch.MatchID);
            MayhemMatch.Client.PostChatEntry(this, MayhemMatch.Properties.ChatRoomURI, MayhemMatch.Client.LoggedUserMayhemId, stringMessage);
        }

        public void PostChatMuteStatus(bool muteChat)
        {
            RiverManager.Instance.ChatMuteStatus(MatchSessionManager.Instance.CurrentMatch.MatchID, muteChat);
            MayhemMatch.Client.PostChatMuteStatus(this, MayhemMatch.Properties.ChatRoomURI, MayhemMatch.Client.LoggedUserMayhemId, muteChat);
        }

        /// <summary>
        /// Runs only in the running state with no request outstanding. With no stored IDs it
        /// fetches the whole room; otherwise it asks for the entries after the last stored ID.
        /// </summary>
        public void LoadLastMessage()
        {
            if(this._state == ChatRoom.State.stateRunning && !this._requestInProgress)
            {
                int msgCnt = _chatIDs.Count;
                if(msgCnt == 0)
                {
                    //Load first time all
                    if(!string.IsNullOrEmpty(MayhemMatch.Properties.ChatRoomURI))
                    {
                        MayhemMatch.Client.GetChatRoom(this, MayhemMatch.Properties.ChatRoomURI, string.Empty);
                        this._requestInProgress = true;
                    }
                    else
                        this.LogError("ChatRoomURI is empty!");
                }
                else
                {
                    if(OnlineMatch != null)
                    {
                        //Load only new
                        string url = "/chatrooms/" + OnlineMatch.MatchID + "/" + "chatentries";
                        string parameter = _chatIDs.Last().ToString();
                        MayhemMatch.Client.GetChatRoom(this, url, parameter);
                        // Set only when a request went out; a get-chat-room callback clears it.
                        this._requestInProgress = true;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels every request this room has with the client, when a match is set.
        /// </summary>
        public void Cancel()
        {
            if(this.MayhemMatch != null)
                this.MayhemMatch.Client.CancelRequests(this);
            // A cancelled request never calls back, so the room must not stay marked as loading.
            this._requestInProgress = false;
        }

        /// <summary>
        /// Setting true always moves to running, even from pause, and setting false stops the room;
        /// reading returns true while paused.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this._state != ChatRoom.State.stateStopped;
            }
            set
            {
                this._state = value ? ChatRoom.State.stateRunning : ChatRoom.State.stateStopped;
            }
        }

        /// <summary>
        /// Any status string other than "MUTE" counts as not muted.
        /// </summary>
        public bool ChatMuted
        {
            get
            {
                return MayhemMatch.LoggedUserChatMuteStatus == "MUTE";
            }
            set
            {
                MayhemMatch.LoggedUserChatMuteStatus = (value ? "MUTE" : "ENABLED");
            }
        }

        /// <summary>
        /// Pause and Resume only switch between running and pause; a stopped room stays stopped.
        /// </summary>
        public void Resume()
        {
            if(this._state == ChatRoom.State.statePause)
            {
                this._state = ChatRoom.State.stateRunning;
            }
        }

        public void Pause()
        {
            if(this._state == ChatRoom.State.stateRunning)
            {
                this._state = ChatRoom.State.statePause;
            }
        }

        /// <summary>
        /// Routes a finished request by its type. Token-invalid errors are dropped silently and
        /// other errors go to OnError. The in-progress flag for get-chat-room is cleared before the
        /// error check, so a failed load does not block the next one.
        /// </summary>
        public virtual void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            NetworkError errCode = NetworkUtils.GetError(gameData);

            if(requestType == RequestType.MAYHEM_GET_CHAT_ROOM)
                _requestInProgress = false;

            if(errCode == NetworkError.errorNone)
            {
                if(requestType == RequestType.MAYHEM_GET_CHAT_ROOM)
                {
                    HTTPMayhemChatRoomData httpChatRoomData = gameData as HTTPMayhemChatRoomData;
                    if(httpChatRoomData.ChatRoom.ChatEntries.Count > 0)
                    {
                        UpdateChatEntryData(httpChatRoomData.ChatRoom);
                        // Posted whenever the response holds at least one entry, even if all of
                        // them were already known.
                        _chatRoomDownloaded.Post();
                    }         
                }
                else if(requestType == RequestType.MAYHEM_POST_CHAT_ENTRY)
                {
                    if(gameData.ResultCode == 0)
                    {
                        // A successful post triggers an incremental load, which is skipped while a
                        // load is outstanding or the room is not running.
                        LoadLastMessage();
                    }
                }
                else if (requestType == RequestType.MAYHEM_POST_CHAT_MUTESTATUS)
                {
                    HTTPMayhemPostData httpChatMuteData = gameData as HTTPMayhemPostData;
                    if(gameData.ResultCode == 0)
                    {
                        // The response's Post.URI becomes the new mute status string, which is
                        // then posted and saved on the match.
                        MayhemMatch.LoggedUserChatMuteStatus = httpChatMuteData.Post.URI;
                        _muteStatusChanged.Post(ChatMuted);
                        OnlineMatch.SerializeIsChatMuted(ChatMuted);
                    }
                }
            }
            else if(errCode != NetworkError.errorMayhemTokenInvalid)
            {
                OnError(requestType, errCode);
            }
        }

        /// <summary>
        /// Transport failures reach OnError as errorUnknow.
        /// </summary>
        public virtual void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            if(requestType == RequestType.MAYHEM_GET_CHAT_ROOM)
                _requestInProgress = false;

            if (this.IsLogEnabled()) this.LogWarning("OnRequestFailed() code: " + code.ToString());
            OnError(requestType, NetworkError.errorUnknow);
        }

        public virtual void OnRequestCancelled(RequestType requestType)
        {
            if(requestType == RequestType.MAYHEM_GET_CHAT_ROOM)
                _requestInProgress = false;

            if (this.IsLogEnabled()) this.Log("ChatRoom Error! - OnRequestCancelled()");
        }

        public int ChatMsgCount
        {
            get
            {
                return _chatIDs.Count;
            }
        }

        protected bool IsOldMessage(int chatEntryID)
        {
            return _chatIDs.Contains(chatEntryID);
        }

        /// <summary>
        /// Date is taken as milliseconds before now: a Date of 60000 gives 600,000,000 ticks, which
        /// is one minute, so the entry shows as posted one minute ago. The finally block stores and
        /// signals the entry even when the date text cannot be built, without setting
        /// RealLocalDate.
        /// </summary>
        protected void AddMessageToList(MayhemChatEntryData chatEntryData)
        {
            try
            {
                TimeSpan ts = new TimeSpan(chatEntryData.Date * TimeSpan.TicksPerMillisecond);
                DateTime posted = DateTime.Now - ts;
                chatEntryData.RealLocalDate = CultureUtils.GetLocalizedDateString(posted, true);
            }
            catch(FormatException)
            {
                if (this.IsLogEnabled()) this.LogError("invalid date format " + chatEntryData.Date);
            }
            catch (OverflowException) {
                if (this.IsLogEnabled()) this.LogError("overflow timespan " + chatEntryData.Date);
            }
            finally
            {
                _chatIDs.Add(chatEntryData.ChatEntryID);
                _chatEntries.Add(chatEntryData);
                _chatMessageSignal.Post(chatEntryData);
            }
        }

        /// <summary>
        /// A failed post shows the default message for the error, and a failed mute change re-posts
        /// the current ChatMuted value, which has not changed. Any other request posts the
        /// chat-room error signal.
        /// </summary>
        protected void OnError(RequestType requestType, NetworkError error)
        {
            if (requestType == RequestType.MAYHEM_POST_CHAT_ENTRY)
            {
                Signal errorSignal = NetworkUtils.GetDefaultErrorMsg(error);
                errorSignal.Post();
            }
            else if (requestType == RequestType.MAYHEM_POST_CHAT_MUTESTATUS)
            {
                _muteStatusChanged.Post(ChatMuted);
            }
            else
            {
                _chatErrorSignal.Post();
            }
        }
    }
}
