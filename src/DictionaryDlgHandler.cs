/*
 * Drives the in-match word list dialog. It has a letters tab with one tile per letter and the
 * two-letter words that contain it, a moves tab, a rack display and a text box that checks a typed
 * word. The static letter data is filled by AddLetterPoint and AddTwoLetterWord after
 * CleanLetterInfo. UpdateTilesTab must run afterwards to turn that data into clickable tiles. Word
 * checks pass the typed text to the view's ValidateWord and show a coloured result.
 */
using System.Collections.Generic;
using Engine;
using Game;
using Utils;
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class DictionaryDlgHandler : BaseViewHandler
{
    public RectTransform ResizableFrame;

    public Toggle[] TabButtons;

    public RectTransform[] TabPanels;

    public string DictionaryName;

    public string WordValidMessage;

    public string WordInvalidMessage;

    public string NoTwoLetterWords;

    /// <summary>
    /// SetFrameSlim applies the ForIPad offsets in the slim layout and the Normal ones otherwise.
    /// </summary>
    public int LettersOffsetForIPad = 100;

    public int ButtonOffsetForIPad = 100;

    public float PanelsWidth;

    public float PanelsWidthSlim;

    public int LettersOffsetNormal;

    public int ButtonOffsetNormal;

    public RectTransform Header;

    public RectTransform Body;

    //upper part
    public Image FlagImage;
    public Image DictionaryImage;

    public Text DictionaryNameLabel;

    //playing rack
    public GridLayoutGroup PlayerRack;

    public VerticalLayoutGroup LettersTabLayout;

    //find word by text
    public InputField InputField;

    public Text CheckResultText;
    public Toggle InputSearchIcon;
    public Toggle InputCleanIcon;
    public Toggle InputNoIcon;

    //bottom panel
    public Text TwoLetterWords;

    public Button ShowAllButton;

    //grid for words filtered by letter
    public GridLayoutGroup TileGrid;

    //table for previous played words
    public Widgets.Table MoveTable;

    public Text LastUpdateTimeText;

    [SerializeField] ScrollRect _movesScrollRect;

    /// <summary>
    /// The frame width, the letters tab's top and bottom padding and the show-all button's vertical
    /// anchored position all take their slim or normal value together.
    /// </summary>
    public void SetFrameSlim(bool isSlim)
    {
        ResizableFrame.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, isSlim ? PanelsWidthSlim : PanelsWidth);

        LettersTabLayout.padding.top = isSlim ? LettersOffsetForIPad : LettersOffsetNormal;
        LettersTabLayout.padding.bottom = isSlim ? LettersOffsetForIPad : LettersOffsetNormal;

        RectTransform rectTransf = ShowAllButton.transform as RectTransform;
        rectTransf.anchoredPosition = new Vector2(rectTransf.anchoredPosition.x, isSlim ? ButtonOffsetForIPad : ButtonOffsetNormal);
    }

    public void Start()
    {
        InputSearchIcon.isOn = true;
    }

    /// <summary>
    /// The slide-in and slide-out parameters are set before the base open so that they apply to
    /// this opening.
    /// </summary>
    public override void Open()
    {
        SetOpenAnimParam(new AnimationParameter ("SlideIn", true));
        SetCloseAnimParam(new AnimationParameter ("SlideOut", true));
        base.Open();
    }

    /// <summary>
    /// _shown is true between OnShow and OnHide, and OnBack ignores back presses outside that time.
    /// </summary>
    bool _shown;
    public bool Shown { get { return _shown; } }
    public override void OnShow()
    {
		_shown = true;
        base.OnShow();

		// The match id is read from the current session each time the dialog is shown.
		RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_DICTIONARY_OPEN_USE_INFO, Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
    }

    public override void OnHide()
    {
        _shown = false;
        base.OnHide();
    }

    public override void OnBack()
    {
        if (_shown)
            base.OnBack();
    }

    public void OnExit()
    {
        ((DictionaryDlgView)View).OnExit();
    }

    /// <summary>
    /// Restores the full two-letter list and swaps the show-all button for the last-update text.
    /// </summary>
    public void OnShowAllWords()
    {
        TwoLetterWords.text = AllTwoLetterWords.ToString();
        ShowButtomContent(BottomContent.DictUpdateTime);
    }

    /// <summary>
    /// Clears any earlier check result when editing starts. On Android the search icon stays on;
    /// elsewhere the icon follows whether the field has text.
    /// </summary>
    public void OnStartEdit()
    {
        MoveTextEndDelayed(InputField);

        CheckResultText.text = string.Empty;

        if (!DefineConstants.IsAndroid)
            UpdateInputIcon();
        else
            InputSearchIcon.isOn = true;
    }

    /// <summary>
    /// Resets the moves list content to its zero anchored position each time the object is enabled.
    /// </summary>
    void OnEnable()
    {
        _movesScrollRect.content.anchoredPosition = Vector2.zero;
    }

    public void OnClearAndStartEditing()
    {
        CleanInputField();
        InputField.ActivateInputField();
    }

    /// <summary>
    /// Both history slots are cleared along with the field, so a later cancel cannot bring old text
    /// back.
    /// </summary>
    public void CleanInputField()
    {
        _evenInputText = _oddInputText = InputField.text = string.Empty;
        UpdateInputIcon();
    }
        
    string _currentWordToCheck;

    /// <summary>
    /// This is a two-step history of the field text: _oddInputText holds the latest value and
    /// _evenInputText the one before it. OnTextSubmitted puts the earlier value back when the edit
    /// was cancelled.
    /// </summary>
    string _oddInputText = string.Empty;
    string _evenInputText = string.Empty;
    public void OnTextChanged(string text)
    {
        // Cancelled edits do not shift the history, so the value from before the last accepted
        // change is kept.
        if (!InputField.wasCanceled)
        {
            _evenInputText = _oddInputText;
            _oddInputText = InputField.text;
        }

        // The word to check comes from the callback argument rather than the field, and
        // SubmittedTextUpdate reads it later.
        _currentWordToCheck = text;

        if (!DefineConstants.IsAndroid)
            UpdateInputIcon();
        else
            InputSearchIcon.isOn = true;
        CheckResultText.text = string.Empty;
    }

    /// <summary>
    /// These are rich-text colours for the check result and for the greyed second letter of each
    /// two-letter word.
    /// </summary>
    const string ValidMessageColor = "#169e0b";
    const string InvalidMessageColor = "#ed1c24";
    const string GreyColor = "#747682";
    
    public void OnTextSubmitted(string text)
    {
        // On cancel the field returns to the text that preceded the latest change. Both history
        // slots then take the kept text.
        if (InputField.wasCanceled)
            InputField.text = _evenInputText;
        
        _evenInputText = _oddInputText = InputField.text;

        SubmittedTextUpdate();

		// Only non-empty submissions are tracked.
		if (!string.IsNullOrEmpty(_currentWordToCheck))
		{
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_DICTIONARY_WORD_USE_INFO, Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
		}
    }

    /// <summary>
    /// Empty input only resets the icons. Otherwise the word is validated through the view, and the
    /// localized message has its [LANGUAGE] placeholder replaced by DictionaryName. The message is
    /// then wrapped in a green or red colour tag, for example
    /// '&lt;color=#169e0b&gt;...&lt;/color&gt;'.
    /// </summary>
    public void SubmittedTextUpdate()
    {
        if (string.IsNullOrEmpty(_currentWordToCheck))
        {
            InputSearchIcon.isOn = true;
            InputCleanIcon.isOn = false;
            return;
        }

		//RR, CH, LL hack for Spanish SWL List dictionary
		if (Singleton<EngineAPI>.Instance.Dictionary.WordsListDict == Dictionary.WordsListDict.wordsListSWL)
		{
			// After uppercasing, the pairs are replaced in the order RR, then LL, then CH, so
			// 'perro' becomes 'PE[O' and 'calle' becomes 'CA]E'. The stored word itself changes,
			// so later calls see the replaced form.
			_currentWordToCheck = _currentWordToCheck.ToUpper()
                .Replace("RR", "[")
                .Replace("LL", "]")
                .Replace("CH", "}");
		}

        InputCleanIcon.isOn = true;

        bool isValid = ((DictionaryDlgView)View).ValidateWord(_currentWordToCheck);

        string validationString = string.Empty;

        string color;

        if (isValid)
        {
            validationString = WordValidMessage;
            color = ValidMessageColor;
        }
        else
        {
            validationString = WordInvalidMessage;
            color = InvalidMessageColor;
        }

        validationString = validationString.Replace("[LANGUAGE]", DictionaryName);

        CheckResultText.text = string.Format("<color={1}>{0}</color>", validationString, color);
    }

    /// <summary>
    /// Toggle callbacks fire for both on and off, and only the toggle being turned on switches the
    /// tab.
    /// </summary>
    public void SwitchToMovesList(bool isOn)
    {
        if (!isOn)
            return;

        SwitchToTab(1);
    }

    public void SwitchToLetters(bool isOn)
    {
        if (!isOn)
            return;

        SwitchToTab(0);
    }

    /// <summary>
    /// The loop counts TabButtons but indexes TabPanels, so TabPanels needs at least as many
    /// entries. Only the chosen panel stays active. The click sound plays only when that panel was
    /// inactive before, so re-selecting the open tab is silent. Tab 1 is the moves list and is
    /// tracked when chosen.
    /// </summary>
    public void SwitchToTab(int tabIndex)
    {
        for (int i = 0; i < TabButtons.Length; ++i)
        {
            bool wasActiveAlready = TabPanels[i].gameObject.activeSelf;
            if (i == tabIndex)
            {
                TabPanels[i].gameObject.SetActive(true);

                if (!wasActiveAlready)
                    Singleton<Audio.AudioSignals>.Instance.Click.Send();
            }
            else
                TabPanels[i].gameObject.SetActive(false);
        }

		if (tabIndex == 1)
		{
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_DICTIONARY_HISTORY_USE_INFO, Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
		}
    }

    public void SetCanFilterWords(bool value)
    {
        if (value)
            TileGrid.gameObject.SetActive(true);
        else
            TileGrid.gameObject.SetActive(false);
    }

    /// <summary>
    /// The two-letter data is static, so every dialog shares it and it outlives any one dialog.
    /// CleanLetterInfo empties it before a rebuild.
    /// </summary>
    const int ALL_TWO_LETTER_WORDS_DEFAULT_CAPACITY = 256;
    static StringBuilder AllTwoLetterWords = new StringBuilder(ALL_TWO_LETTER_WORDS_DEFAULT_CAPACITY);
    public static void CleanLetterInfo()
    {
        _lettersInfo.Clear();
        _sortedLetters.Clear();
        AllTwoLetterWords = new StringBuilder(ALL_TWO_LETTER_WORDS_DEFAULT_CAPACITY);
    }

    /// <summary>
    /// Holds letters in the order AddLetterPoint received them, and this order sets the tile order
    /// in UpdateTilesTab. A letter added twice appears twice.
    /// </summary>
    static List<char> _sortedLetters = new List<char>();

    /// <summary>
    /// Holds the tile points for one letter and the space-separated, already formatted two-letter
    /// words containing it.
    /// </summary>
    class LetterInfo
    {
        public int Points;
        public StringBuilder Words = new StringBuilder();
    }

    static Dictionary<char, LetterInfo> _lettersInfo = new Dictionary<char, LetterInfo>();

    /// <summary>
    /// Creates the entry if needed and overwrites its points, so the last call for a letter wins.
    /// </summary>
    public static void AddLetterPoint(char letter, int points)
    {
        if (!_lettersInfo.ContainsKey(letter))
            _lettersInfo[letter] = new LetterInfo();

        _lettersInfo[letter].Points = points;
        _sortedLetters.Add(letter);
    }

    /// <summary>
    /// The word must have at least two characters. The second one is greyed, so 'AB' becomes
    /// 'A&lt;color=#747682&gt;B&lt;/color&gt;', and then LetterUtils replaces special characters.
    /// The result is appended with a leading space to the full list and to each letter's list.
    /// Passing no secondLetter adds it only under the first letter, which keeps a double-letter
    /// word from being listed twice.
    /// </summary>
    public static void AddTwoLetterWord(string word, char firstLetter, char? secondLetter = null)
    {
        word = string.Format("{0}<color={1}>{2}</color>", word[0], GreyColor, word[1]);
        word = LetterUtils.ReplaceAllSpecialCharacters(word);
        
        AllTwoLetterWords.Append(' ');
        AllTwoLetterWords.Append(word);

        AddWordToLetterInfo (firstLetter, word);
        if (secondLetter != null)
            AddWordToLetterInfo(secondLetter.Value, word);
    }

    /// <summary>
    /// A letter not seen yet gets an entry with zero points, so words can be recorded before its
    /// points or without them.
    /// </summary>
    internal static void AddWordToLetterInfo(char letter, string word)
    {
        if (!_lettersInfo.ContainsKey(letter))
            _lettersInfo[letter] = new LetterInfo();

        var info = _lettersInfo[letter];
        info.Words.Append(' ');
        info.Words.Append(word);
    }

    /// <summary>
    /// Destroys the old tiles, then adds one clickable tile showing letter and points for each
    /// entry of _sortedLetters.
    /// </summary>
    public void UpdateTilesTab()
    {
        var tileGridTransform = TileGrid.GetComponent<RectTransform>();
        RemoveAllChildren(tileGridTransform);

        foreach (var letter in _sortedLetters)
        {
            var tile = new GameObject("ClearTile");
            var info = _lettersInfo[letter];

            var tilePainter = tile.AddComponent<Widgets.TilePainter>();
            tile.AddComponent<TilePainterStyleListener>();
            tilePainter.TileLink = new UIUtils.DummyTile(letter, info.Points);

            tile.AddComponent<Button>();
            var button = tile.GetComponent<Button>();
            // Each click handler captures its own copy of the letter.
            var letterForLambda = letter;
            button.onClick.AddListener(() =>
                {
                    OnLetterClick(letterForLambda);
                });

            tile.GetComponent<RectTransform>().SetParent(tileGridTransform, false);
        }

        // The text is cleared now, and ResetTilesTab restores the full word list one frame later.
        TwoLetterWords.text = string.Empty;
        CoroutineCreator.Instance.DelayActionOneFrame(ResetTilesTab);
    }

    /// <summary>
    /// Shows the words for the clicked letter. If the letter has no entry or an empty list, it
    /// shows the no-words message instead. Either way the show-all button appears as the way back.
    /// </summary>
    void OnLetterClick(char letter)
    {
        LetterInfo letterInfo;
        if (_lettersInfo.TryGetValue(letter, out letterInfo))
        {
            var words = letterInfo.Words.ToString();

            if (!string.IsNullOrEmpty(words))
                TwoLetterWords.text = words;
            else
                TwoLetterWords.text = NoTwoLetterWords;
        }
        else
            TwoLetterWords.text = NoTwoLetterWords;
        
        ShowButtomContent(BottomContent.ShowAllButton);
    }

    public void ClearRack()
    {
        RemoveAllChildren(PlayerRack.GetComponent<RectTransform>());
    }

    /// <summary>
    /// The tile is parented without keeping its world position, so the rack's grid layout places
    /// it.
    /// </summary>
    public void AddRackTile(char letter, int points)
    {
        var tileObject = new GameObject("ClearTile");

        var tilePainter = tileObject.AddComponent<Widgets.TilePainter>();
        tileObject.AddComponent<TilePainterStyleListener>();
        tilePainter.TileLink = new UIUtils.DummyTile(letter, points);

        var tileTransform = tileObject.GetComponent<RectTransform>();
        tileTransform.SetParent(PlayerRack.GetComponent<RectTransform>(), false);
    }

    /// <summary>
    /// A placeholder with only a RectTransform keeps an empty slot in the rack grid.
    /// </summary>
    public void AddRackEmptyTile()
    {
        var tileObject = new GameObject("TilePlaceholder");

        tileObject.AddComponent<RectTransform>();

        var tileTransform = tileObject.GetComponent<RectTransform>();
        tileTransform.SetParent(PlayerRack.GetComponent<RectTransform>(), false);
    }

    public void ResetTilesTab()
    {
        TwoLetterWords.text = AllTwoLetterWords.ToString();
        ShowButtomContent(BottomContent.DictUpdateTime);
    }

    /// <summary>
    /// The no-text icon and the clean icon switch as a pair, so exactly one of them is on.
    /// </summary>
    void UpdateInputIcon()
    {
        if (string.IsNullOrEmpty(InputField.text))
        {
            InputNoIcon.isOn = true;
            InputCleanIcon.isOn = false;
        }
        else
        {
            InputCleanIcon.isOn = true;
            InputNoIcon.isOn = false;
        }
    }

    /// <summary>
    /// Children are gathered first and destroyed afterwards. Unity finishes Object.Destroy at the
    /// end of the frame, so within the same frame the old children still sit beside any new ones.
    /// </summary>
    void RemoveAllChildren(RectTransform parentTransform)
    {
        var childrenToDestroy = new List<GameObject>();
        foreach (Transform child in parentTransform)
        {
            childrenToDestroy.Add(child.gameObject);
        }
        childrenToDestroy.ForEach(child =>
            {
                Object.Destroy(child);
            });
    }

    public void OnSwipeRight()
    {
        ((DictionaryDlgView)View).OnSwipeRight();
    }

    enum BottomContent
    {
        ShowAllButton,
        DictUpdateTime,
    }

    /// <summary>
    /// Shows either the last-update text or the show-all button, never both.
    /// </summary>
    void ShowButtomContent(BottomContent content)
    {
        var dictContent = (content == BottomContent.DictUpdateTime);
        LastUpdateTimeText.gameObject.SetActive(dictContent);
        ShowAllButton.gameObject.SetActive(!dictContent);
    }
}
