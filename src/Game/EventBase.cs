/*
 * Base class for timed, remotely configured special events whose progress and flags persist in
 * SaveManager under keys prefixed by the event name. The constructor restores saved state and
 * immediately requests the event's JSON; the request callbacks parse it, mark times for
 * recalculation and call the subclass hook that builds EventTasks. Update, driven each frame by
 * the manager, turns the parsed start and end strings into UTC times once server time is
 * synchronized, then picks EventPlanned, EventStarted or EventStopped and counts minutes down
 * about once a second. A per-player rolling window, stamped on first start, can keep an event
 * going after its configured end time.
 */
using RemoteConstants;
using Systems;
using UnityEngine;
using cyteria.bellevo.framework;
using Network;
using Engine;
using System;
using System.Collections.Generic;
using Utils;
using Widgets;

namespace Game
{
    public abstract class EventBase : ILoggable, IGameDataListener
    {
        /// <summary>
        /// Tier numbers of a tiered event, as kept in TierLevel.
        /// </summary>
        public const int TIER_ONE = 1;
        public const int TIER_TWO = 2;
        public const int TIER_THREE = 3;
        public const int TIER_FOUR = 4;

        /// <summary>
        /// Set by SetSpecialEventListener and handed to each visible task; may be null.
        /// </summary>
        protected ISpecialEventListener _specialEventListener;
        /// <summary>
        /// Becomes true only after SetSpecialEventListener has handed the visible tasks to the
        /// listener.
        /// </summary>
        protected bool _eventsInitialized;

        /// <summary>
        /// Issues the config request; its OnUpdate is pumped from Update, and Shutdown cancels
        /// anything still pending.
        /// </summary>
        private WebClient _client = new WebClient(false);

        /// <summary>
        /// Built by subclasses in CreateAndInitializeEvents; stays null until then, which several
        /// members check for.
        /// </summary>
        protected SpecialEvent_Task[] EventTasks;

        /// <summary>
        /// Copies of the countdowns kept at the last state change; IsEventPlanned reads
        /// _initialMinsTillStart to tell an event that was planned apart from one never scheduled.
        /// </summary>
        private int _initialMinsTillStart;
        private int _initialMinsTillEnd;
        private float _lastUpdateTime;
        private DateTime _startDateTime;
        private DateTime _endDateTime;

        /// <summary>
        /// True from RequestJSON until a success or a second failure; the retry counter allows
        /// exactly one automatic retry.
        /// </summary>
        protected bool _waitingForResponse;
        private int _retryRequestAttempts = 0;
        /// <summary>
        /// Set when a new config is parsed or progress is reset; the next eligible Update clears it
        /// and re-derives the event state.
        /// </summary>
        private bool _needRecalcTimes;
        /// <summary>
        /// Hash of the last config text handled, so an unchanged download is neither parsed nor
        /// used to rebuild tasks again.
        /// </summary>
        private int _prevHash;

        protected int _joinedTime;
        protected bool _welcomePopupShown;
        protected bool _finalPopupShown;
        protected bool _prizeClaimed;
        protected bool _tutorialCompleted;
        protected bool _playerOptedOut;
        /// <summary>
        /// ServerTime.ToBinary() of the moment the player's rolling window began; 0 means not
        /// started.
        /// </summary>
        protected long _binaryRollingDateStart = 0;
        /// <summary>
        /// Keyed by tier numbers 1 to 4, filled in the constructor; Update reads key 4 to treat a
        /// tiered event as finished.
        /// </summary>
        protected Dictionary<int,bool> _tierFinalPopupsShown = new Dictionary<int,bool>();
        protected Dictionary<int,bool> _tierPrizesClaimed = new Dictionary<int,bool>();
        /// <summary>
        /// Persisted as one comma-separated string under the "_Matches" key and cleared by
        /// ResetProgress.
        /// </summary>
        protected List<string> _differentOnlineMatches = new List<string>();
        protected bool _tierCompleted;

