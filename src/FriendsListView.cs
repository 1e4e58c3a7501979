/*
 * Runs a modal friend picker. It loads contacts from the network client when loading succeeds,
 * sorts them alphabetically and filters them by the search text, then feeds them to a fast-scroll
 * list through CellCount, CellHeight, UpdateCell and GetCellComponent. Selection is one index in
 * "selected" space, which is the contact index shifted by one when a random-player row sits in
 * slot 0. Helper methods convert between visible, filtered, contact and selected indices. After
 * each change, suggested-friend checkmarks, card states and play buttons are redrawn from that
 * index. GameSetupDlgView reads and writes match options through named child controls of its
 * prefab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Game;
using UnityEngine.UI;
using Utils;
using cyteria.bellevo.framework;

/// <summary>
/// Acts as the fast-scroll delegate, so the list asks it for rows, and as the offset observer, so
/// the refreshable scroll rect can report whether its header shift is applied.
/// </summary>
internal class FriendsListView : ModalView, FastScrollContent.IFastScrollDelegate, NetworkRefreshableScrollRect.ILabelsOffsetObserver
{
  private const string scrollContentPrefabName = "Prefabs/UI/Widgets/FriendCard";
  /// <summary>
  /// When IncludeRandomPlayer is set, slot 0 of both the visible and the selected index spaces is
  /// the random-player row.
  /// </summary>
  private const int RANDOM_PLAYER_INDEX = 0;
  /// <summary>
  /// Equals the not-found result of List.IndexOf and FindIndex, which the code compares against
  /// directly.
  /// </summary>
  private const int INVALID_INDEX = -1;
  /// <summary>
  /// Used as CellHeight and for pixel-to-row math in Update and ScrollTo, where half a card (50) is
  /// the threshold.
  /// </summary>
  private const float _cardHeight = 100f;
  private int _firstVisibleIndex;
  /// <summary>
  /// Mirrors the last SetOffset value; when true, row positions add ContentVerticalShift.
  /// </summary>
  private bool _scrollRectHasOffset;
  public GameObject PopupCover;
  /// <summary>
  /// Contact index for each suggested-friend slot, in slot order; FindIndex leaves -1 when a
  /// suggested user is not in _contacts.
  /// </summary>
  private List<int> _suggestedContactIndexes = new List<int>();
  /// <summary>
  /// Indices into _contacts that pass the search filter, in contact order; every row after the
  /// random-player slot reads through this list.
  /// </summary>
  private List<int> _searchResult = new List<int>();
  /// <summary>
  /// Lowercased query, reapplied by ShowContent when contacts reload.
  /// </summary>
  private string _searchString = string.Empty;
  private List<Network.User> _contacts = new List<Network.User>();
  private int _selectedIndex = INVALID_INDEX;
  /// <summary>
  /// Cleared before each autoscroll and set again by OnAutoScrollFinished, so letter syncing in
  /// UpdateAlphaScroll pauses during the animation.
  /// </summary>
  private bool _needHandleValueChanged = true;

  public FriendsListView()
  {
  }

  public override string PrefabName
  {
    get { return "Widgets/FriendsList"; }
  }

  public FriendsListHandler Handler
  {
    get { return ViewHandler as FriendsListHandler; }
  }

  public List<Network.User> SelectedFriends
  {
    // Returns an empty list when nothing is selected or the random player is selected. Example:
    // with IncludeRandomPlayer set, _selectedIndex 3 yields contact 2.
    get
    {
      List<Network.User> selected = new List<Network.User>();
      if (_selectedIndex >= (IncludeRandomPlayer ? 1 : 0))
      {
        selected.Add(_contacts[SelectedToContacts(_selectedIndex)]);
      }
      return selected;
    }
  }

  public List<Button> PlayButtons { get; set; }

  public bool IncludeRandomPlayer { get; set; }

  private RectTransform ScrollAreaTransform
  {
    get { return Handler.RefreshableScrollRect.GetComponent<RectTransform>(); }
  }

  /// <summary>
  /// Called by the scroll rect as offset observer; the flag is recorded only when ScrollContent
  /// exists, so positions stay consistent with the applied shift.
  /// </summary>
  public void SetOffset(bool value)
  {
    if (Handler.ScrollContent != null)
    {
      Handler.ScrollContent.SetTopOffset(value ? Handler.RefreshableScrollRect.ContentVerticalShift : 0);
      _scrollRectHasOffset = value;
    }
  }

  private string LastSelectedFriendID { get; set; }

  /// <summary>
  /// Every listener added here is removed in OnDestroy. PrepareContent runs before base.OnCreate,
  /// so the list starts empty until OnLoadingContactsSucceed calls ShowContent.
  /// </summary>
  public override void OnCreate()
  {
    Singleton<GameSignals>.Instance.LoadingContactsSucceed.AddListener(OnLoadingContactsSucceed);
    Singleton<GameSignals>.Instance.LoadingContactsFailed.AddListener(OnLoadingContactsFailed);
    Singleton<NimbleManagerSignals>.Instance.FacebookFriendInvited.AddListener(OnFacebookFriendInvited);
    Handler.ScrollContent.PrefabName = scrollContentPrefabName;
    Handler.ScrollContent.SetDelegate(this);
    Handler.RefreshableScrollRect.ShouldBeRefreshingCondition = () => Singleton<Network.NetworkClient>.Instance.IsContactsRefreshing();
    Handler.RefreshableScrollRect.RefreshAction = () => Singleton<Network.NetworkClient>.Instance.RefreshContactsList(true);
    // Returns DateTime.MinValue when the contacts list is missing, so the label still gets a
    // value.
    Handler.RefreshableScrollRect.LastUpdateTimeProvider = () =>
    {
      if (Singleton<Network.NetworkClient>.Instance.ContactsList == null)
      {
        if (LogExtensions.IsLogEnabled(this))
        {
          LogExtensions.LogError(this, "ContactsList should never be null at this point!", 0, null);
        }
        return DateTime.MinValue;
      }
      return Singleton<Network.NetworkClient>.Instance.ContactsList.LastUpdate;
    };
    Handler.RefreshableScrollRect.SetAutoscrollFinishedCallback(OnAutoScrollFinished);
    Handler.RefreshableScrollRect.OffsetObserver = this;
    PrepareContent();
    // Blocks raycasts to the parent view while this one is open; OnDestroy sends false.
    Singleton<UISignals>.Instance.DisableParentRaycast.Send(true);
    base.OnCreate();
  }

  public override void OnDestroy()
  {
    Singleton<GameSignals>.Instance.LoadingContactsSucceed.RemoveListener(OnLoadingContactsSucceed);
    Singleton<GameSignals>.Instance.LoadingContactsFailed.RemoveListener(OnLoadingContactsFailed);
    Singleton<NimbleManagerSignals>.Instance.FacebookFriendInvited.RemoveListener(OnFacebookFriendInvited);
    // Also hides PopupCover, so a pending invite can't leave the UI blocked after closing.
    LastSelectedFriendID = null;
    Handler.RefreshableScrollRect.OffsetObserver = null;
    Singleton<UISignals>.Instance.DisableParentRaycast.Send(false);
    SetPopupInteractable(true);
    base.OnDestroy();
  }

  /// <summary>
  /// Rebuilds the list in place with matching contact indices in ascending order; an empty query
  /// matches every contact.
  /// </summary>
  private static void UpdateSearchResult(ref List<int> filteredList, List<Network.User> contacts, string searchString)
  {
    filteredList.Clear();
    for (int i = 0; i < contacts.Count; i++)
    {
      if (TestSearchCondition(contacts[i], searchString))
      {
        filteredList.Add(i);
      }
    }
  }

  /// <summary>
  /// Stores the lowercased text after filtering, so a later ShowContent applies the same query.
  /// </summary>
  public void OnTextChanged(string text)
  {
    text = text.ToLower();
    UpdateSearchResult(ref _searchResult, _contacts, text);
    _searchString = text;
    Handler.ScrollContent.UpdateData();
  }

  /// <summary>
  /// Ignores out-of-range slots. Pressing the suggestion that is already selected does nothing,
  /// unlike list cards, which toggle off.
  /// </summary>
  public void OnSuggestedPressed(int suggestedIndex)
  {
    if (_suggestedContactIndexes.Count <= suggestedIndex)
    {
      return;
    }
    int contactIndex = _suggestedContactIndexes[suggestedIndex];
    if (SelectedToContacts(_selectedIndex) == contactIndex)
    {
      return;
    }
    // Halts any running scroll before the new selection sets up its own autoscroll.
    Handler.RefreshableScrollRect.StopAllScrolling();
    for (int i = 0; i < _suggestedContactIndexes.Count; i++)
    {
      Handler.UISuggestedFriends.SetCheckState(i, suggestedIndex == i);
    }
    _selectedIndex = ContactsToSelected(contactIndex);
    SetPlayButtonsInteractable(true);
    Handler.ScrollContent.UpdateData();
    // Scrolls only when the contact is in the current filter; otherwise its row does not exist in
    // the list.
    if (_searchResult.Contains(_suggestedContactIndexes[suggestedIndex]))
    {
      ScrollToSelection();
      Handler.AlphaScroller.SelectLetter(_contacts[_suggestedContactIndexes[suggestedIndex]].DisplayName[0], false);
    }
  }

  public void SetPlayButtonsInteractable(bool interactable)
  {
    if (PlayButtons != null)
    {
      foreach (Button button in PlayButtons)
      {
        button.interactable = interactable;
      }
    }
  }

  private void OnLoadingContactsSucceed()
  {
    ShowContent();
  }

  private void OnLoadingContactsFailed()
  {
  }

  /// <summary>
  /// Lifts the cover set by OnInvitablePressed whether or not the invite worked; the confirmation
  /// popup and tracking event happen only on success.
  /// </summary>
  private void OnFacebookFriendInvited(bool success)
  {
    if (success)
    {
      string title = StringManager.Instance.Localize("INVITE_CONFRM_TTL_STRID");
      string message = StringManager.Instance.Localize("INVITE_CONFRM_MSG_STRID");
      string button = StringManager.Instance.Localize("GSETPP_BTN_GMINPRGPSSNPLY_CNT_STRID");
      PopupDlgView.Create(title, message, button, true, TextAnchor.MiddleCenter, false, false);
      RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_INVITATION_SENT_INFO);
    }
    SetPopupInteractable(true);
  }

  /// <summary>
  /// Resets the four suggested slots, the lists and the search field. Selection defaults to the
  /// random-player row when it is included. _searchString itself is left untouched here.
  /// </summary>
  private void ClearContent()
  {
    for (int i = 0; i < 4; i++)
    {
      Handler.UISuggestedFriends.SetActive(i, false);
      Handler.UISuggestedFriends.SetCheckState(i, false);
    }
    _contacts.Clear();
    _searchResult.Clear();
    Handler.SearchField.text = string.Empty;
    Handler.SearchField.interactable = false;
    if (IncludeRandomPlayer)
    {
      _selectedIndex = RANDOM_PLAYER_INDEX;
      SetPlayButtonsInteractable(true);
    }
    else
    {
      _selectedIndex = INVALID_INDEX;
      SetPlayButtonsInteractable(false);
    }
    Handler.ScrollContent.UpdateData();
  }

  private void PrepareContent()
  {
    ClearContent();
    if (IncludeRandomPlayer)
    {
      SetPlayButtonsInteractable(true);
    }
  }

  /// <summary>
  /// ClearContent runs first, so any earlier selection is dropped on reload. The alphabetical sort
  /// is what the first-match letter lookups in FindNearestUserIndex depend on.
  /// </summary>
  public void ShowContent()
  {
    ClearContent();
    Handler.RefreshableScrollRect.SetLastUpdateLabelText(Singleton<Network.NetworkClient>.Instance.ContactsList.LastUpdate, true);
    _contacts = Network.SortContacts.GetSorted(Singleton<Network.NetworkClient>.Instance.ContactsList.LoadedFriendsAndInvitables, Network.SortContacts.Order.Alphabetical);
    UpdateSearchResult(ref _searchResult, _contacts, _searchString);
    Handler.ScrollContent.UpdateData();
    // Search and suggestions are enabled only when at least one contact loaded.
    if (!ListExtensions.Empty(_contacts))
    {
      Handler.SearchField.interactable = true;
      FillSuggested(Singleton<Network.NetworkClient>.Instance.ContactsList.SuggestedUsers);
    }
    Handler.AlphaScroller.SetOnValueChanged(ScrollToCard);
  }

  /// <summary>
  /// Maps each suggested user to its position in _contacts by ==, so the check state can be
  /// compared with the selected contact.
  /// </summary>
  private void FillSuggested(List<Network.User> friends)
  {
    _suggestedContactIndexes.Clear();
    Handler.UISuggestedFriends.Clean();
    for (int i = 0; i < friends.Count; i++)
    {
      Network.User friend = friends[i];
      int contactIndex = _contacts.FindIndex(x => x == friend);
      Handler.UISuggestedFriends.AddFriend(friend);
      _suggestedContactIndexes.Add(contactIndex);
      Handler.UISuggestedFriends.SetCheckState(i, contactIndex == SelectedToContacts(_selectedIndex));
    }
  }

  /// <summary>
  /// Runs every frame, mapping the top visible row to a contact. When more than half a card is
  /// scrolled past, it counts the next one. Example: shift -230 gives 30 and keeps the row, while
  /// -270 gives 70 and increments it.
  /// </summary>
  public void Update()
  {
    int filteredIndex = VisibleToFiltered(Handler.ScrollContent.FirstVisibleIndex);
    if (filteredIndex < 0 || filteredIndex >= _searchResult.Count)
    {
      return;
    }
    int contactIndex = _searchResult[filteredIndex];
    if (contactIndex < 0)
    {
      contactIndex = 0;
    }
    _firstVisibleIndex = contactIndex;
    float shift = Handler.RefreshableScrollRect.GetContentShift() + (_scrollRectHasOffset ? Handler.RefreshableScrollRect.ContentVerticalShift : 0);
    float cardShift = Math.Abs(shift) % _cardHeight;
    if (cardShift > 50f)
    {
      contactIndex++;
    }
    UpdateAlphaScroll(contactIndex);
  }

  /// <summary>
  /// Acts only when no autoscroll is running and the incremented index differs from the stored top;
  /// the letter comes from _firstVisibleIndex.
  /// </summary>
  private void UpdateAlphaScroll(int firstVisibleIndex)
  {
    if (_needHandleValueChanged && _firstVisibleIndex != firstVisibleIndex)
    {
      Handler.AlphaScroller.SelectLetter(_contacts[_firstVisibleIndex].DisplayName[0], false);
    }
  }

  /// <summary>
  /// Splits the query on whitespace, and each term must match a different word of the name. Only
  /// the last term matches by prefix, and only when the query does not end in whitespace. Example:
  /// "jo sm" matches "John Smith", but "jo " does not.
  /// </summary>
  private static bool TestSearchCondition(Network.User friend, string test)
  {
    if (string.IsNullOrEmpty(test))
    {
      return true;
    }
    bool endsWithSpace = char.IsWhiteSpace(test[test.Length - 1]);
    string[] testParts = test.Trim().ToLower().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    List<string> nameParts = friend.DisplayName.Trim().ToLower().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
    for (int i = 0; i < testParts.Length; i++)
    {
      string testPart = testParts[i];
      bool testByStartsWith = i == testParts.Length - 1 && !endsWithSpace;
      int found = nameParts.FindIndex(namePart => testByStartsWith ? namePart.StartsWith(testPart) : namePart.Equals(testPart));
      if (found == -1)
      {
        return false;
      }
      // Removing the matched word stops one name word from satisfying two terms, so "ann ann"
      // needs two words "ann".
      nameParts.RemoveAt(found);
    }
    return true;
  }

  /// <summary>
  /// Does nothing when the content is shorter than the view. The row centre is offset + (row + 0.5)
  /// * 100. It scrolls only if that centre is within 50 pixels of an edge, or if placeOnTop is set.
  /// Example: row 7 without offset gives 750, and with placeOnTop the target is 700, clamped to the
  /// scrollable range.
  /// </summary>
  private void ScrollTo(int index, bool placeOnTop = false)
  {
    if (Handler == null)
    {
      return;
    }
    if (Handler.RefreshableScrollRect == null || ScrollAreaTransform == null)
    {
      return;
    }
    if (Handler.RefreshableScrollRect.ContentHeight < ScrollAreaTransform.rect.height)
    {
      return;
    }
    if (!IncludeRandomPlayer)
    {
      index = _searchResult.IndexOf(index);
      if (index == INVALID_INDEX)
      {
        return;
      }
    }
    else if (index != RANDOM_PLAYER_INDEX)
    {
      index = _searchResult.IndexOf(SelectedToContacts(index));
      if (index == INVALID_INDEX)
      {
        return;
      }
      index = ContactsToSelected(index);
    }
    float position = (_scrollRectHasOffset ? Handler.RefreshableScrollRect.ContentVerticalShift : 0) + (index + 0.5f) * _cardHeight;
    float visiblePosition = Handler.RefreshableScrollRect.GetContentShift() + position;
    if (visiblePosition < 50f || visiblePosition > ScrollAreaTransform.rect.height - 50f || placeOnTop)
    {
      position -= placeOnTop ? 50f : ScrollAreaTransform.rect.height / 2f;
      position = Mathf.Clamp(position, 0f, (Handler.ScrollContent.transform as RectTransform).rect.height - ScrollAreaTransform.rect.height);
      // Letter syncing stays off until OnAutoScrollFinished.
      _needHandleValueChanged = false;
      Handler.RefreshableScrollRect.PerformAutoscrollToPositionY(position, Handler.AutomaticScrollTime);
    }
  }

  private void ScrollToSelection()
  {
    if (_selectedIndex >= 0)
    {
      ScrollTo(_selectedIndex, false);
    }
  }

  /// <summary>
  /// Returns a position in usersIndexes, not a contact index: the first user whose initial,
  /// compared case-insensitively, satisfies cmp, or -1.
  /// </summary>
  private int FindNearestUserIndex(List<int> usersIndexes, char letter, Comparer cmp)
  {
    int result = INVALID_INDEX;
    for (int i = 0; i < usersIndexes.Count; i++)
    {
      int contactIndex = usersIndexes[i];
      if (cmp(string.Compare(_contacts[contactIndex].DisplayName[0].ToString(), letter.ToString(), true)))
      {
        result = i;
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Handles alpha scroller picks. By default it finds the first user with initial &gt;= letter,
  /// else the first user sharing the last user's initial. With isGreater it finds the first
  /// strictly greater initial, else the last user. A hit scrolls that row to the top; no hit
  /// scrolls to the top.
  /// </summary>
  private void ScrollToCard(char firstLetter, bool isLower = false, bool isGreater = false)
  {
    List<int> users = _searchResult;
    if (!users.Any())
    {
      return;
    }
    int found = INVALID_INDEX;
    if (!isLower && !isGreater)
    {
      found = FindNearestUserIndex(users, firstLetter, x => x >= 0);
      if (found == INVALID_INDEX)
      {
        firstLetter = _contacts[ListExtensions.Last(users)].DisplayName[0];
        found = FindNearestUserIndex(users, firstLetter, x => x == 0);
      }
    }
    else if (isGreater)
    {
      found = FindNearestUserIndex(users, firstLetter, x => x > 0);
      if (found < 0)
      {
        found = users.Count - 1;
      }
    }
    if (found != INVALID_INDEX)
    {
      // Converts the contact index into the row space that ScrollTo expects.
      ScrollTo(ContactsToSelected(_searchResult[found]), true);
    }
    else
    {
      ScrollToTop();
    }
  }

  /// <summary>
  /// The list top sits at the header shift when the offset is applied, else at 0.
  /// </summary>
  public void ScrollToTop()
  {
    float position = _scrollRectHasOffset ? Handler.RefreshableScrollRect.ContentVerticalShift : 0;
    _needHandleValueChanged = false;
    Handler.RefreshableScrollRect.PerformAutoscrollToPositionY(position, Handler.AutomaticScrollTime);
  }

  private void OnAutoScrollFinished()
  {
    _needHandleValueChanged = true;
  }

  /// <summary>
  /// An active PopupCover blocks input, hence the inverted flag.
  /// </summary>
  private void SetPopupInteractable(bool interactable)
  {
    if (PopupCover != null)
    {
      PopupCover.SetActive(!interactable);
    }
  }

  /// <summary>
  /// Index is a visible row. Without a connection it posts the no-network UI and sends no invite;
  /// otherwise the cover stays up until OnFacebookFriendInvited.
  /// </summary>
  private void OnInvitablePressed(int index)
  {
    if (Handler == null || Handler.ViewIsClosing)
    {
      return;
    }
    int contactIndex = _searchResult[VisibleToFiltered(index)];
    if (!Network.NetworkState.IsConnectedToMayhem())
    {
      Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
      return;
    }
    Singleton<Audio.AudioSignals>.Instance.Button.Send();
    _contacts[contactIndex].Invite();
    SetPopupInteractable(false);
  }

  /// <summary>
  /// Converts the visible row to a contact index except for the random row. Pressing the selected
  /// card deselects it and disables play. The suggested checks and cells are then redrawn.
  /// </summary>
  private void OnFriendCardPressed(int index)
  {
    if (!IncludeRandomPlayer || index != RANDOM_PLAYER_INDEX)
    {
      index = _searchResult[VisibleToFiltered(index)];
    }
    if (SelectedToContacts(_selectedIndex) == index)
    {
      _selectedIndex = INVALID_INDEX;
      SetPlayButtonsInteractable(false);
    }
    else
    {
      _selectedIndex = ContactsToSelected(index);
      SetPlayButtonsInteractable(true);
    }
    for (int i = 0; i < _suggestedContactIndexes.Count; i++)
    {
      int contactIndex = _suggestedContactIndexes[i];
      Handler.UISuggestedFriends.SetCheckState(i, contactIndex == SelectedToContacts(_selectedIndex));
    }
    Handler.ScrollContent.UpdateData();
  }

  /// <summary>
  /// Toggles the random-player row. It clears every suggested check, since no suggestion can match
  /// that row.
  /// </summary>
  private void OnRandomPlayerCardPressed(int index = RANDOM_PLAYER_INDEX)
  {
    if (_selectedIndex == RANDOM_PLAYER_INDEX)
    {
      _selectedIndex = INVALID_INDEX;
      SetPlayButtonsInteractable(false);
    }
    else
    {
      _selectedIndex = RANDOM_PLAYER_INDEX;
      SetPlayButtonsInteractable(true);
    }
    for (int i = 0; i < _suggestedContactIndexes.Count; i++)
    {
      Handler.UISuggestedFriends.SetCheckState(i, false);
    }
    Handler.ScrollContent.UpdateData();
  }

  public int CellCount
  {
    // Filtered rows plus the random row; example: 10 matches with the random player gives 11
    // cells.
    get { return _searchResult.Count + (IncludeRandomPlayer ? 1 : 0); }
  }

  public float CellHeight
  {
    get { return _cardHeight; }
  }

  /// <summary>
  /// Called by the fast-scroll list for each visible cell with its row index.
  /// </summary>
  public void UpdateCell(MonoBehaviour cell, int index)
  {
    FriendCardHandler cardHandler = cell as FriendCardHandler;
    if (IncludeRandomPlayer && index == RANDOM_PLAYER_INDEX)
    {
      UpdateRandomPlayerCell(cardHandler, index);
    }
    else
    {
      UpdateFriendCell(cardHandler, index);
    }
  }

  private void UpdateRandomPlayerCell(FriendCardHandler randomPlayerHandler, int index)
  {
    randomPlayerHandler.UpdateCard(StringManager.Instance.Localize("GSCNPP_BTN_NONXTGM_GSTGM_STRID"));
    randomPlayerHandler.CardIndex = RANDOM_PLAYER_INDEX;
    randomPlayerHandler.PressAction = OnRandomPlayerCardPressed;
    randomPlayerHandler.State = index == _selectedIndex ? FriendCardHandler.CardState.Selected : FriendCardHandler.CardState.Default;
  }

  /// <summary>
  /// Invitable users always get the invite action and Invitable state, whatever the selection;
  /// other users are selectable.
  /// </summary>
  private void UpdateFriendCell(FriendCardHandler cardHandler, int index)
  {
    int contactIndex = VisibleToContacts(index);
    Network.User user = _contacts[contactIndex];
    cardHandler.UpdateCard(user);
    // Keeps the visible row, which the press handlers convert back to a contact.
    cardHandler.CardIndex = index;
    if (user.CanInvite)
    {
      cardHandler.State = FriendCardHandler.CardState.Invitable;
      cardHandler.PressAction = OnInvitablePressed;
    }
    else
    {
      cardHandler.PressAction = OnFriendCardPressed;
      if (contactIndex == SelectedToContacts(_selectedIndex))
      {
        cardHandler.State = FriendCardHandler.CardState.Selected;
      }
      else
      {
        cardHandler.State = FriendCardHandler.CardState.Default;
      }
    }
  }

  /// <summary>
  /// Example with the random row: visible 3 becomes filtered 2, then _searchResult[2].
  /// </summary>
  private int VisibleToContacts(int visibleIndex)
  {
    return _searchResult[VisibleToFiltered(visibleIndex)];
  }

  /// <summary>
  /// The random row 0 maps to -1 and INVALID_INDEX maps to -1 or -2, so neither equals a real
  /// contact index.
  /// </summary>
  private int SelectedToContacts(int selectedIndex)
  {
    return selectedIndex - (IncludeRandomPlayer ? 1 : 0);
  }

  private int ContactsToSelected(int indexInContacts)
  {
    return indexInContacts + (IncludeRandomPlayer ? 1 : 0);
  }

  private int VisibleToFiltered(int visibleIndex)
  {
    return visibleIndex - (IncludeRandomPlayer ? 1 : 0);
  }

  public MonoBehaviour GetCellComponent(GameObject cellObject)
  {
    return cellObject.GetComponent<FriendCardHandler>();
  }

  public void FirstVisibleChanged(int index)
  {
  }

  /// <summary>
  /// Tests the result of string.Compare for FindNearestUserIndex.
  /// </summary>
  private delegate bool Comparer(int x);
}

/// <summary>
/// Exposes match options as properties backed by child controls, which are looked up by name on
/// every access.
/// </summary>
public class GameSetupDlgView : ModalView
{
  public GameSetupDlgView()
  {
  }

  public Utils.MatchSetupMode SetupModeUI
  {
    get
    {
      LocalizableComboBox comboBox = FindModeComboBox();
      // Indices outside 0..4 are written back to the combo box as 0 before the cast, so reading
      // can change the control.
      if (comboBox.SelectedIndex < 0 || comboBox.SelectedIndex >= 5)
      {
        comboBox.SelectedIndex = 0;
      }
      return (Utils.MatchSetupMode)comboBox.SelectedIndex;
    }
    set
    {
      LocalizableComboBox comboBox = FindModeComboBox();
      if (comboBox != null)
      {
        comboBox.SelectedIndex = (int)value;
      }
    }
  }

  public bool IsTeacherEnabledUI
  {
    // The switch is a Scrollbar. Any nonzero value reads as true, and the setter writes 1 or 0.
    get { return Convert.ToBoolean(FindSwitch("TeacherGroup").value); }
    set { FindSwitch("TeacherGroup").value = Convert.ToSingle(value); }
  }

  public bool IsBestWordEnabledUI
  {
    get { return Convert.ToBoolean(FindSwitch("BestWordGroup").value); }
    set { FindSwitch("BestWordGroup").value = Convert.ToSingle(value); }
  }

  private LocalizableComboBox FindModeComboBox()
  {
    // Returns the first child LocalizableComboBox named "ComboBox", or null; the getter of
    // SetupModeUI uses it without a null check.
    return PrefabObject.transform.GetComponentsInChildren<LocalizableComboBox>()
      .FirstOrDefault(t => t.name == "ComboBox");
  }

  private Scrollbar FindSwitch(string groupName)
  {
    // Matches a Scrollbar named "Switch" whose parent has the group name, so each option group
    // needs that layout.
    return PrefabObject.transform.GetComponentsInChildren<Scrollbar>()
      .FirstOrDefault(t => t.transform.parent.name == groupName && t.name == "Switch");
  }
}
