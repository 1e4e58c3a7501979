/*
 * Groups three Dict word graphs for one dictionary type (common, exotic and profanities) and
 * answers membership queries over one of them or all of them. Init derives the language from the
 * type, picks that language's letter count, loads each Dict with it and records the matching
 * word-list id. Static helpers map between dictionary types, languages and word-list ids, and each
 * logs an error and falls back to an English value when given an unmapped input. Init must run
 * before IsWordInDict, because the Dicts hold no data until then.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;

namespace Dictionary
{
	public class Dictionary : ILoggable
	{
		// ------- Static members -------
		//
		//	GetLanguage
		//
		public static LangID GetLanguage(DictType dictType)
		{
			// Classification depends on the declared order of DictType: each language's types must
			// sit in one contiguous block between its First and Last members, or a type falls into
			// the wrong language or into none.
			if(dictType >= DictType.dictTypeFirst && dictType <= DictType.dictEnglishLast)
			{
				return LangID.ENG_US;
			}
			else if(dictType >= DictType.dictFrenchFirst && dictType <= DictType.dictFrenchLast)
			{
				return LangID.FRE_FR;
			}
			else if(dictType >= DictType.dictSpanishFirst && dictType <= DictType.dictSpanishLast)
			{
				return LangID.SPA_ES;
			}
			else if(dictType >= DictType.dictItalianFirst && dictType <= DictType.dictItalianLast)
			{
				return LangID.ITA_IT;
			}
			else if(dictType >= DictType.dictGermanFirst && dictType <= DictType.dictGermanLast)
			{
				return LangID.GER_DE;
			}
			else if(dictType >= DictType.dictPortugueseFirst && dictType <= DictType.dictPortugueseLast)
			{
				return LangID.POR_BR;
			}

			UnityEngine.Debug.LogError("Dictionary::GetLanguage() : Invalid DictType!");
			return LangID.ENG_US;
		}

		/// <summary>
		/// Only the first type of each non-English language and the two named English types are
		/// covered; GetWordsDict maps the same pairs back the other way.
		/// </summary>
		public static DictType GetDictionaryType(WordsListDict wordsListDict)
		{
			switch(wordsListDict)
			{
			case WordsListDict.wordsListCollins:
				return DictType.dictTypeFirst;
			case WordsListDict.wordsListTWL:
				return DictType.dictEnglishTwl;
			case WordsListDict.wordsListOSPD4:
				return DictType.dictEnglishMerriamWebster;
			case WordsListDict.wordsListFWL:
				return DictType.dictFrenchFirst;
			case WordsListDict.wordsListSWL:
				return DictType.dictSpanishFirst;
			case WordsListDict.wordsListIWL:
				return DictType.dictItalianFirst;
			case WordsListDict.wordsListGWL:
				return DictType.dictGermanFirst;
			case WordsListDict.wordsListPWL:
				return DictType.dictPortugueseFirst;
			}

			UnityEngine.Debug.LogError("Dictionary::GetDictionaryType() : Invalid WordsListDict!");
			return DictType.dictEnglishTwl;
		}

		public static WordsListDict GetWordsDict(DictType dictType)
		{
			switch(dictType)
			{
			case DictType.dictTypeFirst:
				return WordsListDict.wordsListCollins;
			case DictType.dictEnglishMerriamWebster:
				return WordsListDict.wordsListOSPD4;
			case DictType.dictEnglishTwl:
				return WordsListDict.wordsListTWL;			
			case DictType.dictFrenchFirst:
				return WordsListDict.wordsListFWL;
			case DictType.dictItalianFirst:
				return WordsListDict.wordsListIWL;
			case DictType.dictSpanishFirst:
				return WordsListDict.wordsListSWL;
			case DictType.dictGermanFirst:
				return WordsListDict.wordsListGWL;
			case DictType.dictPortugueseFirst:
				return WordsListDict.wordsListPWL;
			}
			
			UnityEngine.Debug.LogError("Dictionary::GetWordsDict() : Invalid DictType!");
			return WordsListDict.wordsListCollins;
		}

		//
		//	Constructor
		//
		public Dictionary()
		{
			_commonDict = new Dict();
			_exoticDict = new Dict();
			_profanitiesDict = new Dict();
		}

		//
		//	Init
		//
		public void Init(DictType dictType)
		{
			// The letter count becomes each Dict's alphabet size, which Dict uses only to log edge
			// letters and child counts that are out of range.
			int alphabetsize = GetLetterCount(GetLanguage(dictType));
			
			_commonDict.Init(dictType, DictCategory.common, alphabetsize);
			_exoticDict.Init(dictType, DictCategory.exotic, alphabetsize);
			_profanitiesDict.Init(dictType, DictCategory.profanities, alphabetsize);

			SetWordsListDict(dictType);
		}

		public void Shutdown()
		{
			_commonDict.Shutdown();
			_exoticDict.Shutdown();
			_profanitiesDict.Shutdown();
		}

		//
		//	IsWordInDict
		//
		public bool IsWordInDict(string wordToCheck, DictCategory dictCat = DictCategory.allDictionaries)
		{
			switch(dictCat)
			{
			case DictCategory.common:
				return _commonDict.IsWordInDict(wordToCheck);
			case DictCategory.exotic:
				return _exoticDict.IsWordInDict(wordToCheck);
			case DictCategory.profanities:
				return _profanitiesDict.IsWordInDict(wordToCheck);
			case DictCategory.allDictionaries:
				{
					// Short-circuit order: a word found in the common list returns true without
					// walking the exotic or profanities graphs.
					return _commonDict.IsWordInDict(wordToCheck) ||
							_exoticDict.IsWordInDict(wordToCheck) ||
							_profanitiesDict.IsWordInDict(wordToCheck);
				}
			}

			// Any category other than the four handled returns false without checking a
			// dictionary.
			return false;
		}

		public Dict CommonDict
		{
			get { return _commonDict; }
		}

		public Dict ExoticDict
		{
			get { return _exoticDict; }
		}

		public Dict ProfanitiesDict
		{
			get { return _profanitiesDict; }
		}

		public WordsListDict WordsListDict
		{
			get { return _wordsListDict; }
		}


		//
		//	Private
		//
		protected Dict _commonDict;
		protected Dict _exoticDict;
		protected Dict _profanitiesDict;
		/// <summary>
		/// Stays wordsListDictInvalid until Init reaches a supported type in SetWordsListDict.
		/// </summary>
		private WordsListDict _wordsListDict = WordsListDict.wordsListDictInvalid;

		//
		//	SetWordsListDict
		//
		private void SetWordsListDict(DictType dictType)
		{
			// Mirrors GetWordsDict, but on an unsupported type it logs and leaves _wordsListDict
			// at its previous value, which is wordsListDictInvalid after construction.
			switch(dictType)
			{
			case DictType.dictEnglishTwl:
				_wordsListDict = WordsListDict.wordsListTWL;
				break;
			case DictType.dictEnglishMerriamWebster:
				_wordsListDict = WordsListDict.wordsListOSPD4;
				break;
			case DictType.dictTypeFirst:
				_wordsListDict = WordsListDict.wordsListCollins;
				break;
			case DictType.dictFrenchFirst:
				_wordsListDict = WordsListDict.wordsListFWL;
				break;
			case DictType.dictSpanishFirst:
				_wordsListDict = WordsListDict.wordsListSWL;
				break;
			case DictType.dictItalianFirst:
				_wordsListDict = WordsListDict.wordsListIWL;
				break;
			case DictType.dictGermanFirst:
				_wordsListDict = WordsListDict.wordsListGWL;
				break;
			case DictType.dictPortugueseFirst:
				_wordsListDict = WordsListDict.wordsListPWL;
				break;
			default:
				UnityEngine.Debug.LogError("Dictionary::SetWordsListDict() : dictType not supported yet");
				break;
			}
		}



		/// <summary>
		/// An unknown language logs an error and yields 0, which then reaches Dict.Init as the
		/// alphabet size.
		/// </summary>
		private int GetLetterCount(LangID language)
		{
			int retVal = 0;
			
			switch(language)
			{
			case cyteria.bellevo.framework.LangID.ENG_US:
				retVal = 26;
				break;
			case cyteria.bellevo.framework.LangID.FRE_FR:
				retVal = 26;
				break;
			case cyteria.bellevo.framework.LangID.ITA_IT:
				retVal = 26;
				break;
			case cyteria.bellevo.framework.LangID.GER_DE:
				retVal = 29;
				break;
			case cyteria.bellevo.framework.LangID.SPA_ES:
				retVal = 30;
				break;
			case cyteria.bellevo.framework.LangID.POR_BR:
				retVal = 27;
				break;
			default:
				UnityEngine.Debug.LogError("GetLetterCount() : Invalid language!");
				break;
			}

			return retVal;
		}

	}
}
