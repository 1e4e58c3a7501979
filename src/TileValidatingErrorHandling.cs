/*
 * Turns the engine's invalid-move signals into localized error popups with a title, a message and
 * an OK button. Init subscribes one handler per signal on the EngineSignals singleton and Shutdown
 * removes the same handlers, so the two calls go in pairs. The handlers read the injected
 * StringManager, so it must be set before any signal fires. Most handlers share the common
 * invalid-play title and differ only in their message key, while the dictionary case builds both
 * its key and its text from the rejected words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements;
using Engine;
using cyteria.bellevo.framework;
using Utils;

public class TileValidatingErrorHandling
{
  private const String COMMON_TITLE_KEY = "GSCNPP_TXT_INVLDPLY_TTL_STRID";
  private const String NOT_IN_DICTIONARY_TITLE_KEY = "GSCNPP_TXT_INVLDWRD_TTL_STRID";
  private const String INVALID_PLAY_AXIS_MESSAGE_KEY = "GSCNPP_TXT_INVLDPLY_AXIS_MSG_STRID";
  private const String INVALID_PLAY_CENTER_MESSAGE_KEY = "GSCNPP_TXT_INVLDPLY_CNTR_MSG_STRID";
  private const String INVALID_PLAY_1LETTER_MESSAGE_KEY = "GSCNPP_TXT_INVLDPLY_1LTTR_MSG_STRID";
  private const String INVALID_PLAY_TOUCHING_MESSAGE_KEY = "GSCNPP_TXT_INVLDPLY_TCHNG_MSG_STRID";
  private const String INVALID_PLAY_INVALID_WORD_MESSAGE_KEY = "GSCNPP_BTN_INVLDWRD_MSG{0}_STRID";

  private const String INVLDPLY_LATENUDG_MESSAGE_KEY = "GSCNPP_TXT_INVLDPLY_LATENUDG_MSG_STRID";

  private const String OK = "GSCNPP_TXT_TLSLFT_OK_STRID";

  private const String WORD_LIST_REPLACE_STRING = "[WORDS_LIST]";

  [Inject]
  public IStringManager StringManager { get; set;}

  public void Init()
  {
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustBeOnSameAxis.AddListener(OnTilesMustBeOnSameAxis);
    // TilesMustFormAWord is routed to the axis handler, so both signals show the same axis
    // message.
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustFormAWord.AddListener(OnTilesMustBeOnSameAxis);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.FirstWordMustTouchCenter.AddListener(OnFirstWordMustTouchCenter);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.FirstWordMustContainMoreThanOneLetter.AddListener(OnFirstWordMustContainMoreThanOneLetter);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustTouchExistingTile.AddListener(OnTilesMustTouchExistingTile);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.WordNotInDictionary.AddListener(OnWordNotInDictionary);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.NudgeWasMadeAfterMoveError.AddListener(OnNudgeWasMadeAfterMove);
  }

	public void Shutdown()
	{
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustBeOnSameAxis.RemoveListener(OnTilesMustBeOnSameAxis);
    // Each removal mirrors an AddListener in Init, including the shared axis handler for
    // TilesMustFormAWord.
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustFormAWord.RemoveListener(OnTilesMustBeOnSameAxis);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.FirstWordMustTouchCenter.RemoveListener(OnFirstWordMustTouchCenter);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.FirstWordMustContainMoreThanOneLetter.RemoveListener(OnFirstWordMustContainMoreThanOneLetter);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.TilesMustTouchExistingTile.RemoveListener(OnTilesMustTouchExistingTile);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.WordNotInDictionary.RemoveListener(OnWordNotInDictionary);
    cyteria.bellevo.framework.Singleton<EngineSignals>.Instance.NudgeWasMadeAfterMoveError.RemoveListener(OnNudgeWasMadeAfterMove);
	}
	
	/// <summary>
	/// Common invalid-play title with the axis message; also serves TilesMustFormAWord.
	/// </summary>
	private void OnTilesMustBeOnSameAxis()
	{
    string commonTitle = StringManager.Localize(COMMON_TITLE_KEY);
    string message = StringManager.Localize(INVALID_PLAY_AXIS_MESSAGE_KEY);
    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }

  /// <summary>
  /// Common invalid-play title with the message for a first word that misses the center.
  /// </summary>
  private void OnFirstWordMustTouchCenter()
	{
    string commonTitle = StringManager.Localize(COMMON_TITLE_KEY);
    string message = StringManager.Localize(INVALID_PLAY_CENTER_MESSAGE_KEY);
    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }

  /// <summary>
  /// Common invalid-play title with the message for a one-letter first word.
  /// </summary>
  private void OnFirstWordMustContainMoreThanOneLetter()
  {
    string commonTitle = StringManager.Localize(COMMON_TITLE_KEY);
    string message = StringManager.Localize(INVALID_PLAY_1LETTER_MESSAGE_KEY);
    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }

  /// <summary>
  /// Common invalid-play title with the message for tiles not touching existing ones.
  /// </summary>
  private void OnTilesMustTouchExistingTile()
  {
    string commonTitle = StringManager.Localize(COMMON_TITLE_KEY);
    string message = StringManager.Localize(INVALID_PLAY_TOUCHING_MESSAGE_KEY);
    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }

	/// <summary>
	/// Uses its own not-in-dictionary title and fills the message with the rejected words.
	/// </summary>
	private void OnWordNotInDictionary(List<ScrabbleWord> invalidWords)
	{
    // At most three rejected words are shown and later entries are ignored; an empty list gives a
    // length of 0 and no word replacements.
    int length = Math.Min(3, invalidWords.Count);
    string commonTitle = StringManager.Localize(NOT_IN_DICTIONARY_TITLE_KEY);
    // The word count picks the message variant: with two invalid words the key becomes
    // GSCNPP_BTN_INVLDWRD_MSG2_STRID.
    string message = StringManager.Localize(String.Format(INVALID_PLAY_INVALID_WORD_MESSAGE_KEY, length));
    // [WORDS_LIST] is filled from the engine dictionary's word-list data before the per-word
    // placeholders are replaced.
    message = message.Replace(WORD_LIST_REPLACE_STRING, StringUtils.GetWordsListDictionaryString(cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance.Dictionary.WordsListDict));

    for (int i = 0; i < length; ++i)
    {
      // Special characters in the word are replaced before it goes into the message.
      string word = LetterUtils.ReplaceAllSpecialCharacters(invalidWords[i].ToString());
      // Word i fills [WORD], [WORD_2] or [WORD_3] for i of 0, 1 or 2; a single rejected word only
      // replaces [WORD].
      message = message.Replace(String.Format("[WORD{0}]", (i==0? String.Empty : i==1? "_2" : "_3")), word);
    }

    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }

  /// <summary>
  /// Common invalid-play title with the late-nudge message for NudgeWasMadeAfterMoveError.
  /// </summary>
  private void OnNudgeWasMadeAfterMove()
  {
    string commonTitle = StringManager.Localize(COMMON_TITLE_KEY);
    string message = StringManager.Localize(INVLDPLY_LATENUDG_MESSAGE_KEY);
    string Ok = StringManager.Localize(OK);
    PopupDlgView.Create(commonTitle, message, Ok);
  }
}
