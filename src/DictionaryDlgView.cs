/*
 * Keeps the word list dialog in step with the match by listening to engine and game signals. On
 * those signals it refills the dictionary header, rack, letter tiles and moves table through the
 * handler's widgets. Content is built in OnCreate when a match already exists, otherwise on
 * MatchInitCompleted. Turn changes and rack fills redraw the rack and moves, and a language change
 * re-localizes the texts. The static two-letter data is computed from the static currentMatch,
 * which must be set before UpdateTwoLettersWords runs.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Engine;
using Utils;
using Game;
using UnityEngine;
using Systems;
using UnityEngine.UI;

public class DictionaryDlgView : ModalView
{
	/// <summary>
	/// UpdateTwoLettersWords takes the language and rules from this field rather than from
	/// EngineAPI, so it must be assigned first.
	/// </summary>
	public static Engine.Match currentMatch;

	public override string PrefabName { get { return "Game/DictionaryDialog"; } }

    public override bool IsStatic { get { return true; } }

    public override string ParentName { get { return "AllPanels/RightPanel/DialogContainer"; } }

    DictionaryDlgHandler Handler { get { return ViewHandler as DictionaryDlgHandler; } }

    public override void OnCreate()
    {
        var engineSignals = Singleton<Engine.EngineSignals>.Instance;
        engineSignals.MatchInitCompleted.AddListener(OnMatchInit);
        engineSignals.FillRackCompleted.AddListener(OnUpdateRack);
        engineSignals.FillAllRacksCompleted.AddListener(UpdateRack);
        engineSignals.ChangeTurnAnimCompleted.AddListener(OnUpdateTurn);
        var gameSignals = Singleton<Game.GameSignals>.Instance;
        gameSignals.PassToPlayerPopupOpened.AddListener(OnHideRackContent);
        gameSignals.PassToPlayerPopupClosed.AddListener(OnShowRackContent);
        gameSignals.LanguageSelected.AddListener(OnLanguageSelected);

        // The localized messages are loaded here and loaded again on each language change.
        Handler.WordValidMessage = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_VLDMSG_STRID");
        Handler.WordInvalidMessage = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_INVLDMSG_STRID");
        Handler.NoTwoLetterWords = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_NO2LTTRWRDS_STRID");
        // Every typed character passes through ValidateInput.
        Handler.InputField.onValidateInput = ValidateInput;

        // Without a match the content is filled later by OnMatchInit.
        if (Singleton<EngineAPI>.Instance.Match == null)
        {
            base.OnCreate();
            return;
        }

        // Fills the dialog at once for an existing match. The tiles tab shows whatever letter data
        // UpdateTwoLettersWords last built, because that data is not rebuilt here.
        Handler.SwitchToTab(0);
        UpdateMainField();
        UpdateRack();
        UpdateTilesTab();
        UpdateMovesTab();
        base.OnCreate();
    }

    /// <summary>
    /// Removes the same listeners that OnCreate added.
    /// </summary>
    public override void OnDestroy()
    {
        var engineSignals = Singleton<Engine.EngineSignals>.Instance;
        engineSignals.MatchInitCompleted.RemoveListener(OnMatchInit);
        engineSignals.FillAllRacksCompleted.RemoveListener(UpdateRack);
        engineSignals.FillRackCompleted.RemoveListener(OnUpdateRack);
        engineSignals.ChangeTurnAnimCompleted.RemoveListener(OnUpdateTurn);
        var gameSignals = Singleton<Game.GameSignals>.Instance;
        gameSignals.PassToPlayerPopupOpened.RemoveListener(OnHideRackContent);
        gameSignals.PassToPlayerPopupClosed.RemoveListener(OnShowRackContent);
        gameSignals.LanguageSelected.RemoveListener(OnLanguageSelected);
        base.OnDestroy();
    }

    /// <summary>
    /// The two-letter data is rebuilt before UpdateTilesTab, because the tiles are made from it.
    /// </summary>
    public void OnMatchInit()
    {
        if (Singleton<EngineAPI>.Instance.Match == null)
            return;

        UpdateMainField();
        UpdateTwoLettersWords();
        UpdateTilesTab();
        UpdateRack();
        UpdateMovesTab();
    }

    /// <summary>
    /// Skips when the handler or the match is missing.
    /// </summary>
    void OnLanguageSelected(cyteria.bellevo.framework.LangID obj)
    {
        var engineApi = Singleton<EngineAPI>.Instance;
        if (Handler == null || engineApi.Match == null)
            return;

        Handler.DictionaryNameLabel.text = UIUtils.GetWordsListTitleLocString(engineApi.Match.MatchDictType);
        Handler.DictionaryName = StringUtils.GetWordsListDictionaryString(engineApi.Dictionary.WordsListDict);

        // The on-screen text is compared before the messages are reloaded. If the old no-words
        // message is showing, it is swapped for the new language's version, which could not be
        // matched after the reload.
        var noLettersWasSelected = Handler.NoTwoLetterWords == Handler.TwoLetterWords.text;

        Handler.WordValidMessage = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_VLDMSG_STRID");
        Handler.WordInvalidMessage = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_INVLDMSG_STRID");
        Handler.NoTwoLetterWords = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_NO2LTTRWRDS_STRID");

        if (noLettersWasSelected)
            Handler.TwoLetterWords.text = Handler.NoTwoLetterWords;

        Handler.LastUpdateTimeText.text = StringManager.Instance.Localize("DICTIONARIES_UPDATING_LAST_UPDATE_STRID") + " " + Singleton<DictionariesUpdater>.Instance.GetLastDictLastUpdateTime(engineApi.Match.MatchDictType);

        // Re-renders any existing check result in the new language.
        Handler.SubmittedTextUpdate();
    }

    /// <summary>
    /// Returning '\0' makes the input field drop the character, so only characters that pass
    /// char.IsLetter can be typed. Digits, spaces and punctuation are rejected.
    /// </summary>
    public char ValidateInput(string text, int charIndex, char addedChar)
    {
        var ch = '\0';
        if (char.IsLetter(addedChar))
        {
            ch = addedChar;
        }

        return ch;
    }

    void OnShowRackContent()
    {
        UpdateRack();
    }

    /// <summary>
    /// The rack is cleared while the pass-to-player popup is open and redrawn when it closes.
    /// </summary>
    void OnHideRackContent()
    {
        Handler.ClearRack();
    }

    void OnUpdateTurn()
    {
        UpdateRack();
        UpdateMovesTab();
    }

    /// <summary>
    /// The signal's index is not used, and the whole rack is redrawn.
    /// </summary>
    void OnUpdateRack(int i)
    {
        UpdateRack();
    }

    /// <summary>
    /// Sets the flag, title, dictionary name and last-update text from the match's dictionary type,
    /// and hides the title image when none is configured. Clearing the input field means each call
    /// starts with an empty check.
    /// </summary>
    void UpdateMainField()
    {
        var engine = Singleton<EngineAPI>.Instance;

        Handler.FlagImage.sprite = CountryFlagConfig.GetCountryFlag(engine.Match.MatchDictType);
        var titleSprite = DictionaryTitleImageConfig.GetTitleImage(engine.Match.MatchDictType);
        Handler.DictionaryNameLabel.text = UIUtils.GetWordsListTitleLocString(engine.Match.MatchDictType);
        Handler.DictionaryName = StringUtils.GetWordsListDictionaryString(engine.Dictionary.WordsListDict);
        if (titleSprite)
        {
            Handler.DictionaryImage.sprite = titleSprite;
            Handler.DictionaryImage.gameObject.SetActive(true);
        }
        else
            Handler.DictionaryImage.gameObject.SetActive(false);
        Handler.CleanInputField();
        Handler.LastUpdateTimeText.text = StringManager.Instance.Localize("DICTIONARIES_UPDATING_LAST_UPDATE_STRID") + " " + Singleton<DictionariesUpdater>.Instance.GetLastDictLastUpdateTime(engine.Match.MatchDictType);
    }

    /// <summary>
    /// Rebuilds the moves table from the match's move list. It adds a round row before each new
    /// round, one row per shown move and a running total per player.
    /// </summary>
    private void UpdateMovesTab()
    {
        int playerCount = Singleton<EngineAPI>.Instance.PlayerCount;
        var playerIds = new string[playerCount];
        string lastPlayer = string.Empty;

        for (int i = 0; i < playerCount; ++i)
        {
            playerIds[i] = Singleton<EngineAPI>.Instance.GetPlayerByIndex(i).PlayerId;
        }

        // A new round starts when there is no earlier shown move, or when the mover's index is not
        // after the previous mover's. With players A and B and moves A, B, A: the first A opens
        // round 1 and B does not. The second A opens round 2 because B's index 1 is at least A's
        // index 0.
        var AreBeforeLastMove = new System.Predicate<string>(playerId => {
            if (string.IsNullOrEmpty(lastPlayer))
                return true;
            return playerIds.FindIndex(lastPlayer) >= playerIds.FindIndex(playerId);
        });

        var dicScores = new Dictionary<string, int>();

        bool needDarkRow = false;

        Handler.MoveTable.RemoveAllRows();
        Handler.MoveTable.StartTable();
        int round = 1;
        foreach (var move in Singleton<EngineAPI>.Instance.Match.Moves)
        {
            var session = Singleton<MatchSessionManager>.Instance.CurrentMatch;
            var user = session.GetUser(move.PlayerId);

            var playerName = string.Empty;

            if (user != null)
            {
                playerName = session.SessionType != MatchMode.gameModePassAndPlay && user.IsLocal ? 
                    StringManager.Instance.Localize("EOG_LBL_PNAME_YOU_STRID") : user.Username;
            }

            playerName = StringManager.Instance.Localize(playerName, true);

            var names = playerName.Split(' ');

            // A name over nine characters keeps only its first space-separated word. If that word
            // is still over nine, it becomes its first eight characters plus '...', so
            // 'Bartholomew Q' becomes 'Bartholo...'.
            if (playerName.Length > 9)
            {
                if (names[0].Length > 9)
                    playerName = names[0].Substring(0, 8) + "...";
                else
                    playerName = names[0];
            }

            // Move types not listed get no row, add no score and do not count as the last mover
            // for round detection.
            bool useRow = true;

            string moveStr = string.Empty;
            switch (move.Type)
            {
                case Engine.MoveType.exchange:
			        moveStr = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_MVS_EXCHNGD_STRID");
                    moveStr = moveStr.Replace("[NUMBER_OF_TILES]", move.PlayDataList.Count.ToString());
                    break;
                case Engine.MoveType.forfeit:
                case Engine.MoveType.nudge_forfeit:
                    moveStr = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_MVS_FRFTED_STRID");
                    break;
                case Engine.MoveType.firstType:
                    moveStr = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_MVS_PSSD_STRID");
                    break;
                case Engine.MoveType.play:
                case Engine.MoveType.playDuplicate:
                    moveStr = LetterUtils.ReplaceAllSpecialCharacters(move.PlayedWord.ToString());
                    break;
                default:
                    //we don't need any other moves like timeout, last pass etc.
                    useRow = false;
                    break;
            }

            if (!useRow)
                continue;

            var score = move.GetMoveScore();

            // A player's total starts at zero on their first shown move and adds every shown
            // move's score.
            if (!dicScores.ContainsKey(move.PlayerId))
                dicScores[move.PlayerId] = 0;
            dicScores[move.PlayerId] += score;

            if ((AreBeforeLastMove(move.PlayerId)))
            {
                string roundStr = StringManager.Instance.Localize("GSCNPP_TXT_WRDLST_MVS_RND_STRID");
                roundStr = roundStr.Replace("[#_ROUND]", round.ToString());
                // Round rows get the opposite shading flag to move rows.
                Handler.MoveTable.AddRow(new string[] {
                    roundStr,
                    string.Empty,
                    string.Empty,
                    string.Empty
                }, !needDarkRow);
                ++round;
            }

            Handler.MoveTable.AddRow(new string[] {
                    playerName,
                    moveStr,
                    score.ToString(),
                    dicScores[move.PlayerId].ToString()
                }, needDarkRow);

            lastPlayer = move.PlayerId;
        }
        Handler.MoveTable.EndTable();
    }

    /// <summary>
    /// When a match and the current local player exist, fills exactly seven slots. Each slot gets a
    /// tile where the rack has one, or a placeholder for an empty position or one beyond the rack
    /// size. Rack positions past seven are not shown. Without a match or player the rack is left
    /// empty.
    /// </summary>
    void UpdateRack()
    {
        Handler.ClearRack();
        var engineApi = Singleton<EngineAPI>.Instance;

        if (engineApi.Match == null)
            return;

		int currentPlayerIndex = engineApi.Match.MatchData.CurrentLocalPlayerIndex;
        var currentPlayer = engineApi.Match.MatchData.GetPlayerByIndex(currentPlayerIndex);
        if (currentPlayer == null)
        {
            if (this.IsLogEnabled())
                this.LogError("can't find current local player");
            return;
        }
        var rack = currentPlayer.Rack;

        for (int i = 0; i < 7; ++i)
        {
            if (i < rack.Size)
            {
                var tile = rack.GetTileAtPosition(i);
                if (tile != null)
                    Handler.AddRackTile(tile.Letter, tile.Value);
                else
                    Handler.AddRackEmptyTile();

            }
            else
                Handler.AddRackEmptyTile();
        }
    }

    /// <summary>
    /// Returns false and logs when no dictionary is set. Otherwise the word is uppercased and
    /// checked by the match rules.
    /// </summary>
    public bool ValidateWord(string text)
    {
        var engineApi = Singleton<EngineAPI>.Instance;

        if (engineApi.Dictionary == null)
        {
            if (this.IsLogEnabled())
                this.LogError("engine api dictionary is not set");
            return false;
        }
        return engineApi.Match.Rules.IsWordInDictionary(text.ToUpper());
    }

    public void OnExit()
    {
        Close();
    }

    /// <summary>
    /// Tests every ordered pair of the language's meta letters, skipping the blank ' ', so n
    /// letters give n*n lookups. Each letter's points are recorded when it is met as a prefix,
    /// which also fixes the tile order. A found word such as 'AB' is listed under A and under B,
    /// while a double such as 'AA' is listed once under A.
    /// </summary>
    public static void UpdateTwoLettersWords()
    {
        var metaLetters = LetterUtils.CreateMetaLetters(currentMatch.MatchLanguage);
        DictionaryDlgHandler.CleanLetterInfo();

        // A single two-character buffer is reused, with both characters overwritten for each pair.
        var testWord = new System.Text.StringBuilder("XX");

        foreach (var metaPrefix in metaLetters)
        {
            if (metaPrefix.Letter == ' ')
                continue;
            DictionaryDlgHandler.AddLetterPoint(metaPrefix.Letter, metaPrefix.Points);
            foreach (var metaSuffix in metaLetters)
            {
                if (metaSuffix.Letter == ' ')
                    continue;
                testWord[0] = metaPrefix.Letter;
                testWord[1] = metaSuffix.Letter;

                var twoLetters = testWord.ToString();
                if (currentMatch.Rules.IsWordInDictionary(twoLetters))
                {
                    if (metaPrefix.Letter == metaSuffix.Letter)
                        DictionaryDlgHandler.AddTwoLetterWord(twoLetters, metaPrefix.Letter);
                    else
                        DictionaryDlgHandler.AddTwoLetterWord(twoLetters, metaPrefix.Letter, metaSuffix.Letter);
                }
            }
        }
    }

    void UpdateTilesTab()
    {
        Handler.UpdateTilesTab();
    }

    void AdjustHUDScale(float scale)
    {
        Handler.Header.localScale = new Vector3(scale, scale, scale);
        Handler.Body.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Portrait hides the letter filter grid unless the display is also landscape-like. In that
    /// case the header and body scale to 0.6, the frame goes slim and the grid is shown again.
    /// Every other case restores scale 1 and the normal frame.
    /// </summary>
    public override void OnOrientationChanged()
    {
        base.OnOrientationChanged();
        var orientation = Singleton<DisplayManager>.Instance;
        var isPortrait = orientation.IsPortrait;

        Handler.SetCanFilterWords(!isPortrait);

        if (Singleton<DisplayManager>.Instance.IsPortrait && Singleton<DisplayManager>.Instance.IsLansdcapeLike)
        {
            AdjustHUDScale(0.6f);
            Handler.SetFrameSlim(true);

            Handler.SetCanFilterWords(true);
        }
        else
        {
            AdjustHUDScale(1f);
            Handler.SetFrameSlim(false);
        }
    }

    /// <summary>
    /// Only posts the dictionary swipe-right signal.
    /// </summary>
    public void OnSwipeRight()
    {
        Singleton<SceneGestureSignals>.Instance.DictionarySwipeRight.Post();
    }
}
