/*
 * Collects the dictionary module's shared constants and enums. These are sentinel values for
 * letters, nodes and edges, bit masks on letter values, bit widths used by the dictionary data,
 * and the ordered ranges of dictionary types and word lists.
 */
using System.Collections.Generic;

namespace Dictionary
{
	/// <summary>
	/// Various definitions.
	/// </summary>
	public struct Constants
	{
		public const char 	INVALID_LETTER_CHAR			= '#';

		/// <summary>
		/// 35 is the character code of '#', so this is INVALID_LETTER_CHAR as an int.
		/// </summary>
		public const int	INVALID_LETTER				= 35;
		public const int 	INVALID_NODE 				= -1;
		public const int 	INVALID_EDGE 				= -1;
		/// <summary>
		/// Keeps the low six bits, giving values 0 to 63.
		/// </summary>
		public const int	LETTER_ALPHABET_VALUE_MASK 	= 0x3F;
		
		public const int	WORD_SIZE					= 16;
		
		//
		// Dictionary Constants
		//
		public const int	TERMINAL_BRS				= 1;
		public const int	NODE_BRS_BRS				= 5;
		public const int	CHILDREN_BRS				= 5;
		public const int	LETTER_VALUE_BRS			= 5;
		public const int	STARTING_NODE_BRS_BRS		= 5;
		public const int	STEP_BRS					= 10;
		public const int	WORDLEN_BRS_BRS				= 20;
		public const int 	INVALID_PARAM				= -1;
		public const int	BUFFER_SECTION_SIZE			= 32;
		public const int	SECTION_SIZE_BRS			= 5;

		/// <summary>
		/// Bit 6 lies just above LETTER_ALPHABET_VALUE_MASK, so a joker flag can be set without
		/// changing the alphabet bits.
		/// </summary>
		public const int	LETTER_JOKER_MASK			= 0x40;
		/// <summary>
		/// ANDing with this clears only the joker bit, for example 0x41 &amp; ~0x40 = 0x01.
		/// </summary>
		public const int	BITWISE_NOT_JOKER_MASK		= ~LETTER_JOKER_MASK;
	};
	
    /// <summary>
	/// Dictionary types.
    /// </summary>
    public enum DictCategory
	{
        common,
		exotic,
        profanities,

		/// <summary>
		/// Value 3, after the three real categories.
		/// </summary>
		allDictionaries
    }

    /// <summary>
    /// Dictionary types.
    /// </summary>
    public enum DictType
	{
        dictTypeFirst = 0,

        dictEnglishFirst = 0,
        dictEnglishCollins = 0,
        dictEnglishTwl,
        dictEnglishMerriamWebster,
        /// <summary>
        /// Each language has First and Last aliases around its range. A member with no value
        /// continues from the one before it, so dictFrenchFirst is 3, dictPortuguese is 7 and
        /// dictTypeCount is 8.
        /// </summary>
        dictEnglishLast = dictEnglishMerriamWebster,

        // French
        dictFrenchFirst,
        dictFrench = dictFrenchFirst,
        dictFrenchLast = dictFrenchFirst,

        // Spanish
        dictSpanishFirst,
        dictSpanish = dictSpanishFirst,
        dictSpanishLast = dictSpanishFirst,

        // Italian
        dictItalianFirst,
        dictItalian = dictItalianFirst,
        dictItalianLast = dictItalianFirst,

        // German
        dictGermanFirst,
        dictGerman = dictGermanFirst,
        dictGermanLast = dictGermanFirst,

        // Portuguese
        dictPortugueseFirst,
        dictPortuguese = dictPortugueseFirst,
        dictPortugueseLast = dictPortugueseFirst,

        dictTypeCount
    };

    /// <summary>
    /// Word dictionary types.
    /// </summary>
    public enum WordsListDict
	{
        wordsListDictInvalid = -1,
        wordsListCollins = 0,   // All English language dictionaries must go before all Foreign language dictionaries.
        wordsListTWL,           // All non-duplicate dictionaries must go before duplicate dictionaries.
        wordsListOSPD4,
        wordsListFWL,           // French
        wordsListSWL,           // Spanish
        wordsListIWL,           // Italian
        wordsListGWL,           // German
        wordsListPWL,           // Portuguese
        /// <summary>
        /// Eight lists come before it, so this is 8; -1 marks no list.
        /// </summary>
        wordsListDictCount
    };
}
