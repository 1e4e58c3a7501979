// Stands in for the analytics SDK's game-side manager (RiverManager): each tracking call records the
// event (name and values) and logs it, nothing more. Compiled into the game assembly because some
// calls take game types (moves, matches).
using System.Collections.Generic;
using System.Linq;

namespace cyteria.bellevo.framework
{
    public class RiverManager : Singleton<RiverManager>
    {
        public enum CustomEvents
        {
            EVT_ABOUT_CONTACT_US_INFO,
            EVT_CHAT_OPEN_USAGE_INFO,
            EVT_CHAT_SEND_USAGE_INFO,
            EVT_CNTDWN_XMAS_EVENTBANNER,
            EVT_COINS_PURCHASE_INTENT_INFO,
            EVT_COINS_PURCHASE_VALID_INFO,
            EVT_CONCLUSION_MESSAGE,
            EVT_CUSTOM_BOARDS_INFO,
            EVT_CUSTOM_SKIN_INFO,
            EVT_DL_BONUS_TILE_INFO,
            EVT_DW_BONUS_TILE_INFO,
            EVT_FTUE_IN_XMAS,
            EVT_FTUE_OUT_XMAS,
            EVT_INVITATION_SENT_INFO,
            EVT_MDE_COMPLETION_SHARE_INFO,
            EVT_OPTIONS_LANGUAGE_INFO,
            EVT_OPTIONS_MENU_USE_INFO,
            EVT_OPTIONS_NOTIFICATIONS_INFO,
            EVT_OPTIONS_SCRABBLE_HELP_USAGE_INFO,
            EVT_OPTIONS_SHOW_LAST_OPP_MOVE_USE_INFO,
            EVT_OPTOUT_JOIN_BACK_XMAS,
            EVT_ORIGIN_SIGNON,
            EVT_PLAYER_BESTWORD_USE_INFO,
            EVT_PLAYER_BINGOS_PLAYS_INFO,
            EVT_PLAYER_DICTIONARY_HISTORY_USE_INFO,
            EVT_PLAYER_DICTIONARY_OPEN_USE_INFO,
            EVT_PLAYER_DICTIONARY_WORD_USE_INFO,
            EVT_PLAYER_EXCHANGE_OPEN_USE_INFO,
            EVT_PLAYER_PROFILE_USE_INFO,
            EVT_PLAYER_SHUFFLE_USE_INFO,
            EVT_SOCIAL_POSTS_INFO,
            EVT_SUNSET_MESSAGE_DISPLAYED,
            EVT_TL_BONUS_TILE_INFO,
            EVT_TUTORIAL_STEP_004_INFO,
            EVT_TUTORIAL_STEP_006_INFO,
            EVT_TUTORIAL_STEP_007_INFO,
            EVT_TUTORIAL_STEP_008_INFO,
            EVT_TUTORIAL_STEP_011_INFO,
            EVT_TUTORIAL_STEP_012_INFO,
            EVT_TUTORIAL_STEP_014_INFO,
            EVT_TUTORIAL_STEP_BTN_020_INFO,
            EVT_TUTORIAL_STEP_BTN_021_INFO,
            EVT_TW_BONUS_TILE_INFO,
            EVT_XMAS_LOBBYSCREEN,
            EVT_XMAS_OPTOUT,
            EVT_XMAS_OPTOUT_CHOICE,
            EVT_XMAS_OPTOUT_TIER,
            EVT_XMAS_TASKS_PROGRESS,
            EVT_XMAS_TIER1_COMPLETION,
            EVT_XMAS_TIER2_COMPLETION,
            EVT_XMAS_TIER3_COMPLETION,
            EVT_XMAS_TIER4_COMPLETION,
        }

        private readonly object _lock = new object();
        private readonly List<string> _events = new List<string>();

        /// <summary>Every event recorded so far, as "name(value, value, ...)".</summary>
        public List<string> RecordedEvents
        {
            get
            {
                lock (_lock)
                {
                    return new List<string>(_events);
                }
            }
        }

        private void Record(string name, params object[] values)
        {
            string entry = name + "(" + string.Join(", ", (values ?? new object[0]).Select(v => v == null ? "null" : v.ToString())) + ")";
            lock (_lock)
            {
                _events.Add(entry);
            }
            UnityEngine.Debug.Log("Analytics (stand-in): " + entry);
        }

        public void Initialize()
        {
            Record("Initialize");
        }

        public void SimpleTrackingEvent(CustomEvents customEvent, params object[] values)
        {
            Record(customEvent.ToString(), values);
        }

        public void TutorialTrackingEvent(CustomEvents customEvent, float step, params object[] values)
        {
            Record(customEvent.ToString(), new object[] { step }.Concat(values ?? new object[0]).ToArray());
        }

        public void ComposeAppLoadingTimeEvent(int index, string value, bool send)
        {
            Record("AppLoadingTime", index, value, send);
        }

        public void ComposeAppLoadingCacheEvent(int index, string value, bool send)
        {
            Record("AppLoadingCache", index, value, send);
        }

        public void DisableAppLoadingTimeEvent()
        {
            Record("DisableAppLoadingTime");
        }

        public void MayhemAuthSuccess(string authenticator, string step, string userId)
        {
            Record("MayhemAuthSuccess", authenticator, step, userId);
        }

        public void MayhemAuthFailed(string authenticator, string step, string errorType, string errorMessage)
        {
            Record("MayhemAuthFailed", authenticator, step, errorType, errorMessage);
        }

        public void FacebookLoginDone(string source)
        {
            Record("FacebookLoginDone", source);
        }

        public void IgeStoreVisit(string source)
        {
            Record("IgeStoreVisit", source);
        }

        public void UserTrackingOptOut(bool shareUsage)
        {
            Record("UserTrackingOptOut", shareUsage);
        }

        public void NetworkRequestFailed(string requestType)
        {
            Record("NetworkRequestFailed", requestType);
        }

        public void NetworkRequestDelayed(string delay, string requestType)
        {
            Record("NetworkRequestDelayed", delay, requestType);
        }

        public void OnMoveDone(Engine.Move move)
        {
            Record("MoveDone", move != null ? move.Type.ToString() : "null");
        }

        public void GameStartGameInfo(Game.ScrabbleMatch match)
        {
            Record("GameStart", match != null ? match.MatchID : "null");
        }

        public void GameCompletedGameInfo(bool value)
        {
            Record("GameCompleted", value);
        }

        public void CoinsSpendingInfo(string item, string cost, string balance)
        {
            Record("CoinsSpending", item, cost, balance);
        }

        public void ChatMuteStatus(string matchId, bool muted)
        {
            Record("ChatMuteStatus", matchId, muted);
        }
    }
}