        protected string _startTime;
        protected string _endTime;
        protected bool _enabled;
        protected string _rulesLink;
        protected string _prizesLink;
        protected string _joinLink;
        protected string _shareLink;
        protected string _texts;
        protected int[] _tasksMaxValues;

        /// <summary>
        /// Length of the rolling window; ReadJSON replaces it with the configured value.
        /// </summary>
        protected int _rollingDurationDays = 19;
        protected int _rollingDurationMinutes = -1;

        protected bool _listenerSigned = false;

        public string EventName { get; private set; }
        public string JSON_Name { get; private set; }
        public bool IsTieredEvent { get; private set; }
        public int TierLevel { get; private set; }
        /// <summary>
        /// Set only when a downloaded config parses without throwing.
        /// </summary>
        public bool ConfigReceived { get; private set;}


        public EventBase(string eventName, string jsonName)
        {
            EventName = eventName;
            JSON_Name = jsonName;

            // Persisted state is read before any config arrives, so flags survive restarts even if
            // the request fails.
            TierLevel = SaveManager.Instance.GetInt(eventName + "_EventCurrentTier", 1);
            _welcomePopupShown = SaveManager.Instance.GetBool(EventName + "_Welcome", false);
            _finalPopupShown = SaveManager.Instance.GetBool(EventName + "_Final", false);
            _prizeClaimed = SaveManager.Instance.GetBool(EventName + "_EventPrizeClaimed", false);

            // Indexes 1 to 4 match the TIER_ONE to TIER_FOUR constants.
            for(int i = 1; i < 5; i++)
            {
                _tierPrizesClaimed[i] = SaveManager.Instance.GetBool(EventName + "_EventPrizeClaimed" + "_" + i, false);
                _tierFinalPopupsShown[i] = SaveManager.Instance.GetBool(EventName + "_Final" + "_" + i, false);
            }

            _tutorialCompleted = SaveManager.Instance.GetBool(EventName + "_EventTutorialCompleted", false);
            _joinedTime = SaveManager.Instance.GetInt(EventName + "_JoinedTime", 0);
            _playerOptedOut = SaveManager.Instance.GetBool(EventName + "_OptedOut", false);
            _binaryRollingDateStart = SaveManager.Instance.GetLong(EventName + "_RollingStart", 0);
            _tierCompleted = SaveManager.Instance.GetBool(EventName + "_TierEventComplete", false);

            // Empty pieces are skipped, so an empty saved string yields an empty list rather than
            // one blank entry.
            string[] matches = SaveManager.Instance.GetString(EventName + "_Matches", System.String.Empty).Split(',');
            for(int k = 0; k < matches.Length; k++)
            {
                if(!String.IsNullOrEmpty(matches[k]))
                {
                    _differentOnlineMatches.Add(matches[k]);
                }
            }

            // The request starts during construction; results arrive later through
            // OnRequestSucceed or the failure callbacks.
            RequestJSON();
        }

        public abstract void CreateAndInitializeEvents();

        public abstract void AddTaskSignalListeners();

        public abstract void RemoveTaskSignalsListeners();

        public SpecialEvent_Task[] GetEventTasks()
        {
            return EventTasks;
        }

        public void RequestJSON()
        {
            _waitingForResponse = true;

            // Live builds read from the production folder; others use a folder named from
            // Environment.Live in lower case.
            if(DefineConstants.IsLive)
            {
                _client.GETRequest(this, "https://cdn.events-assets.example/events/prod/" + JSON_Name, RequestType.GET_SCRABBLE_EVENT_JSON);
            }
            else
            {
                _client.GETRequest(this, "https://cdn.events-assets.example/events/" + Environment.Live.ToString().ToLower() +"/" + JSON_Name, RequestType.GET_SCRABBLE_EVENT_JSON);
            }
        }

