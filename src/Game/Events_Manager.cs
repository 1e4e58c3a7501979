/*
 * Singleton that creates special events from the event list in remote constants, drives each
 * event's Update from the app life cycle, and routes UI listeners to events by name. Listeners are
 * kept by event name so one registered before its event exists is attached when the event is
 * created. The manager also selects which running events may change board parameters and shows the
 * follow-up and replay prompts for the event it holds as FallEvent.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using RemoteConstants;
using System;
using System.Linq;
using Systems;
using UnityEngine;
using Widgets;

namespace Game
{
public class Events_Manager : Singleton<Events_Manager>, cyteria.bellevo.framework.IInitializable, ILifeCycleListener, ILoggable
{
    /// <summary>
    /// JSON field names read by EventBase.ReadJSON.
    /// </summary>
    public const string SE_FIELD_ENABLED = "on";
    public const string SE_FIELD_STARTTIME = "starttime";
    public const string SE_FIELD_ENDTIME = "endtime";
    public const string SE_FIELD_TIERED = "IsTieredEvent";
    public const string SE_FIELD_ROLLING_DURATION = "rollingDurationDays";

    public const string SE_FIELD_WELCOME = "welcome.on";
    public const string SE_FIELD_TIMER = "timer.on";
    public const string SE_FIELD_COUNTDOWNLINK = "countdownlink.on";
    public const string SE_FIELD_CHALLENGES = "challenges.on";
    public const string SE_FIELD_RULESLINK = "rules.link";
    public const string SE_FIELD_PRIZESLINK = "prizes.link";
    public const string SE_FIELD_JOINLINK = "raffle.link";
    public const string SE_FIELD_SHARELINK = "share.link";
    public const string SE_FIELD_JOINPOPUP = "joinpopup.on";
    public const string SE_FIELD_TEXTS = "texts";
    public const string SE_FIELD_TASKS_MAX_VALUES = "tasksMaxValues";

    /// <summary>
    /// Used by ReadJSON when the config has no value for the link.
    /// </summary>
    public const string SE_DEFAULT_RULESLINK = "https://challenge.example/en-us/Rules";
    public const string SE_DEFAULT_PRIZESLINK = "https://challenge.example/en-us/Prizes";
    public const string SE_DEFAULT_JOINLINK = "http://www.raffle.example/[#_REDEMPTION_CODE]";
    public const string SE_DEFAULT_SHARELINK= "http://share.example/app";

    /// <summary>
    /// Listeners kept by event name, including ones set before their event exists.
    /// </summary>
    private Dictionary<string, ISpecialEventListener> _specialEventListeners = new Dictionary<string, ISpecialEventListener>();
    private List<EventBase> _events = new List<EventBase>();
    [Inject] public ILifeCycle LifeCycle { get; set; }
    [Inject] public INimbleManager NimbleManager { get; set; }

    public const string FallEventName = "WE2016";
    public FallEventEvent FallEvent { get; private set; }

    public void Initialize(InstanceInitializedCallback initializedCallback = null)
    {
        // If remote constants already arrived, events are created now rather than waiting for the
        // next signal.
        LifeCycle.AddListener(this);
        Singleton<GameSignals>.Instance.NewRemoteConstants.AddListener(OnNewRemoteConstants);

        if (Singleton<RemoteConstantsManager>.Instance.RemoteConstantsReceived)
        {
            OnNewRemoteConstants();
        }

        if (initializedCallback != null)
        {
            initializedCallback(this);
        }
    }

    public override void Shutdown()
    {
        Singleton<GameSignals>.Instance.NewRemoteConstants.RemoveListener(OnNewRemoteConstants);
        // Each event's task listeners are detached before the singleton shuts down.
        foreach (EventBase e in _events)
        {
            e.RemoveTaskSignalsListeners();
        }

        base.Shutdown();
    }

	public void SetSpecialEventListener(string eventName, ISpecialEventListener specialEventListener)
    {
        // The listener is stored even when no event with this name exists yet;
        // OnNewRemoteConstants passes it on later.
        _specialEventListeners[eventName] = specialEventListener;
        EventBase e = _events.Find(ev =>
        {
            return ev.EventName.Equals(eventName);
        });
        if(e != null)
        {
            e.SetSpecialEventListener(specialEventListener);
        }
    }
    #region Json request callbacks

    private void OnNewRemoteConstants()
    {
        string[] scrabbleEvents = Singleton<RemoteConstantsManager>.Instance.GetScrabbleEvents();
        // For an underage user or no event list, every existing event is stopped; none are
        // created.
        if(Singleton<AgeComplianceManager>.Instance.IsUserUnderage() || scrabbleEvents == null)
        {
            foreach (EventBase e in _events)
            {
                e.EventStopped();
            }
            return;
        }

        for(int i = 0; i < scrabbleEvents.Length; i++)
        {
            // Matched by JSON name, so an event already created is not created again when
            // constants are refreshed.
            EventBase e = _events.Find( (EventBase ev) => 
            {
                return ev.JSON_Name.Equals(scrabbleEvents[i]);
            });

            // Only JSON names containing this marker produce an event, and only as a
            // FallEventEvent; events no longer listed are not removed.
            if(e == null && scrabbleEvents[i].Contains("winterEvent"))
            {
                FallEvent = new FallEventEvent(scrabbleEvents[i]);
                _events.Add(FallEvent);

                if(_specialEventListeners.Count > 0)
                {
                    try
                    {
                        // A missing name throws KeyNotFoundException, which the empty catch
                        // ignores, leaving the event without a listener.
                        ISpecialEventListener se = _specialEventListeners[FallEvent.EventName];
                        if(se != null)
                        {
                            FallEvent.SetSpecialEventListener(se);
                        }
                    }
                    catch(Exception) { }
                    
                }
            }
        }
    }

    #endregion

    public void SetupAdditionalBoardParams(Board board, Engine.Match match, ScrabbleMatch scrableMatch)
    {
        // Overrides are cleared first, so only events that qualify below affect this board.
        board.ResetOverrides();
        foreach(EventBase e in _events)
        {
            // An event may change the board only while it is enabled, going and joined.
            if(e.IsEventEnabled && e.IsEventGoing && e.IsEventAccepted)
            {
                FallEventEvent fe = e as FallEventEvent;
                if(fe != null && fe.IsTieredEvent && !fe.AllTiersFullyCompleted)
                {
                    //Tiered events, only get to override boards if not all tiers are completed
                    e.SetupAdditionalBoardParams(board, match, scrableMatch);
                }
                else if(!e.AllTasksCompleted)
                {
                    e.SetupAdditionalBoardParams(board, match, scrableMatch);
                }
            }
        }
    }

    #region ILifeCycleListener methods

    public void LC_OnUpdate(float dt)
    {
        // Each event's Update runs from the life-cycle update.
        foreach (EventBase e in _events)
        {
            e.Update();
        }
    }

    #endregion

    public void ShowFollowupPrompt()
    {
        if(FallEvent != null)
        {
            if(FallEvent.IsTieredEvent)
            {
                // A tiered event never completed shows the how-to-play view; after at least one
                // completion the completion display is tried instead.
                if(SaveManager.Instance.GetInt(FallEvent.EventName + "_CompletionCount", 0) < 1)
                {
                    HowToPlayEventView.Create();
                }
                else
                {
                    FallEvent.TryTriggerEventCompletionDisplay();
                }
            }
            else
            {
                ShowReplayEventPrompt();
            }
        }
    }

    public void ShowReplayEventPrompt()
    {
        // The prompt is skipped, with a logged error, when the event is outside its configured
        // time range.
        if(!Singleton<Events_Manager>.Instance.FallEvent.IsEventRunning)
        {
            UnityEngine.Debug.LogError("Event is no longer running, not showing 'Play Again' popup.");
            return;
        }

        string title = StringManager.Instance.Localize("EVENT_PLAY_AGAIN_TITLE_STRID");
        string body = StringManager.Instance.Localize("EVENT_PLAY_AGAIN_BODY_STRID");
        string originalEventCloseout = StringManager.Instance.Localize("EVENT_PLAY_AGAIN_BUTTON_YES_STRID");        
        string newPlayerPlayAgain = StringManager.Instance.Localize("EVENT_LEAVE_EVENT_TITLE_STRID");
        PopupDlgView dialog = PopupDlgView.CreateYesNo(title, body, newPlayerPlayAgain, originalEventCloseout, true, true);
        // Leave: opts the player out, then fully resets progress, which also schedules the event
        // state to be re-derived.
        dialog.OnYes = () =>
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CONCLUSION_MESSAGE, "Leave");
        
            Singleton<Events_Manager>.Instance.FallEvent.SetPlayerOptedOut();
            Singleton<Events_Manager>.Instance.FallEvent.ResetProgress();
        };

        // Replay: resets without triggering recalculation and keeps the welcome flag, then joins
        // again.
        dialog.OnNo = () =>
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CONCLUSION_MESSAGE, "Replay");
                    
            Singleton<Events_Manager>.Instance.FallEvent.ResetProgress(true, false);
            Singleton<Events_Manager>.Instance.FallEvent.JoinEvent(true);
        };

        // Dismissing the dialog sets the options state and records the choice as "X".
        dialog.OnMisclick = () =>
        {
            Singleton<GameSignals>.Instance.SetEventOptionsState.Post(1, false);
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CONCLUSION_MESSAGE, "X");
        };
    }

    #region ILifeCycleListener methods

    public void LC_OnApplicationQuit()
    {
        // Each event cancels its pending request before the manager stops listening to the life
        // cycle.
        foreach (EventBase e in _events)
        {
            e.Shutdown();
        }

        LifeCycle.RemoveListener(this);
    }

    public void LC_OnPause(bool pause)
    {

    }

    public void LC_OnFocusChanged(bool focus)
    {
    }

    public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
    {
    }

    public void LC_OnUpdateGUI()
    {
    }

    public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
    {
    }

    #endregion
}
}
