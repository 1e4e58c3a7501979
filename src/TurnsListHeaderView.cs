/*
 * Collapsible section header that lists the matches of one category (local, my turn, their turn or
 * completed), with one child turn-info view per match placed under the handler's ListPlaceHolder.
 * Each factory sets the category, pushes the view, and then restores the saved collapsed state.
 * SetMatches rebuilds every row, while AddOrUpdateMatch and RemoveMatch change a single row. These
 * keep _onlineMatches and _turnInfoViews aligned by index and sorted by ascending
 * LastUpdateTimeDelta. While the header is collapsed and has no rows, no rows are built until
 * OnClick expands it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using cyteria.bellevo.framework;
using Widgets;
using Game;
using Systems;
using JetBrains.Annotations;

public class TurnsListHeaderView : ModalView
{
    /// <summary>
    /// Guards _onlineMatches and _cachedOnlineMatchesRef. C# locks are reentrant on the same
    /// thread, which lets AddOrUpdateMatch call RemoveMatch and SetMatches while it already holds
    /// the lock.
    /// </summary>
    private object _locker = new object();
    private GameInfoType _gameInfoType;
    private bool _isCollapsed;
    private string _isCollapsedStringId;
    /// <summary>
    /// Row i shows match i of the current list, and every insert or remove changes both lists at
    /// the same index.
    /// </summary>
    private List<BaseTurnInfoView> _turnInfoViews = new List<BaseTurnInfoView>();
    /// <summary>
    /// Counter whose value is added as a three-digit suffix to each row's prefab name; it goes back
    /// to zero whenever all rows are cleared.
    /// </summary>
    private int _uniqueIndex;
    List<ScrabbleMatch> _offlineMatches;
    List<OnlineMatch> _onlineMatches;
    /// <summary>
    /// Last list object passed to the online SetMatches, used to skip a rebuild. Single-match edits
    /// set it to null so that the next SetMatches always rebuilds.
    /// </summary>
    private List<OnlineMatch> _cachedOnlineMatchesRef;

    public Action OnMatchRemoved;

    public override string PrefabName
    {
        get
        {
            // The prefab path depends on GameInfoType, which is why the factories assign the type
            // before pushing the view.
            switch (GameInfoType)
            {
                case GameInfoType.Completed: return "MainMenu/GameInfoOld/TurnsListCompleted";
                case GameInfoType.MyTurn: return "MainMenu/GameInfoOld/TurnsListMy";
                case GameInfoType.TheirTurn: return "MainMenu/GameInfoOld/TurnsListTheir";
                default: return "MainMenu/GameInfoOld/TurnsListLocal";
            }
        }
    }

    public TurnsListHeaderHandler Handler
    {
        get { return ViewHandler as TurnsListHeaderHandler; }
    }

    public GameInfoType GameInfoType
    {
        get { return _gameInfoType; }
        set
        {
            // Setting the type also picks the SaveManager key that stores the collapsed state.
            _gameInfoType = value;
            _isCollapsedStringId = GetIsCollapsedStringId(_gameInfoType);
        }
    }

    public bool IsCollapsed
    {
        get { return _isCollapsed; }
        // Shows the down arrow and the row container when expanded, and the up arrow and optional
        // Background when collapsed. It uses Handler, so it only works after the view has been
        // pushed.
        private set
        {
            _isCollapsed = value;
            GetChild("Header/ArrowDown").SetGameObjectActive(!_isCollapsed);
            GetChild("Header/ArrowUp").SetGameObjectActive(_isCollapsed);
            Handler.ListPlaceHolder.SetGameObjectActive(!_isCollapsed);

            if (Handler.Background != null)
                Handler.Background.SetGameObjectActive(_isCollapsed);
        }
    }

    #region Factory methods

    public static TurnsListHeaderView CreateLocalTurnsListHeader(IViewManager parentView, Transform parentTransform)
    {
        var header = GlobalContext.Get().NewInstance<TurnsListHeaderView>();
        header.GameInfoType = GameInfoType.Local;

        parentView.PushView(header, parentTransform);

        // Restored after PushView because the setter needs the handler's child objects; a missing
        // key defaults to expanded.
        header.IsCollapsed = SaveManager.Instance.GetBool(header._isCollapsedStringId, false);
        header.PrefabObject.name = "LocalGameList";
        return header;
    }

    public static TurnsListHeaderView CreateMyTurnsListHeader(IViewManager parentView, Transform parentTransform)
    {
        var header = GlobalContext.Get().NewInstance<TurnsListHeaderView>();
        header.GameInfoType = GameInfoType.MyTurn;

        parentView.PushView(header, parentTransform);

        header.IsCollapsed = SaveManager.Instance.GetBool(header._isCollapsedStringId, false);
        header.PrefabObject.name = "MyTurnGameList";
        return header;
    }

    public static TurnsListHeaderView CreateTheirTurnsListHeader(IViewManager parentView, Transform parentTransform)
    {
        var header = GlobalContext.Get().NewInstance<TurnsListHeaderView>();
        header.GameInfoType = GameInfoType.TheirTurn;

        parentView.PushView(header, parentTransform);

        header.IsCollapsed = SaveManager.Instance.GetBool(header._isCollapsedStringId, false);
        header.PrefabObject.name = "TheirTurnGameList";
        return header;
    }

    public static TurnsListHeaderView CreateCompletedTurnsListHeader(IViewManager parentView, Transform parentTransform)
    {
        var header = GlobalContext.Get().NewInstance<TurnsListHeaderView>();
        header.GameInfoType = GameInfoType.Completed;

        parentView.PushView(header, parentTransform);

        header.IsCollapsed = SaveManager.Instance.GetBool(header._isCollapsedStringId, false);
        header.PrefabObject.name = "CompletedGameList";
        return header;
    }

    #endregion

    /// <summary>
    /// Empties the match lists and removes every row before the base teardown.
    /// </summary>
    public override void OnDestroy()
    {
        if (_offlineMatches != null)
            _offlineMatches.Clear();

        lock (_locker)
            if (_onlineMatches != null)
                _onlineMatches.Clear();

        _cachedOnlineMatchesRef = null;

        ClearTurnInfoViews();

        base.OnDestroy();
    }

    /// <summary>
    /// Moves the handler up by 0.0001 and straight back, so the final position is the same as
    /// before.
    /// </summary>
    private void RefreshLayoutHack()
    {
        var rt = Handler.transform as RectTransform;
        rt.position = new Vector2(rt.position.x, rt.position.y + 0.0001f);
        rt.position = new Vector2(rt.position.x, rt.position.y - 0.0001f);
    }




    #region Append matches functions

    /// <summary>
    /// Applies only to the local header and copies the input list. The header is hidden when the
    /// list is empty, and an empty list also raises OnMatchRemoved.
    /// </summary>
    public void SetMatches(List<ScrabbleMatch> matches)
    {
        if (_gameInfoType == GameInfoType.Local)
        {
            _offlineMatches = new List<ScrabbleMatch>(matches);

            ClearTurnInfoViews();

            PrefabObject.SetActive(!_offlineMatches.Empty());

            RefreshTurnListGameObject();
            if(_offlineMatches.Empty() && OnMatchRemoved != null)
            {
                OnMatchRemoved();
            }

            ListOfflineGames();
        }
    }

    public void SetMatches(List<OnlineMatch> matches)
    {
        if (_gameInfoType == GameInfoType.Local)
            return;

        lock (_locker)
        {
            // Rebuilds only when a different list object arrives or the row count differs. For
            // example, the same list with 3 matches and 3 rows is skipped even if the match
            // contents have changed.
            if (_cachedOnlineMatchesRef != matches || _turnInfoViews.Count != matches.Count)
            {
                _cachedOnlineMatchesRef = matches;
                // The list is sorted by ascending delta, so the smallest LastUpdateTimeDelta comes
                // first.
                _onlineMatches = new List<OnlineMatch>(matches.OrderBy(x => x.LastUpdateTimeDelta.TotalMilliseconds));

                ClearTurnInfoViews();

                PrefabObject.SetActive(!_onlineMatches.Empty());

                RefreshTurnListGameObject();

                if (_gameInfoType == GameInfoType.Completed)
                    ListCompletedGames();
                else
                    ListOnlineGames();
            }
        }
    }

    /// <summary>
    /// An update is handled as a remove followed by an insert at the sorted position, so a match
    /// that already exists with the same MatchID is first taken out.
    /// </summary>
    public void AddOrUpdateMatch(OnlineMatch onlineMatch)
    {
        lock (_locker)
        {
            if (_onlineMatches == null) //If Fb login is too long.
                return;

            _cachedOnlineMatchesRef = null;

            var foundMatchIndex = _onlineMatches.FindIndex(match => match.MatchID == onlineMatch.MatchID);
            if (foundMatchIndex >= 0)
            {
                RemoveMatch(onlineMatch, foundMatchIndex);
                foundMatchIndex = -1;
            }

            if (_onlineMatches.Empty())
            {
                // The list became empty, so it is rebuilt through SetMatches;
                // _cachedOnlineMatchesRef was set to null above, so the rebuild is not skipped.
                SetMatches(new List<OnlineMatch>() {onlineMatch});
            }
            else
            {
                // Finds the first entry with a larger delta, so ties go after existing entries.
                // For example, deltas [2,5,9] with a new 5 give index 2, placing it before 9.
                var siblingIndex = 0;
                for (; siblingIndex < _onlineMatches.Count; siblingIndex++)
                {
                    if (onlineMatch.LastUpdateTimeDelta < _onlineMatches[siblingIndex].LastUpdateTimeDelta)
                        break;
                }

                _onlineMatches.Insert(siblingIndex, onlineMatch);

                // Builds only the row at siblingIndex, unless the header is collapsed with no
                // rows.
                if (_gameInfoType == GameInfoType.Completed)
                    ListCompletedGames(true, siblingIndex);
                else
                    ListOnlineGames(true, siblingIndex);
            }

            RefreshLayoutHack();
        }
    }

    /// <summary>
    /// A caller that already knows the index passes it in; otherwise the match is found by MatchID.
    /// </summary>
    public void RemoveMatch(OnlineMatch onlineMatch, int foundMatchIndex = -1)
    {
        lock (_locker)
        {
            if (_onlineMatches == null) //If Fb login is too long.
                return;

            _cachedOnlineMatchesRef = null;

            if (foundMatchIndex < 0)
                foundMatchIndex = _onlineMatches.FindIndex(match => match.MatchID == onlineMatch.MatchID);

            if (foundMatchIndex >= 0)
            {
                _onlineMatches.RemoveAt(foundMatchIndex);

                // Rows may be missing when the header was collapsed before any were built, in
                // which case only the data entry is removed.
                if (_turnInfoViews.Count > foundMatchIndex)
                {
                    var itemInfoView = _turnInfoViews[foundMatchIndex];
                    itemInfoView.ViewHandler.gameObject.SetActive(false);
                    _turnInfoViews.RemoveAt(foundMatchIndex);

                    RemoveView(itemInfoView);
                    if(OnMatchRemoved != null)
                    {
                        OnMatchRemoved();
                    }

                    if (_onlineMatches.Empty())
                    {
                        ClearTurnInfoViews();
                        PrefabObject.SetActive(false);
                    }
                    else if (foundMatchIndex == _turnInfoViews.Count && foundMatchIndex > 0)
                    {
                        _turnInfoViews[foundMatchIndex - 1].IsLastItem = true;
                    }
                }
                else if (_onlineMatches.Empty())
                {
                    if(OnMatchRemoved != null)
                    {
                        OnMatchRemoved();
                    }

                    ClearTurnInfoViews();
                    PrefabObject.SetActive(false);
                }
            }

            RefreshLayoutHack();
        }
    }

    #endregion

    public void UpdateSelection()
    {
        foreach (var item in _turnInfoViews)
            item.UpdateSelection();
    }

    public void OnClick()
    {
        // The toggle works from the saved value rather than from IsCollapsed, and the result is
        // written back.
        IsCollapsed = !SaveManager.Instance.GetBool(_isCollapsedStringId, false);
        SaveManager.Instance.SetBool(_isCollapsedStringId, IsCollapsed, true);

        // On the first expand, rows are built if none exist yet.
        if (Handler.ListPlaceHolder.gameObject.activeSelf && _turnInfoViews.Count == 0)
        {
            switch (_gameInfoType)
            {
                case GameInfoType.Local: ListOfflineGames(); break;
                case GameInfoType.Completed: ListCompletedGames(); break;
                default: ListOnlineGames(); break;
            }
        }
    }

    private void ClearTurnInfoViews()
    {
        _turnInfoViews.Clear();
        RemoveAllViews(CanvasLayer.UnknownLayer);
        _uniqueIndex = 0;
    }

    /// <summary>
    /// Nothing is built while collapsed with no rows. Once rows exist, building goes on even when
    /// collapsed.
    /// </summary>
    private void ListOfflineGames()
    {
        if (!_offlineMatches.Empty())
        {
            if (IsCollapsed && _turnInfoViews.Empty())
                return;

            ListGames<ScrabbleMatch, LocalTurnInfoView>(_offlineMatches);
        }
    }

    private void ListOnlineGames(bool addOnlyOne = false, int startIndex = 0)
    {
        if (!_onlineMatches.Empty())
        {
            if (IsCollapsed && _turnInfoViews.Empty())
                return;

            ListGames<OnlineMatch, OnlineTurnInfoView>(_onlineMatches, addOnlyOne, startIndex);
        }
    }

    private void ListCompletedGames(bool addOnlyOne = false, int startIndex = 0)
    {
        if (!_onlineMatches.Empty())
        {
            if (IsCollapsed && _turnInfoViews.Empty())
                return;

            ListGames<OnlineMatch, CompletedTurnInfoView>(_onlineMatches, addOnlyOne, startIndex);
        }
    }

    /// <summary>
    /// Builds rows from startIndex to the end, or only startIndex when addOnlyOne is set and the
    /// index is in range. For example, addOnlyOne with startIndex 2 and 5 matches gives
    /// matchesCount 3, so only row 2 is built.
    /// </summary>
    private void ListGames<T, U>(List<T> matches, bool addOnlyOne = false, int startIndex = 0) where T : ScrabbleMatch where U : BaseTurnInfoView, new()
    {
        int matchesCount = addOnlyOne && (startIndex + 1 <= matches.Count) ? startIndex + 1 : matches.Count;
        for (int matchIndex = startIndex; matchIndex < matchesCount; matchIndex++)
        {
            var turnInfoView = AppendChild<U>(matchIndex);
            turnInfoView.PrefabObject.name += NextUniqueIndex.ToString("D3");

            // The new last row takes the flag from its predecessor, which it expects to find at
            // matchIndex - 1.
            if (matchIndex == matches.Count - 1)
            {
                turnInfoView.IsLastItem = true;

                if (matches.Count > 1)
                    _turnInfoViews[matchIndex - 1].IsLastItem = false;
            }

            turnInfoView.Construct(matches[matchIndex]);
        }

        // After a single insertion, every row's sibling order is realigned with list order.
        if (addOnlyOne)
            UpdateTurnInfoSiblingIndexes();
    }

    /// <summary>
    /// Inserts the row at index in both _turnInfoViews and the placeholder's child order. Online
    /// rows are told whether this header lists the player's turn.
    /// </summary>
    private U AppendChild<U>(int index) where U : BaseTurnInfoView, new()
    {
        var item = GlobalContext.Get().NewInstance<U>();
        if (item is OnlineTurnInfoView)
            (item as OnlineTurnInfoView).MyTurn = GameInfoType == GameInfoType.MyTurn;
        PushView(item, Handler.ListPlaceHolder);
        _turnInfoViews.Insert(index, item);
        item.PrefabObject.transform.SetParent(Handler.ListPlaceHolder, false);
        item.PrefabObject.transform.SetSiblingIndex(index);

        return item;
    }

    private int NextUniqueIndex
    {
        // Post-increment returns the current value and then increments it, so the first row gets
        // "000".
        get { return _uniqueIndex++; }
    }

    private static string GetIsCollapsedStringId(GameInfoType gameType)
    {
        switch (gameType)
        {
            case GameInfoType.MyTurn: return "MyTurnGamesIsCollapsed";
            case GameInfoType.TheirTurn: return "TheirTurnGamesIsCollapsed";
            case GameInfoType.Completed: return "CompletedGamesIsCollapsed";
            default: return "OfflineGamesIsCollapsed";
        }
    }

    public void MatchUpdateByUserID(string mayhemID)
    {
        lock (_locker)
        {
            if (_onlineMatches == null) //If Fb login is too long.
                return;

            // ToList takes a copy first because AddOrUpdateMatch removes and reinserts entries in
            // _onlineMatches while the loop runs.
            _onlineMatches.Where(x => x.IsUserInMatch(mayhemID)).ToList().ForEach(y => AddOrUpdateMatch(y));
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < _turnInfoViews.Count; i++)
            _turnInfoViews[i].Refresh();
    }

    private void RefreshTurnListGameObject()
    {
        if (Handler != null)
        {
            Handler.RefreshView();
        }
    }

    /// <summary>
    /// Gives each row the sibling index equal to its list position.
    /// </summary>
    private void UpdateTurnInfoSiblingIndexes()
    {
        if (_turnInfoViews == null)
            return;

        for (int i = 0; i < _turnInfoViews.Count; i++)
            _turnInfoViews[i].PrefabObject.transform.SetSiblingIndex(i);
    }
}
