/*
 * Builds and maintains the row of player cards for the current match. CreatePlayersList either
 * refreshes the existing cards in place or hands them back and builds separators, left or right
 * cards and an optional timer area from cached prefabs, giving each card click handlers that
 * depend on the kind of player. The other public methods walk _players, which holds one card per
 * user in display order, and mostly look users up by each card's PlayerIndex. SetScoresForEOG sets
 * _isUpdateLocked, which stops score refreshes until CreatePlayersList rebuilds. The two
 * before-animation methods take the last move's score off opponent cards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Audio;
using Engine;
using cyteria.bellevo.framework;
using Game;
using Game.Extensions;
using Network;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utils;
using Widgets;

public class GameWindowPlayers : MonoBehaviour
{
    /// <summary>
    /// When true and the mode is not pass-and-play, users are ordered local player first, and the
    /// loop index rather than user.Index decides separators and right-card placement.
    /// </summary>
    [SerializeField] bool _localUserAlwaysLeftCard = true;

    const String PLAYER_CARD_SEPARATOR_PATH = "Prefabs/UI/Game/PlayerCardSeparator";
    const String PLAYER_CARD_RIGHT_PATH = "Prefabs/UI/Game/PlayerCardRight";
    const String PLAYER_CARD_LEFT_PATH = "Prefabs/UI/Game/PlayerCardLeft"; 
    const String TIMER_AREA_PATH = "Prefabs/UI/Game/TimerArea";
    /// <summary>
    /// Minimum separator widths; the wide one is used in timer mode, where the timer area is also
    /// appended after the cards.
    /// </summary>
    const Single WIDE_SEPARATOR_WIDTH = 50.0f;
    const Single NORMAL_SEPARATOR_WIDTH = 7.0f;
    
    private RectTransform _rectTransform;
    private ScrabbleMatch _match;
    /// <summary>
    /// Set only by SetScoresForEOG; while set, UpdatePlayers and the in-place refresh path of
    /// CreatePlayersList do nothing. Cleared only when CreatePlayersList rebuilds.
    /// </summary>
    private Boolean _isUpdateLocked;
    /// <summary>
    /// Stays false until a remote online card with a real name is built. While false, every
    /// CreatePlayersList call rebuilds the cards even for the same match, so a card built while the
    /// opponent was still awaited gets replaced along with its handlers.
    /// </summary>
    private Boolean _remotePlayerReady;

    /// <summary>
    /// Cards in display order, matching the users list used when they were built;
    /// UpdatePlayersNames relies on that index pairing.
    /// </summary>
    private readonly List<PlayerBackScript> _players = new List<PlayerBackScript>();
    /// <summary>
    /// Separators and the timer area, handed back to ResourceCache on release; player cards go
    /// through PlayerBackScript.Release instead.
    /// </summary>
    private readonly List<GameObject> _resources = new List<GameObject>();
    /// <summary>
    /// One shared delegate instance, so RemoveListener can detach it for pass-and-play and waiting
    /// users; a new lambda would not match the one added.
    /// </summary>
    private readonly UnityEngine.Events.UnityAction _actionClickSound = () => AudioSignals.Instance.Button.Send();
    
    public List<PlayerBackScript> PlayerBacks
    {
        get { return _players; }
    }

    public RectTransform RectTransform
    {
        get
        {
            // Cached on first access; stays null if the transform is not a RectTransform.
            if (_rectTransform == null)
            {
                _rectTransform = transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    /// <summary>
    /// Buttons of the built cards, used only by SetInteractable.
    /// </summary>
    private readonly List<BrandedButton> _playerCards = new List<BrandedButton>();

    public void SetInteractable(Boolean interactable)
    {
        foreach (var playerCard in _playerCards)
        {
            playerCard.Interactable = interactable;
        }
    }

    public bool LocalUserAlwaysLeftCard
    {
        get { return _localUserAlwaysLeftCard; }
        set { _localUserAlwaysLeftCard = value; }
    }

    public void OnEnable()
    {
        // Subscribed on enable and removed on disable, so a disabled window does not refresh names
        // when the language changes.
        GameSignals.Instance.LanguageSelected.AddListener(OnLanguageSelected);
    }

    public void OnDisable()
    {
        GameSignals.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
    }

    private void OnLanguageSelected(LangID langID)
    {
        UpdatePlayersNames();
    }

    /// <summary>
    /// Refreshes the cards in place when the match, card count and remote readiness all still hold;
    /// otherwise releases everything and rebuilds. canUpdateLocalUserScore only affects the refresh
    /// path.
    /// </summary>
    public void CreatePlayersList(bool canUpdateLocalUserScore)
    {
        ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
        // Compared before _match is overwritten, so the check reflects the previous call's match.
        Boolean prevMatchEqual = _match == match;
        _match = match;

        // Example: in the narrow portrait layout, four users hide avatars while two show them;
        // every other layout always shows them.
        Boolean drawAvatars = DisplayManager.Instance.Layout != DisplayManager.EnumLayout.PortraitNarrow
                                || match.UsersCount <= 2;

        var onlineMatch = match as OnlineMatch;
        Boolean turnMode = onlineMatch != null && onlineMatch.IsTimerMode();

        IList<ScrabbleUser> users = match.Users;
        if (LocalUserAlwaysLeftCard && EngineAPI.Instance.MatchMode != MatchMode.gameModePassAndPlay)
        {
            users = match.Users.AsLocalPlayerFirstReadOnlyList();
        }

        // In-place refresh: nothing is created, the existing cards are updated by position.
        if (prevMatchEqual && (_players.Count == users.Count) && _remotePlayerReady)
        {
            if (_isUpdateLocked)
            {
                return;
            }
            for (int i = 0; i < users.Count; ++i)
            {
                var user = users[i];
                var playerBack = _players[i];
                // Both gates must pass; with either false the card keeps its shown score, which
                // lets callers hold a score back.
                if (GameWindowState.Instance.CanUpdateUserScore() && canUpdateLocalUserScore)
                {
                    playerBack.UserScore = user.Points;
                }
                playerBack.DrawAvatars = drawAvatars;
                playerBack.IsActiveUser = (match.CurrentUser == user);
                playerBack.DisplayName = user.OnlinePlayerName(match);
                playerBack.UpdateAvatar(user, match.SessionType);
            }

            return;
        }

        // A rebuild always clears the end-of-game lock.
        _isUpdateLocked = false;

        ReleaseResources();

        for (int i = 0; i < users.Count; ++i)
        {
            var user = users[i];
            // Example: with local-first ordering and three users, the local user with Index 2
            // comes first with index 0, so it gets no separator and the other two each get one.
            int index = LocalUserAlwaysLeftCard ? i : user.Index;
            if (index != 0)
            {
                // A separator is placed before every card whose index is nonzero.
                var go = ResourceCache.Instance.GetFromCache(PLAYER_CARD_SEPARATOR_PATH);
                _resources.Add(go);
                go.transform.SetParent(transform);
                go.transform.localScale = Vector3.one;
                var layout = go.GetComponent<LayoutElement>();
                if (layout != null)
                {
                    layout.minWidth = turnMode ? WIDE_SEPARATOR_WIDTH : NORMAL_SEPARATOR_WIDTH;
                }
                go.name += user.Index.ToString();
            }

            // Example: in a two-player match the card with index 1 uses the right prefab; with
            // three or more users every card uses the left prefab.
            Boolean drawRightCard = match.UsersCount <= 2 && index > 0;

            var playerCardPrefabPath = drawRightCard ? PLAYER_CARD_RIGHT_PATH : PLAYER_CARD_LEFT_PATH;
            var playerCard = ResourceCache.Instance.GetFromCache(playerCardPrefabPath);
            playerCard.transform.SetParent(transform);
            playerCard.transform.localScale = Vector3.one;
            playerCard.name += user.Index.ToString();

            var playerBack = playerCard.GetComponent<PlayerBackScript>();
            _players.Add(playerBack);
            // Clears whatever the cached object holds before its fields are set.
            playerBack.Reset();
            playerBack.PlayerIndex = user.Index;
            playerBack.DrawAvatars = drawAvatars;
            playerBack.IsLocal = user.IsLocal;
            playerBack.IsActiveUser = (user == match.CurrentUser);
            playerBack.DisplayName = user.OnlinePlayerName(match);
            playerBack.UpdateAvatar(user, match.SessionType);

            // Unlike the refresh path, the build path ignores canUpdateLocalUserScore.
            if (GameWindowState.Instance.CanUpdateUserScore())
            {
                playerBack.UserScore = user.Points;
            }

            _playerCards.Add(playerBack.BrandedButton);

            // The click sound is attached first for every card; two branches below detach it
            // again.
            playerBack.BrandedButton.OnClick.AddListener(_actionClickSound);

            var onlineUser = user as OnlineUser;
            // The local online user's card opens their own profile from the match's user object.
            if (onlineUser != null && onlineUser.IsLocal)
            {
                playerBack.BrandedButton.OnClick.AddListener(() => 
                    UISignals.Instance.ProfileWindow.Post(onlineUser.User));

            }
            else if (onlineUser != null && !onlineUser.IsWaitingUser && playerBack.DisplayName != String.Empty.AvatarRandomNameIfNull())
            {
                // NETWORK PLAYER
                _remotePlayerReady = true;
                // A remote online player with a real name marks the remote side ready. On click it
                // needs a connection, then prefers the contacts-list entry with the same MayhemID
                // and falls back to the match's user object.
                playerBack.BrandedButton.OnClick.AddListener(() =>
                {
                    if (!NetworkState.IsConnectedToMayhem())
                    {
                        NetworkErrorsSignals.Instance.NoNetworkUI.Post();
                        return;
                    }

                    User userFromContacts = NetworkClient.Instance.ContactsList.Users.FirstOrDefault(x => x.MayhemID == onlineUser.MayhemID);
                    if (userFromContacts != null)
                    {
                        UISignals.Instance.ProfileWindow.Post(userFromContacts);
                    }
                    else
                    {
                        UISignals.Instance.ProfileWindow.Post(onlineUser.User);
                    }
                });
            }
            else
            {
                // Captured by the popup lambdas below and used when the card is clicked.
                StringManager stringManager = StringManager.Instance;

                // && binds tighter than ||, so this fires for a waiting online user or for any
                // user whose display name equals the placeholder made from an empty string. It
                // clears remote readiness, so the next CreatePlayersList call rebuilds.
                if (onlineUser != null && onlineUser.IsWaitingUser || playerBack.DisplayName == String.Empty.AvatarRandomNameIfNull())
                {
                    _remotePlayerReady = false;
                    playerBack.BrandedButton.OnClick.AddListener(() =>
                        {
                            String title = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_TITLE_STRID");
                            String body = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_AWAITING_OPPONENT_STRID");
                            String action = stringManager.Localize("OPTNS_BTN_CLS_STRID");
                            PopupDlgView.Create(title, body, action, true, TextAnchor.MiddleCenter, false, false);
                        });
                }
                else if (onlineUser != null && onlineUser.IsGuestUser)
                {
                    // Guest online opponents get the not-logged-in popup.
                    playerBack.BrandedButton.OnClick.AddListener(() =>
                        {
                            String title = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_TITLE_STRID");
                            String body = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_NOT_LOGGED_IN_STRID");
                            String action = stringManager.Localize("OPTNS_BTN_CLS_STRID");
                            PopupDlgView.Create(title, body, action, true, TextAnchor.MiddleCenter, false, false);
                        });
                }
                else if (user.IsAI)
                {
                    // AI PLAYER
                    playerBack.BrandedButton.OnClick.AddListener(() =>
                        {
                            String title = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_TITLE_STRID");
                            // The [DIFFICULTY] marker is replaced by a line break plus the
                            // localized name from GetAIDifficultyLevel.
                            String cpu = stringManager.Localize("GSCN_TXT_PLYRCRD_OPPONENT_CPU_STRID").Replace("[DIFFICULTY]",
                                                                                                               "\n" + stringManager.Localize(GetAIDifficultyLevel(user.PlayerType)));
                            String action = stringManager.Localize("OPTNS_BTN_CLS_STRID");
                            PopupDlgView.Create(title, cpu, action, true, TextAnchor.MiddleCenter, false, false);
                        });
                }
                else if (user.IsLocal && match.SessionType == MatchMode.gameModePassAndPlay)
                {
                    // LOCAL PLAYER in Pass-And-Play
                    playerBack.BrandedButton.OnClick.RemoveListener(_actionClickSound);
                }
                else if (onlineUser != null && onlineUser.IsWaitingUser)
                {
                    // WAITING USER
                    playerBack.BrandedButton.OnClick.RemoveListener(_actionClickSound);
                }
                else if (user.IsLocal)
                {
                    // LOCAL PLAYER in Networking or Vs-CPU   
                    playerBack.BrandedButton.OnClick.AddListener(() =>
                    {
                        // In free builds the profile popup needs a connection; otherwise it opens
                        // with no user set.
                        if (DefineConstants.IsFree && !NetworkState.IsConnectedToMayhem())
                        {
                            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
                            return;
                        }
                        PopupView.ShowPopup<ProfilePopupView>(null).SetUser(null);
                    });
                }
            }
        }

        // The timer area goes after all cards; zero offsets stretch it to the parent's rectangle,
        // and it is bound to the online match.
        if (turnMode)
        {
            var go = ResourceCache.Instance.GetFromCache(TIMER_AREA_PATH);
            _resources.Add(go);
            var ct = go.transform as RectTransform;
            ct.SetParent(transform);
            ct.localScale = Vector3.one;
            ct.offsetMin = Vector2.zero;
            ct.offsetMax = Vector2.zero;
            var tas = go.GetComponent<TimerAreaScript>();
            tas.AttachedMatch = onlineMatch;
        }
    }

    /// <summary>
    /// Refreshes scores and the active marker, looking users up by each card's PlayerIndex, so
    /// display order does not matter here.
    /// </summary>
    public void UpdatePlayers()
    {
        ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
        if (match == null)
        {
            return;
        }

        if (_isUpdateLocked)
        {
            return;
        }

        for (int i = 0; i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            // Needs PlayerIndex to be a valid index into match.Users.
            playerBack.UserScore = match.Users[playerBack.PlayerIndex].Points;
            playerBack.IsActiveUser = (match.CurrentUser.Index == playerBack.PlayerIndex);
        }
    }

    public void UpdatePlayersNames()
    {
        ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
        if (match == null)
        {
            return;
        }

        // Same ordering rule as CreatePlayersList, so positions line up with _players.
        IList<ScrabbleUser> users = match.Users;
        if (LocalUserAlwaysLeftCard && EngineAPI.Instance.MatchMode != MatchMode.gameModePassAndPlay)
        {
            users = match.Users.AsLocalPlayerFirstReadOnlyList();
        }
        
        // If the counts differ nothing is updated, and the cards keep their old names until a
        // rebuild.
        if (_players.Count == users.Count)
        {
            for (int i = 0; i < users.Count; ++i)
            {
                var user = users[i];
                var playerBack = _players[i];
                playerBack.DisplayName = user.OnlinePlayerName(match);
                playerBack.UpdateAvatar(user, match.SessionType);
            }
        }
    }

    public void ReleaseResources()
    {
        // Each card is reset and released, then the list is emptied so a rebuild starts from
        // nothing.
        for (int i = 0; i < _players.Count; ++i)
        {
            PlayerBackScript playerBack = _players[i];
            playerBack.Reset();
            playerBack.Release();
        }
        _players.Clear();

        for (int i = 0; i < _resources.Count; ++i)
        {
            GameObject go = _resources[i];
            ResourceCache.Instance.PutBack(go);
        }

        _resources.Clear();
    }

    /// <summary>
    /// users is indexed by each card's PlayerIndex; if the count differs the method returns without
    /// setting the lock.
    /// </summary>
    public void SetScoresForEOG(ReadOnlyCollection<ScrabbleUser> users)
    {
        if (users.Count != _players.Count)
        {
            // Something went wrong
            return;
        }

        // Locked before writing, so later UpdatePlayers calls and in-place refreshes keep these
        // end-of-game scores.
        _isUpdateLocked = true;

        for (int i = 0; i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            playerBack.UserScore = users[playerBack.PlayerIndex].Points;
        }
    }

    public void UpdateOpponentScoreBeforeAnimation(MatchData matchData, Boolean onlyLastOpponent)
    {
        // Example: with four cards and onlyLastOpponent true, i starts at 3 and only the last card
        // is checked.
        for (int i = (onlyLastOpponent ? _players.Count - 1 : 0); i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            var player = matchData.GetPlayerByIndex(playerBack.PlayerIndex);
            // Only cards of non-local players who are not the current player are changed.
            if (!player.IsLocal && player != matchData.CurrentPlayer)
            {
                var lastMove = ScrabblePlayerHelper.GetLastMove();
                if (lastMove != null && GameWindowState.Instance.NeedToUpdateOpponentScoreBeforeAnimation(lastMove))
                {
                    // Example: a card showing 120 with a last move worth 18 drops to 102.
                    playerBack.UserScore -= lastMove.GetMoveScore();
                }
            }
        }
    }

    public void UpdateNetworkOpponentsScoreBeforeAnimation(MatchData matchData)
    {
        var lastMove = ScrabblePlayerHelper.GetLastMove();

        // Starts at 1, so the first card is never changed.
        for (int i = 1; i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            var player = matchData.GetPlayerByIndex(playerBack.PlayerIndex);
            // Only the card of the last move's player is changed, and only on the first entry to
            // the playing state, when GameWindowState says the update is needed.
            if (lastMove != null && lastMove.PlayerId == player.PlayerId 
                && GameWindowState.Instance.NeedToUpdateOpponentScoreBeforeAnimation(lastMove)
                && GameWindowState.Instance.IsItFirstCallEnterPlayingState)
            {
                //Do not update the score if we come from state playing interrupted by EOG
                playerBack.UserScore -= lastMove.GetMoveScore();
            }
        }
    }

    /// <summary>
    /// Marks as active only the cards whose player's PlayerId equals playerID.
    /// </summary>
    public void HighlightPlayer(String playerID, MatchData matchData)
    {
        for (int i = 0; i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            var player = matchData.GetPlayerByIndex(playerBack.PlayerIndex);

            playerBack.IsActiveUser = (playerID == player.PlayerId);
        }
    }

    public void UpdatePlayerCardAvatarVisibility()
    {
        // Same rule as in CreatePlayersList, but it counts built cards rather than match users.
        Boolean drawAvatars = DisplayManager.Instance.Layout != DisplayManager.EnumLayout.PortraitNarrow
                                || _players.Count <= 2;
        for (int i = 0; i < _players.Count; ++i)
        {
            var playerBack = _players[i];
            playerBack.DrawAvatars = drawAvatars;
        }
    }

    /// <summary>
    /// Maps an AI player type to a localization key; types outside the listed cases fall back to
    /// the medium key.
    /// </summary>
    private String GetAIDifficultyLevel(PlayerType type)
    {
        String typeString;
        switch (type)
        {
            case PlayerType.playerTypeAIStart:
                typeString = "GSET_DDM_SNGLPLYR_DIFFEASY_STRID";
                break;
            case PlayerType.playerTypeAImedium:
                typeString = "GSET_DDM_SNGLPLYR_DIFFMED_STRID";
                break;
            case PlayerType.playerTypeAIskilled:
                typeString = "GSET_DDM_SNGLPLYR_DIFFHRD_STRID";
                break;
            case PlayerType.playerTypeAIadvanced:
                typeString = "GSET_DDM_SNGLPLYR_DIFFDIFF_STRID";
                break;
            case PlayerType.playerTypeAIExpert:
                typeString = "GSET_DDM_SNGLPLYR_DIFFVHRD_STRID";
                break;
            default:
                typeString = "GSET_DDM_SNGLPLYR_DIFFMED_STRID";
                break;
        }

        return typeString;
    }
}