        public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            if (requestType == RequestType.GET_SCRABBLE_EVENT_JSON && gameData.ErrorData == null)
            {
                var webRequestData = gameData as HTTPWebRequestData;     
                // Dedupes by string hash: the same text as last time skips parsing and
                // CreateAndInitializeEvents and only clears the waiting state.
                int hash = webRequestData.rawData.GetHashCode();
                if (hash != _prevHash)
                {
                    _prevHash = hash;
                    // Only a successful parse marks the config as received and schedules time
                    // recalculation; downloading localized strings is started only when the config
                    // named a texts source.
                    if (ParseJSON(webRequestData.rawData))
                    {
                        ConfigReceived = true;
                        _needRecalcTimes = true;
                        if(!String.IsNullOrEmpty(_texts))
                        {
                            StringManager.Instance.DownloadStringsFromWebOrCache(_texts);
                        }
                    }
                    
                    // Runs for any new text, even when parsing failed, so subclasses must cope
                    // with ConfigReceived still false.
                    CreateAndInitializeEvents();
                }
                // Success ends waiting and restores the single retry for the next failure.
                _waitingForResponse = false;
                _retryRequestAttempts = 0;
            }
            else
            {
                HandleFailedJSONRequest();
            }
        }

        public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            HandleFailedJSONRequest();
        }

        public void OnRequestCancelled(RequestType requestType)
        {
            HandleFailedJSONRequest();
        }

        private void HandleFailedJSONRequest()
        {
            // First failure: counter goes 0 to 1 and the request is sent again; a second failure
            // lands in the else branch and just stops waiting.
            if(_retryRequestAttempts <= 0)
            {
                //Don't retry forever
                _retryRequestAttempts++;
                RequestJSON();
            }
            else
            {
                _waitingForResponse = false;
            }
        }

        /// <summary>
        /// Returns True if datetime is within the event's start and end times.
        /// </summary>
        /// True if datetime in range, False otherwise
        public bool IsDateEventInRange(DateTime dateTime)
        {
            return _startDateTime <= dateTime && dateTime <= _endDateTime;
        }

        protected bool ParseJSON(string data)
        {
            // Null or empty text, or any exception from the reader or an override of ReadJSON,
            // returns false.
            if (!String.IsNullOrEmpty(data))
            {
                try
                {
                    JSONDataReader jsonReader = new JSONDataReader(data);
                    jsonReader.Open();

                    ReadJSON(jsonReader);

                    jsonReader.Close();
                    return true;
                }
                catch (Exception) { }
            }
            return false;
        }

        protected virtual void ReadJSON(JSONDataReader jsonReader)
        {
            bool tieredEvent = false;

            // Fields read from the config; subclasses can extend this by overriding and calling
            // the base.
            jsonReader.Read(Events_Manager.SE_FIELD_ENABLED, ref _enabled);
            jsonReader.Read(Events_Manager.SE_FIELD_STARTTIME, ref _startTime);
            jsonReader.Read(Events_Manager.SE_FIELD_ENDTIME, ref _endTime);
            jsonReader.Read(Events_Manager.SE_FIELD_TIERED, ref tieredEvent);
            jsonReader.Read(Events_Manager.SE_FIELD_ROLLING_DURATION, ref _rollingDurationDays);

            // Link fields fall back to the defaults declared on Events_Manager.
            jsonReader.ReadOut(Events_Manager.SE_FIELD_RULESLINK, out _rulesLink, Events_Manager.SE_DEFAULT_RULESLINK);
            jsonReader.ReadOut(Events_Manager.SE_FIELD_PRIZESLINK, out _prizesLink, Events_Manager.SE_DEFAULT_PRIZESLINK);
            jsonReader.ReadOut(Events_Manager.SE_FIELD_JOINLINK, out _joinLink, Events_Manager.SE_DEFAULT_JOINLINK);
            jsonReader.ReadOut(Events_Manager.SE_FIELD_SHARELINK, out _shareLink, Events_Manager.SE_DEFAULT_SHARELINK);

            jsonReader.Read(Events_Manager.SE_FIELD_TEXTS, ref _texts);

            // The max-values array is replaced only when the array has elements, so an empty or
            // absent array keeps the previous values.
            int count = jsonReader.BeginArray(Events_Manager.SE_FIELD_TASKS_MAX_VALUES, null);
            if (count > 0)
            {
                _tasksMaxValues = new int[count];

                for (int i = 0; i < count; i++)
                {
                    jsonReader.ReadNode((string)null, ref _tasksMaxValues[i]);
                    jsonReader.GoToNextArrayElement();
                }

                jsonReader.EndArray();
            }

            // Assigned last, so a read that throws earlier leaves the previous tiered flag in
            // place.
            IsTieredEvent = tieredEvent;
        }

        public virtual bool IsEventPlanned
        {
            get
            {
                // Planned means a start countdown is running and no end countdown; the second
                // clause also counts the moment both countdowns reach zero after a planned start.
                return (MinutesTillStart > 0 && MinutesTillEnd == 0)
                || (MinutesTillStart == 0 && MinutesTillEnd == 0 && _initialMinsTillStart > 0);
            }
        }

        public virtual bool IsEventGoing
        {
            get
            {
                // Going also covers time left in the player's rolling window, so an event can stay
                // going after its configured end time.
                return (Singleton<RealTime_Manager>.Instance.ServerTime > _startDateTime && Singleton<RealTime_Manager>.Instance.ServerTime < _endDateTime) || MinutesTillEnd > 0;
            }
        }

        public virtual bool IsEventRunning
        {
            get
            {
                return Singleton<RealTime_Manager>.Instance.ServerTime > _startDateTime && Singleton<RealTime_Manager>.Instance.ServerTime < _endDateTime;
            }
        }

        public virtual bool IsEventAccepted
        {
            get
            {
                return _joinedTime > 0;
            }
        }

        public bool AllTasksCompleted
        {
            get
            {
                // No tasks built yet counts as not completed; with tasks present, only visible
                // ones are checked, so zero visible tasks counts as completed.
                if(EventTasks == null)
                {
                    return false;
                }

                bool completed = true;
                for (int i = 0; i < EventTasks.Length; i++)
                {
                    if(EventTasks[i].VisibleTask && EventTasks[i].Completed == false)
                    {
                        completed = false;
                        break;
                    }
                }
                return completed;
            }
        }

        public int MinutesTillStart { get; private set; }
        public int MinutesTillEnd { get; protected set; }
        public bool ShouldShowUI { get { return IsEventPlanned || IsEventGoing; } }
        public bool AreAdsAfterPopupDisabled { get; set; }

        public bool Enabled { get { return _enabled; } }
        public string RulesLink { get { return _rulesLink; } }
        public string PrizesLink { get { return _prizesLink; } }
        public string JoinLink { get { return _joinLink; } }
        public string ShareLink { get { return _shareLink; } }

        public virtual bool IsEventEnabled
        {
            get
            {
                return Enabled && !Singleton<AgeComplianceManager>.Instance.IsUserUnderage();
            }
        }

        public void SetSpecialEventListener(ISpecialEventListener specialEventListener)
        {
            // A tiered event completed and marked finished in save gets no listener and no button.
            if(CompletedTieredOptedOut())
            {
                return;
            }
            
            // The tiered-event button is shown only for a player who joined and has not opted out.
            if(IsTieredEvent)
            {
                Singleton<GameSignals>.Instance.DisplayTieredEventButton.Post(!_playerOptedOut && IsEventAccepted);
            }
            
            _specialEventListener = specialEventListener;

            // The listener is stored even when there are no tasks yet, but it is not notified and
            // initialization is not marked.
            if(EventTasks == null || EventTasks[0] == null)
            {
                return;
            }

            // Two passes: count the visible tasks to size the array, then fill it in the original
            // order.
            int visibleTasks = 0;
            for(int i = 0; i < EventTasks.Length; i++)
            {
                if(EventTasks[i].VisibleTask)
                {
                    visibleTasks++;
                }
            }

            SpecialEvent_Task[] visibleEventTasks = new SpecialEvent_Task[visibleTasks];
            visibleTasks = 0;

            for(int i = 0; i < EventTasks.Length; i++)
            {
                if(EventTasks[i].VisibleTask)
                {
                    EventTasks[i].SetSpecialEventListener(specialEventListener);
                    visibleEventTasks[visibleTasks++] = EventTasks[i];
                }
            }

            // With a null listener the tasks still receive null, no notifications are sent, and
            // initialization is still marked.
            if(specialEventListener != null)
            {
                specialEventListener.OnEventEnabled();
                specialEventListener.InitializeAllTasks(visibleEventTasks);
            }
            _eventsInitialized = true;
        }

        DateTime parseTime(string time, DateTime defaultValue)
        {
            try
            {
                // Splits on any of these characters; pieces are read by position as month, day,
                // year, hour and minute, and empty pieces between adjacent separators take
                // positions too.
                string[] times = time.Split(new char[] { '[', ':', '\\', 's', '\\', '.', ']', ' ' });
                // A piece that does not parse becomes 0; a month or day of 0 makes the DateTime
                // constructor throw, and the catch returns the default.
                Int32.TryParse(times[0], out int _month);
                Int32.TryParse(times[1], out int _day);

                Int32.TryParse(times[2], out int _year);
                Int32.TryParse(times[3], out int _hour);
                Int32.TryParse(times[4], out int _minute);

                // Times are taken as UTC and seconds are always zero.
                return new DateTime(_year, _month, _day, _hour, _minute, 0, 0, DateTimeKind.Utc);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public virtual void Update()
        {
            _client.OnUpdate();

            // Recalculation waits for server time sync, since every decision below compares
            // against ServerTime.
            if (IsEventEnabled && _needRecalcTimes && Singleton<RealTime_Manager>.Instance.TimeSyncronized)
            {
                _needRecalcTimes = false;

                // A string that fails to parse gives default(DateTime), the minimum value, so the
                // server time is always later than it.
                _startDateTime = parseTime(_startTime, default(DateTime));
                _endDateTime = parseTime(_endTime, default(DateTime));

                DateTime serverTime = Singleton<RealTime_Manager>.Instance.ServerTime;
                // Read from the saved rolling stamp; 0 when the player's window has not started.
                int rollingTime = GetRemainingRollingEventDuration();

                // A finished tiered event closes down instead of being re-evaluated.
                if(CompletedTieredOptedOut())
                {
                    Singleton<GameSignals>.Instance.CloseDownEvent.Post();
                    _lastUpdateTime = Time.time;
                    return;
                }

                // A tiered event counts as completed once tier 4's final popup has been shown;
                // others use the single final-popup flag.
                bool IsEventCompleted = false;
                if(IsTieredEvent)
                {
                    IsEventCompleted = _tierFinalPopupsShown[4];
                }
                else
                {
                    IsEventCompleted = _finalPopupShown;
                }

                // Stopped needs both the configured end passed and no rolling minutes left; e.g.
                // after the end with 600 rolling minutes left, the next branch runs and the event
                // starts.
                if ((serverTime > _endDateTime && rollingTime <= 0) || IsEventCompleted)
                {
                    EventStopped();
                }
                else if (serverTime > _startDateTime)
                {
                    EventStarted();
                }
                else
                {
                    // Before the start the countdown is set from the remaining time; e.g. 90
                    // seconds to go gives 2 minutes.
                    EventPlanned(_startDateTime - serverTime);
                }

                // Restarts the one-second timer so the countdown step below does not run in the
                // same frame.
                _lastUpdateTime = Time.time;
            }

            //update once per sec
            if (Time.time - _lastUpdateTime > 1f)
            {
                // Countdown step: refresh the remaining minutes from server time at most about
                // once a second.
                _lastUpdateTime = Time.time;

                DateTime serverTime = Singleton<RealTime_Manager>.Instance.ServerTime;
                // The end countdown follows the rolling window, not the configured end time.
                if (MinutesTillEnd > 0)
                {
                    MinutesTillEnd = GetRemainingRollingEventDuration();

                    // Results are checked only when the rolling window has run out and the
                    // configured end has also passed.
                    if (MinutesTillEnd == 0 && serverTime > _endDateTime)
                    {
                        CheckAll_Results();
                    }
                }

                if (MinutesTillStart > 0)
                {
                    // Ceiling to whole minutes, clamped at 0; reaching 0 starts the event from
                    // this step.
                    MinutesTillStart = Math.Max(0, (int)Math.Ceiling((_startDateTime - serverTime).TotalSeconds / 60));
                    if (MinutesTillStart == 0)
                    {
                        EventStarted();
                    }
                }
            }
        }

        public bool CompletedTieredOptedOut()
        {
            // Reads the saved completion flag written by ResetProgress, not the _tierCompleted
            // field.
            return (IsTieredEvent && AllTasksCompleted) && SaveManager.Instance.GetBool(EventName + "_TierEventComplete", false);
        }

        public virtual void EventPlanned(TimeSpan delay)
        {
            // At least 1 minute, so a delay of a few seconds still reads as planned.
            MinutesTillStart = _initialMinsTillStart = System.Math.Max(1, (int)Math.Ceiling(delay.TotalSeconds / 60));
            MinutesTillEnd = _initialMinsTillEnd = 0;

            // Passing true leaves _needRecalcTimes false, so this reset does not trigger another
            // recalculation in the next Update.
            ResetProgress(true);
            SetPlayerOptedOut(false);
        }

        public virtual void EventStarted()
        {
            // The rolling window is stamped only the first time; later starts, including after a
            // restart, resume the same window.
            if (SaveManager.Instance.GetLong(EventName + "_RollingStart", 0) == 0)
            {
                _binaryRollingDateStart = Singleton<RealTime_Manager>.Instance.ServerTime.ToBinary();
                SaveManager.Instance.SetLong(EventName + "_RollingStart",_binaryRollingDateStart);
            }

            MinutesTillStart = _initialMinsTillStart = 0;
            // The end countdown comes from the rolling window, so it runs out _rollingDurationDays
            // days after the stamp.
            MinutesTillEnd = _initialMinsTillEnd = GetRemainingRollingEventDuration();

            // Task listeners are attached only once the event has started.
            AddTaskSignalListeners();
        }

        public virtual void EventStopped()
        {
            // Clears all countdowns; the saved rolling stamp is left for ResetProgress to clear.
            _initialMinsTillEnd = _initialMinsTillStart = MinutesTillEnd = MinutesTillStart = 0;
            _binaryRollingDateStart = 0;

            // Listeners are detached before results are checked.
            RemoveTaskSignalsListeners();
            CheckAll_Results();
        }
        
        protected abstract void CheckAll_Results();

        public virtual void SetPlayerOptedOut(bool optedOut = true)
        {
            // Persisted at once; for tiered events the button is shown again only when opting back
            // in and already joined.
            _playerOptedOut = optedOut;
            SaveManager.Instance.SetBool(EventName + "_OptedOut", _playerOptedOut);
            if (IsTieredEvent)
            {
                Singleton<GameSignals>.Instance.DisplayTieredEventButton.Post(!optedOut && IsEventAccepted);
            }
        }

        public int GetRemainingRollingEventDuration()
        {
            int timeRemaining = 0;
            // A stamp of 0 returns 0 minutes left.
            long startStamp = SaveManager.Instance.GetLong(EventName + "_RollingStart", 0);
            if(startStamp != 0)
            {
                DateTime rollingStart = DateTime.FromBinary(startStamp);
                DateTime rollingEnd = rollingStart.AddDays(_rollingDurationDays);
                DateTime currentTime = Singleton<RealTime_Manager>.Instance.ServerTime;

                // Ceiling to whole minutes, clamped at 0; e.g. 90 seconds left reads as 2, and any
                // time past the end reads as 0.
                timeRemaining = Math.Max(0, (int)Math.Ceiling((rollingEnd - currentTime).TotalSeconds / 60));
            }

            return timeRemaining;
        }

        /// <summary>
        /// Resets all progress on tasks and events.
        /// Does not reset options on if tutorial has been completed.
        /// </summary>
        public virtual void ResetProgress(bool recalc = false, bool showWelcomeScreen = true)
        {
            // Each cleared value is written to save at once, so a restart does not restore old
            // progress.
            _differentOnlineMatches.Clear();
            SaveManager.Instance.SetString(EventName + "_Matches", System.String.Empty);

            // The welcome flag is kept when showWelcomeScreen is false, so a replaying player
            // skips the welcome screen.
            if (showWelcomeScreen)
            {
                _welcomePopupShown = false;
                SaveManager.Instance.SetBool(EventName + "_Welcome", _welcomePopupShown);
            }

            _finalPopupShown = false;
            SaveManager.Instance.SetBool(EventName + "_Final", _finalPopupShown);

            _prizeClaimed = false;
            SaveManager.Instance.SetBool(EventName + "_EventPrizeClaimed", _prizeClaimed);

            _joinedTime = 0;
            SaveManager.Instance.SetInt(EventName + "_JoinedTime", 0);
            _binaryRollingDateStart = 0;
            SaveManager.Instance.SetLong(EventName + "_RollingStart", _binaryRollingDateStart);

            SaveManager.Instance.SetBool(EventName + "_DisplayCompletion", false);
            SaveManager.Instance.SetBool(EventName + "_TaskListEventOptions", false);

            // A tiered event at tier 4 with all visible tasks done is marked finished, and its
            // tasks are not reset.
            if(IsTieredEvent && AllTasksCompleted && TierLevel == 4)
            {
                SaveManager.Instance.SetBool(EventName + "_TierEventComplete", true);
            }
            else if (EventTasks != null)
            {
                for (int i = 0; i < EventTasks.Length; i++)
                {
                    EventTasks[i].ResetProgress(false);
                }
            }
            
            SaveManager.Instance.SetInt(EventName + "_DebugRollingDurationMinutes", 0, true);
            _rollingDurationMinutes = 0;

            SaveManager.Instance.SetBool(EventName + "_Completed", false, true);
            
            // With recalc false, the default, the next Update re-derives the event state; with
            // true it does not.
            _needRecalcTimes = !recalc;
        }

        public virtual double GetRemainingEventMinutes()
        {
            // Negative once the configured end has passed; the rolling window is not considered.
            return (_endDateTime - Singleton<RealTime_Manager>.Instance.ServerTime).TotalMinutes;
        }

        public virtual DateTime GetEndDate()
        {
            return _endDateTime;
        }

        public void ReconcileSavedTierLevel()
        {
            // Reloads the tier from save, defaulting to 0 if nothing is saved, and announces it.
            TierLevel = SaveManager.Instance.GetInt(EventName + "_EventCurrentTier", 0);
            Singleton<GameSignals>.Instance.TierIncremented.Post(TierLevel);
        }

        public void IncrementTierLevelSaveOnly()
        {
            // Writes the next tier to save only; TierLevel itself changes when
            // ReconcileSavedTierLevel runs.
            SaveManager.Instance.SetInt(EventName + "_EventCurrentTier", TierLevel + 1, true);
        }

        public virtual void Shutdown() 
        {
            // Cancels the pending config request made by this event.
            _client.CancelRequests(this);
        }

        public virtual void SetupAdditionalBoardParams(Board board, Match match, ScrabbleMatch scrableMatch) { }
    }
}
