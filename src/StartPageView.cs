/*
 * Builds and maintains the start page's four match lists (my turn, their turn, local and
 * completed), each a TurnsListHeaderView stored in _turnsLists by GameInfoType. OnCreate creates
 * the lists and wires pull-to-refresh to MatchSessionManager. It then subscribes to game, UI and
 * login signals and fills every list once, while OnDestroy removes the same listeners and clears
 * the dictionary. Between the two, signal handlers either rebuild whole lists from
 * MatchSessionManager's collections or move single matches between lists. Selection, refresh and
 * user-info changes go to every list, and HideMatch checks network and login state before hiding a
 * completed match.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using cyteria.bellevo.framework;
using Engine;
using Game;
using Network;
using UnityEngine;

public class StartPageView : ModalView
{
    /// <summary>
    /// Holds exactly the four lists added in OnCreate; handlers index it directly, so a handler
    /// running before OnCreate or after the Clear in OnDestroy throws KeyNotFoundException.
    /// </summary>
    private Dictionary<GameInfoType, TurnsListHeaderView> _turnsLists =
        new Dictionary<GameInfoType, TurnsListHeaderView>();

    public StartPageView()
    {
    }

    public override string PrefabName
    {
        get { return "MainMenu/StartPage"; }
    }

    public StartPageHandler Handler
    {
        get { return ViewHandler as StartPageHandler; }
    }

    public override void OnCreate()
    {
        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime) + ". StartPageView. OnCreate(). Start");
        }

        var fallEventView = GlobalContext.Get().NewInstance<FallEventView>();
        // Expanding the tasks list triggers the same one-frame GamesListUpdater toggle as removing
        // a match from a list.
        fallEventView.OnTasksListExpanded = delegate { UpdateTurnsList(); };
        // The event view is parented under the constant content found by scene path; if that path
        // is missing, GameObject.Find returns null and reading .transform throws.
        PushView(fallEventView, GameObject.Find("ScrollArea/ScrollContent/ConstContent").transform);

        // Every listener added here has a matching RemoveListener in OnDestroy; edit both sets
        // together or the signals keep calling a destroyed view.
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.UpdateSelectionInList.AddListener(UpdateSelection);
        gameSignals.MatchIsUpdated.AddListener(OnOnlineMatchUpdated);
        gameSignals.NewCompletedMatch.AddListener(OnNewCompletedMatch);
        gameSignals.AllOnlineRecentMatchesLoaded.AddListener(OnAllOnlineRecentMatchesLoaded);
        gameSignals.AllOnlineMyTurnMatchesLoaded.AddListener(OnAllOnlineMyTurnMatchesLoaded);
        gameSignals.AllOnlineCompletedMatchesLoaded.AddListener(OnAllOnlineCompletedMatchesLoaded);
        gameSignals.UpdateLocalMatchesList.AddListener(OnUpdateLocalMatchesList);
        gameSignals.UserInfoUpdated.AddListener(OnUserInfoUpdated);
        gameSignals.UpdateCompletedlMatchesList.AddListener(OnUpdateCompletedlMatchesList);
        Singleton<UISignals>.Instance.ParentWindowAnimationComplete.AddListener(OnUpdateSelection);
        Singleton<UISignals>.Instance.GameWindow.AddListener(OnUpdateSelection);
        Singleton<UISignals>.Instance.NewGameEnabled.AddListener(SetNewGameButtonEnabled);
        // The login signals singleton may be absent, so subscribing is conditional, and OnDestroy
        // repeats the same check.
        if (Singleton<NimbleManagerSignals>.Instance != null)
        {
            Singleton<NimbleManagerSignals>.Instance.LogoutSuccess.AddListener(OnUserLoggedOut);
        }

        var newHandleScrollRect = Handler.ScrollArea;
        newHandleScrollRect.CheckConditionOnTheStart = true;
        // The refresh indicator stays on while online matches load or a FACEBOOK login is in
        // progress, as reported by either INimbleManager or the social client, which is queried
        // only when its manager exists.
        newHandleScrollRect.ShouldBeRefreshingCondition = () =>
        {
            return (Singleton<MatchSessionManager>.Instance.IsLoadingOnlineMatches
                    || GlobalContext.Get().GetInstance<cyteria.bellevo.framework.INimbleManager>().IsLogginIn(Authenticator.FACEBOOK)
                    || (Singleton<NetworkClient>.Instance.MayhemSocialClientManager != null
                        && Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetSocialClient(
                            Authenticator.FACEBOOK)
                           .IsLoggingIn));
        };
        // Pulling to refresh reloads online matches with true, whereas the initial load below
        // passes false.
        newHandleScrollRect.RefreshAction = () => { Singleton<MatchSessionManager>.Instance.ReLoadOnlineMatches(true); };

        MatchSessionManager manager = Singleton<MatchSessionManager>.Instance;

        // An initial reload is requested only if auto-update was off; either way auto-update is
        // then enabled, and OnDestroy disables it again.
        if (!manager.AutoUpdateMatches)
        {
            manager.ReLoadOnlineMatches(false);
        }

        manager.AutoUpdateMatches = true;

        // Each list is registered under its type and starts hidden; removing a match from any of
        // them triggers the one-frame UpdateTurnsList toggle.
        TurnsListHeaderView myTurnsListHeader =
            TurnsListHeaderView.CreateMyTurnsListHeader(this, Handler.GamesListPlaceholder);
        myTurnsListHeader.OnMatchRemoved = () => { UpdateTurnsList(); };
        _turnsLists.Add(GameInfoType.MyTurn, myTurnsListHeader);
        myTurnsListHeader.PrefabObject.SetActive(false);

        TurnsListHeaderView theirTurnsListHeader =
            TurnsListHeaderView.CreateTheirTurnsListHeader(this, Handler.GamesListPlaceholder);
        theirTurnsListHeader.OnMatchRemoved = () => { UpdateTurnsList(); };
        _turnsLists.Add(GameInfoType.TheirTurn, theirTurnsListHeader);
        theirTurnsListHeader.PrefabObject.SetActive(false);

        TurnsListHeaderView localGamesList =
            TurnsListHeaderView.CreateLocalTurnsListHeader(this, Handler.GamesListPlaceholder);
        localGamesList.OnMatchRemoved = () => { UpdateTurnsList(); };
        _turnsLists.Add(GameInfoType.Local, localGamesList);
        localGamesList.PrefabObject.SetActive(false);

        TurnsListHeaderView completedList =
            TurnsListHeaderView.CreateCompletedTurnsListHeader(this, Handler.GamesListPlaceholder);
        completedList.OnMatchRemoved = () => { UpdateTurnsList(); };
        _turnsLists.Add(GameInfoType.Completed, completedList);
        completedList.PrefabObject.SetActive(false);

        // base.OnCreate runs only after all four lists are registered, and UpdateAllGameLists
        // after that, so lists are filled once fully built.
        base.OnCreate();

        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime) + ". StartPageView. OnCreate(). End");
        }

        UpdateAllGameLists();
    }

    public override void OnDestroy()
    {
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.UpdateSelectionInList.RemoveListener(UpdateSelection);
        gameSignals.MatchIsUpdated.RemoveListener(OnOnlineMatchUpdated);
        gameSignals.NewCompletedMatch.RemoveListener(OnNewCompletedMatch);
        gameSignals.AllOnlineRecentMatchesLoaded.RemoveListener(OnAllOnlineRecentMatchesLoaded);
        gameSignals.AllOnlineMyTurnMatchesLoaded.RemoveListener(OnAllOnlineMyTurnMatchesLoaded);
        gameSignals.AllOnlineCompletedMatchesLoaded.RemoveListener(OnAllOnlineCompletedMatchesLoaded);
        gameSignals.UpdateLocalMatchesList.RemoveListener(OnUpdateLocalMatchesList);
        gameSignals.UpdateCompletedlMatchesList.RemoveListener(OnUpdateCompletedlMatchesList);
        gameSignals.UserInfoUpdated.RemoveListener(OnUserInfoUpdated);
        Singleton<UISignals>.Instance.ParentWindowAnimationComplete.RemoveListener(OnUpdateSelection);
        Singleton<UISignals>.Instance.GameWindow.RemoveListener(OnUpdateSelection);
        Singleton<UISignals>.Instance.NewGameEnabled.RemoveListener(SetNewGameButtonEnabled);
        Singleton<MatchSessionManager>.Instance.AutoUpdateMatches = false;

        if (Singleton<NimbleManagerSignals>.Instance != null)
        {
            Singleton<NimbleManagerSignals>.Instance.LogoutSuccess.RemoveListener(OnUserLoggedOut);
        }

        _turnsLists.Clear();
        base.OnDestroy();
    }

    public void OpenTab(MainMenuView.Tab activeTab)
    {
        // The window is looked up by name and cast with 'as'; if it is missing or of another type,
        // mainMenu is null and the call throws.
        var mainMenu = RootViewManager.GetWindow("MainMenu") as MainMenuView;
        mainMenu.OpenTab(activeTab);
    }

    //We need to make it through delayed call because unity AlignTo function updates values only on next frame
    public void OnUpdateSelection()
    {
        CoroutineCreator.Instance.DelayActionOneFrame(() => { ForceUpdateSelection(); });
    }

    public override void OnOrientationChanged()
    {
        // Orientation changes update selection immediately in either orientation, unlike
        // UpdateSelection, which acts only in landscape.
        ForceUpdateSelection();
    }

    public void UpdateSelection()
    {
        if (Singleton<DisplayManager>.Instance.IsLandscape)
        {
            ForceUpdateSelection();
        }
    }
	
    void ForceUpdateSelection()
    {
        foreach (TurnsListHeaderView turnsList in _turnsLists.Values)
        {
            turnsList.UpdateSelection();
        }
    }

    /// <summary>
    /// Rebuilds only the two active online lists; the local and completed lists are left untouched.
    /// </summary>
    private void CreateActiveOnlineTurnsLists()
    {
        UpdateMyTurnsList();
        UpdateTheirTurnsList();
    }

    private void UpdateMyTurnsList()
    {
        var myOnlineMatches = Singleton<MatchSessionManager>.Instance.MyTurnOnlineMatches;
        _turnsLists[GameInfoType.MyTurn].SetMatches(myOnlineMatches);
    }

    private void UpdateTheirTurnsList()
    {
        var theirOnlineMatches = Singleton<MatchSessionManager>.Instance.TheirTurnOnlineMatches;
        _turnsLists[GameInfoType.TheirTurn].SetMatches(theirOnlineMatches);
    }

    private void UpdateLocalGamesList()
    {
        var manager = Singleton<MatchSessionManager>.Instance;
        // Collects VsCPUSession matches first, then PnPSession matches, dropping any with
        // UsersCount of zero; e.g. a match with two users is kept, one with zero is skipped.
        List<ScrabbleMatch> list = new List<ScrabbleMatch>();
        foreach (var scrabbleMatch in manager.VsCPUSession.RecentMatches)
        {
            list.AddIf(scrabbleMatch, x => x.UsersCount > 0);
        }

        foreach (var scrabbleMatch in manager.PnPSession.RecentMatches)
        {
            list.AddIf(scrabbleMatch, x => x.UsersCount > 0);
        }

        _turnsLists[GameInfoType.Local].SetMatches(list);
    }

    private void UpdateCompletedGamesList()
    {
        var manager = Singleton<MatchSessionManager>.Instance;
        var allMatches = manager.CompletedOnlineMatches;
        // The hidden list is updated from all completed matches before filtering, because
        // ShouldShowMatchInCompleted reads HiddenMatches.
        manager.MatchUpdateController.UpdateHiddenList(allMatches);
        var completedMatches = new List<OnlineMatch>();

        foreach (var onlineMatch in allMatches)
        {
            completedMatches.AddIf(onlineMatch, m => ShouldShowMatchInCompleted(m));
        }

        _turnsLists[GameInfoType.Completed].SetMatches(completedMatches);
    }

    private void OnUserLoggedOut(Authenticator auth)
    {
        UpdateAllGameLists();
    }

    private void UpdateAllGameLists()
    {
        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime) + ". StartPageView. UpdateAllGameLists(). Start");
        }
        UpdateMyTurnsList();
        UpdateTheirTurnsList();
        UpdateLocalGamesList();
        UpdateCompletedGamesList();
        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime) + ". StartPageView. UpdateAllGameLists(). End");
        }
        
    }

    private void OnUpdateLocalMatchesList()
    {
        UpdateLocalGamesList();
    }

    private void OnUpdateCompletedlMatchesList()
    {
        UpdateCompletedGamesList();
    }

    /// <summary>
    /// Keeps an open match in only one turn list: it is added or updated in the list matching
    /// IsMyTurn and removed from the other. A completed match is removed from both but not added to
    /// the completed list here.
    /// </summary>
    private void OnOnlineMatchUpdated(OnlineMatch onlineMatch)
    {
        if (onlineMatch == null)
        {
            return;
        }

        if (onlineMatch.IsCompleted)
        {
            _turnsLists[GameInfoType.MyTurn].RemoveMatch(onlineMatch);
            _turnsLists[GameInfoType.TheirTurn].RemoveMatch(onlineMatch);
        }
        else
        {
            if (onlineMatch.IsMyTurn)
            {
                _turnsLists[GameInfoType.TheirTurn].RemoveMatch(onlineMatch);
                _turnsLists[GameInfoType.MyTurn].AddOrUpdateMatch(onlineMatch);
            }
            else
            {
                _turnsLists[GameInfoType.MyTurn].RemoveMatch(onlineMatch);
                _turnsLists[GameInfoType.TheirTurn].AddOrUpdateMatch(onlineMatch);
            }
        }

        Handler.SetNeedUpdateTextsCounter(3);
    }

    private void OnNewCompletedMatch(OnlineMatch onlineMatch)
    {
        if (onlineMatch == null)
        {
            return;
        }

        // A newly completed match leaves both turn lists and joins the completed list only if it
        // passes the same filter used when that list is rebuilt.
        _turnsLists[GameInfoType.MyTurn].RemoveMatch(onlineMatch);
        _turnsLists[GameInfoType.TheirTurn].RemoveMatch(onlineMatch);

        if (ShouldShowMatchInCompleted(onlineMatch))
        {
            _turnsLists[GameInfoType.Completed].AddOrUpdateMatch(onlineMatch);
        }
    }

    /// <summary>
    /// True only when deletion is unavailable, EndGameCondition is not notEnded and the match is
    /// not hidden; e.g. an ended, unhidden match with IsDeleteMatchAvailable true gives false.
    /// </summary>
    private bool ShouldShowMatchInCompleted(OnlineMatch onlineMatch)
    {
        var result = !onlineMatch.IsDeleteMatchAvailable;
        result = result && (onlineMatch.EndGameCondition != EndGameCondition.notEnded);
        result = result && !Singleton<MatchSessionManager>.Instance.MatchUpdateController.HiddenMatches.Contains(onlineMatch);
        return result;
    }
    
    /// <summary>
    /// Turn lists are rebuilt only when the load reported changes; an unchanged load does nothing.
    /// </summary>
    private void OnAllOnlineRecentMatchesLoaded(bool hasChanges)
    {
        if (hasChanges)
        {
            CreateActiveOnlineTurnsLists();
        } 
    }

    private void OnAllOnlineMyTurnMatchesLoaded(bool hasChanges)
    {
        if (hasChanges)
        {
            CreateActiveOnlineTurnsLists();
        }
    }

    /// <summary>
    /// Each completed match first passes through OnOnlineMatchUpdated, which removes those flagged
    /// IsCompleted from the turn lists; then the completed list is rebuilt from scratch.
    /// </summary>
    private void OnAllOnlineCompletedMatchesLoaded(bool hasChanges)
    {
        if (hasChanges)
        {
            var completedMatches = Singleton<MatchSessionManager>.Instance.CompletedOnlineMatches;

            foreach (OnlineMatch onlineMatch in completedMatches)
            {
                OnOnlineMatchUpdated(onlineMatch);
            }

            UpdateCompletedGamesList();
        }
    }

    /// <summary>
    /// Without a connection, NoNetworkUI is posted and nothing is hidden. For full-update match
    /// data, when the social client manager exists, the match's FACEBOOK or ORIGIN authenticator
    /// must be logged in, otherwise NetworkUserNotLogged is posted for it.
    /// </summary>
    public void HideMatch(OnlineMatch match)
    {
        if (!NetworkState.IsConnectedToMayhem())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }

        if (match.MayhemMatch != null 
            && match.MayhemMatch.MatchData.MatchDataSrc == MatchDataSource.FullUpdate
            && Singleton<NetworkClient>.Instance.MayhemSocialClientManager != null)
        {
            if (match.MayhemMatch.Client.Authenticator == Authenticator.FACEBOOK
                && !Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn)
            {
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkUserNotLogged.Post(
                                                        Authenticator.FACEBOOK);
                return;
            }
            else if (match.MayhemMatch.Client.Authenticator == Authenticator.ORIGIN
                && !Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn)
            {
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkUserNotLogged.Post(
                                                        Authenticator.ORIGIN);
                return;
            }
        }

        Singleton<MatchSessionManager>.Instance.HideMatch(match);
        // Only the completed list drops the match locally; the turn lists are not touched.
        _turnsLists[GameInfoType.Completed].RemoveMatch(match);
    }

    public void OnSwipeLeft()
    {
        Singleton<SceneGestureSignals>.Instance.MainMenuSwipeLeft.Post();
    }

    public void Refresh()
    {
        foreach (TurnsListHeaderView turnsList in _turnsLists.Values)
        {
            turnsList.Refresh();
        }
    }

    private void OnUserInfoUpdated(string mayhemID, string socialUserID)
    {
        foreach (TurnsListHeaderView turnsList in _turnsLists.Values)
        {
            turnsList.MatchUpdateByUserID(mayhemID);
        }
    }
    
    /// <summary>
    /// GamesListUpdater is active for exactly one frame: switched on now and off again by an action
    /// delayed to the next frame.
    /// </summary>
    private void UpdateTurnsList()
    {
         Handler.GamesListUpdater.SetActive(true);
        CoroutineCreator.Instance.DelayActionOneFrame(() =>
        {
            Handler.GamesListUpdater.SetActive(false);
        });
    }
    
    
    /// <summary>
    /// Prevent weird Layout calculation with a modal dialog open.
    /// </summary>
    public void SetNewGameButtonEnabled(bool availability)
    {
        // Found by path under the view; if the path or the Button component is missing, the call
        // does nothing.
        Transform newGameButton = 
            ViewHandler.gameObject.transform.FindChild("ScrollArea/ScrollContent/ConstContent/NewGameButton");
        if (newGameButton != null)
        {
            UnityEngine.UI.Button button = newGameButton.GetComponent<UnityEngine.UI.Button>();
            if (button != null)
            {
                button.interactable = availability;
            }
        }
    }
}
