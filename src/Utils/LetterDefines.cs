using UnityEngine;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Utility class that holds generic letter data used throughout the game.
    /// </summary>
    public static class LetterDefines
    {
        /// <summary>
        /// Letter constants are ints so GetLetterIndex can subtract A_LETTER directly; A maps to
        /// index 0 and Z to 25.
        /// </summary>
        public const int A_LETTER = 'A';//Unicode value = 65
        public const int B_LETTER = 'B';//Unicode value = 66
        public const int C_LETTER = 'C';//Unicode value = 67
        public const int D_LETTER = 'D';//Unicode value = 68
        public const int E_LETTER = 'E';//Unicode value = 69
        public const int F_LETTER = 'F';//Unicode value = 70
        public const int G_LETTER = 'G';//Unicode value = 71
        public const int H_LETTER = 'H';//Unicode value = 72
        public const int I_LETTER = 'I';//Unicode value = 73
        public const int J_LETTER = 'J';//Unicode value = 74
        public const int K_LETTER = 'K';//Unicode value = 75
        public const int L_LETTER = 'L';//Unicode value = 76
        public const int M_LETTER = 'M';//Unicode value = 77
        public const int N_LETTER = 'N';//Unicode value = 78
        public const int O_LETTER = 'O';//Unicode value = 79
        public const int P_LETTER = 'P';//Unicode value = 80
        public const int Q_LETTER = 'Q';//Unicode value = 81
        public const int R_LETTER = 'R';//Unicode value = 82
        public const int S_LETTER = 'S';//Unicode value = 83
        public const int T_LETTER = 'T';//Unicode value = 84
        public const int U_LETTER = 'U';//Unicode value = 85
        public const int V_LETTER = 'V';//Unicode value = 86
        public const int W_LETTER = 'W';//Unicode value = 87
        public const int X_LETTER = 'X';//Unicode value = 88
        public const int Y_LETTER = 'Y';//Unicode value = 89
        public const int Z_LETTER = 'Z';//Unicode value = 90
        /// <summary>
        /// The blank tile uses a space; with the default index rule it maps to ' ' - 'A' = 32 - 65
        /// = -33, so callers must not use that as an array index.
        /// </summary>
        public const int JOKER_LETTER = ' ';//Unicode value = 32
        // Unused sprite region (for additional foreign characters)
        public const char SP_CH_LETTER = '}';//Unicode value = 125
        /// <summary>
        /// Spanish digraphs are stored as single placeholder characters so each tile stays one
        /// char; ReplaceAllSpecialCharacters turns three of them back into two-letter text.
        /// </summary>
        public const int SP_CH_LETTER_IDX = 26;//index on _metaLetters
        /// <summary>
        /// Sprite frame indices differ from letter indices because all languages share one sprite
        /// sheet, while letter indices restart at 26 in each language.
        /// </summary>
        public const int SP_CH_LETTER_SPRITE_FRM_IDX = 30;//index on SpriteFrame
        public const char SP_LL_LETTER = ']';//Unicode value = 93
        public const int SP_LL_LETTER_IDX = 27;//index on _metaLetters
        public const int SP_LL_LETTER_SPRITE_FRM_IDX = 29;//index on SpriteFrame
        public const char SP_NNE_LETTER = 'Ñ';//Unicode value = 209
        public const int SP_NNE_LETTER_IDX = 28;//index on _metaLetters
        public const int SP_NNE_LETTER_SPRITE_FRM_IDX = 31;//index on SpriteFrame
        public const char SP_RR_LETTER = '[';//Unicode value = 91
        public const int SP_RR_LETTER_IDX = 29;//index on _metaLetters
        public const int SP_RR_LETTER_SPRITE_FRM_IDX = 32;//index on SpriteFrame
        /**********************************************
        Unused sprite region (for additional foreign characters)
        DE_A_TREMA_LETTER
        DE_O_TREMA_LETTER
        DE_U_TREMA_LETTER
        **********************************************/
        public const char DE_A_TREMA_LETTER = 'Ä';//Unicode value = 196
        /// <summary>
        /// German, Spanish and Portuguese special letters reuse letter indices 26 to 29, so an
        /// index alone is ambiguous and only the language can resolve it.
        /// </summary>
        public const int DE_A_TREMA_LETTER_IDX = 26;//index on _metaLetters
        public const int DE_A_TREMA_LETTER_SPRITE_FRM_IDX = 26;//index on SpriteFrame
        public const char DE_O_TREMA_LETTER = 'Ö';//Unicode value = 214
        public const int DE_O_TREMA_LETTER_IDX = 27;//index on _metaLetters
        /// <summary>
        /// O and U umlauts have their sprite frames swapped relative to their letter indices (28
        /// and 27 versus 27 and 28); keep this pairing in step with the sprite sheet.
        /// </summary>
        public const int DE_O_TREMA_LETTER_SPRITE_FRM_IDX = 28;//index on SpriteFrame
        public const char DE_U_TREMA_LETTER = 'Ü';//Unicode value = 220
        public const int DE_U_TREMA_LETTER_IDX = 28;//index on _metaLetters
        public const int DE_U_TREMA_LETTER_SPRITE_FRM_IDX = 27;//index on SpriteFrame
        /**********************************************
        Unused sprite region (for additional foreign characters)
        PT_C_CEDILLA_LETTER
        **********************************************/
        public const char PT_C_CEDILLA_LETTER = 'Ç';//Unicode value = 199
        public const int PT_C_CEDILLA_LETTER_IDX = 26;//index on _metaLetters
        public const int PT_C_CEDILLA_LETTER_SPRITE_FRM_IDX = 33;//index on SpriteFrame
        //==============================
        // Number of letters per language
        //==============================
        public const int ENGLISH_COUNT = 26;
        public const int FRENCH_COUNT = 26;
        public const int ITALIAN_COUNT = 26;
        public const int GERMAN_COUNT = 29;
        public const int SPANISH_COUNT = 30;
        public const int PORTUGUESE_COUNT = 27;
        /// <summary>
        /// Returns 0 for any language not listed, so loops sized by this count run zero times
        /// instead of failing.
        /// </summary>
        public static int GetLetterCount(cyteria.bellevo.framework.LangID language)
        {
            switch (language)
            {
                case (cyteria.bellevo.framework.LangID.ENG_US): return ENGLISH_COUNT;
                case (cyteria.bellevo.framework.LangID.FRE_FR): return FRENCH_COUNT;
                case (cyteria.bellevo.framework.LangID.ITA_IT): return ITALIAN_COUNT;
                case (cyteria.bellevo.framework.LangID.GER_DE): return GERMAN_COUNT;
                case (cyteria.bellevo.framework.LangID.SPA_ES): return SPANISH_COUNT;
                case (cyteria.bellevo.framework.LangID.POR_BR): return PORTUGUESE_COUNT;
                default:
                    break;
            }
            return 0;
        }
        //=========================================
        // Game (Tile Bag) Size and Distribution
        //=========================================
        public const int ENGLISH_BAG_SIZE = 100;
        public const int FRENCH_BAG_SIZE = 102;
        public const int ITALIAN_BAG_SIZE = 120;
        public const int GERMAN_BAG_SIZE = 102;
        public const int SPANISH_BAG_SIZE = 100;
        public const int PORTUGUESE_BAG_SIZE = 120;

        //==============================
        // Letter Index of Special Letters used to generate Letter indices 
        // in a cohesive manner. 
        //==============================
        public static int GetLetterIndex(char asciiLetter)
        {
            // Cases must be distinct constants, so two special letters can never share a character
            // even though they share indices.
            switch (asciiLetter)
            {
                //Spanish
                case (SP_CH_LETTER): return (SP_CH_LETTER_IDX);
                case (SP_LL_LETTER): return (SP_LL_LETTER_IDX);
                case (SP_NNE_LETTER): return (SP_NNE_LETTER_IDX);
                case (SP_RR_LETTER): return (SP_RR_LETTER_IDX);
                //German
                case (DE_A_TREMA_LETTER): return (DE_A_TREMA_LETTER_IDX);
                case (DE_O_TREMA_LETTER): return (DE_O_TREMA_LETTER_IDX);
                case (DE_U_TREMA_LETTER): return (DE_U_TREMA_LETTER_IDX);
                //Portuguese
                case (PT_C_CEDILLA_LETTER): return (PT_C_CEDILLA_LETTER_IDX);
            }
            // Plain A-Z gives 0-25 here; the joker and any other unlisted character fall through
            // to the same subtraction.
            return asciiLetter - A_LETTER;
        }

        //==============================
        // Letter Indices to Letter Sprites Indices
        //==============================
        public static int GetLetterSpriteIndex(char asciiLetter)
        {
            switch (asciiLetter)
            {
                //Spanish
                case (SP_CH_LETTER): return (SP_CH_LETTER_SPRITE_FRM_IDX);
                case (SP_LL_LETTER): return (SP_LL_LETTER_SPRITE_FRM_IDX);
                case (SP_NNE_LETTER): return (SP_NNE_LETTER_SPRITE_FRM_IDX);
                case (SP_RR_LETTER): return (SP_RR_LETTER_SPRITE_FRM_IDX);
                //German
                case (DE_A_TREMA_LETTER): return (DE_A_TREMA_LETTER_SPRITE_FRM_IDX);
                case (DE_O_TREMA_LETTER): return (DE_O_TREMA_LETTER_SPRITE_FRM_IDX);
                case (DE_U_TREMA_LETTER): return (DE_U_TREMA_LETTER_SPRITE_FRM_IDX);
                //Portuguese
                case (PT_C_CEDILLA_LETTER): return (PT_C_CEDILLA_LETTER_SPRITE_FRM_IDX);
            }
            return asciiLetter - A_LETTER;
        }

        //==============================
        // Give External Systems the ability get a character
        // based on a letter index. This allows any system
        // access to the option to set individual letters
        //==============================
        public static char GetCharRepresentationOfLetter(int letterIdx, cyteria.bellevo.framework.LangID language)
        {
            //Check if this is an A-Z Char or not
            if (letterIdx <= Z_LETTER_IDX)
                return (char)(letterIdx + A_LETTER);//Not special letter
            else
            {//We know it's above Z_LETTER_IDX, but is it a special letter of this language or not?
                // A language with no special letter at this index falls through to the
                // plain-offset return below; for example 26 in English yields '['.
                switch (language)
                {
                    //Spanish
                    case (cyteria.bellevo.framework.LangID.SPA_ES):
                        switch (letterIdx)
                        {
                            case (SP_CH_LETTER_IDX): return (SP_CH_LETTER);
                            case (SP_LL_LETTER_IDX): return (SP_LL_LETTER);
                            case (SP_NNE_LETTER_IDX): return (SP_NNE_LETTER);
                            case (SP_RR_LETTER_IDX): return (SP_RR_LETTER);
                        }
                        break;
                    //German
                    case (cyteria.bellevo.framework.LangID.GER_DE):
                        switch (letterIdx)
                        {
                            case (DE_A_TREMA_LETTER_IDX): return (DE_A_TREMA_LETTER);
                            case (DE_O_TREMA_LETTER_IDX): return (DE_O_TREMA_LETTER);
                            case (DE_U_TREMA_LETTER_IDX): return (DE_U_TREMA_LETTER);
                        }
                        break;
                    //Portuguese/Brazil
                    case (cyteria.bellevo.framework.LangID.POR_BR):
                        switch (letterIdx)
                        {
                            case (PT_C_CEDILLA_LETTER_IDX): return (PT_C_CEDILLA_LETTER);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Also reached for negative indices, which produce characters below 'A' rather than an
            // error.
            return (char)(letterIdx + A_LETTER);
        }

        /// <summary>
        /// Z_LETTER_IDX = 90 - 65 = 25, the last plain letter index.
        /// </summary>
        private const int Z_LETTER_IDX = Z_LETTER - A_LETTER;

        /// <summary>
        /// English and French tiles are scored from a fixed table and every other language from its
        /// MetaLetter list. Letters missing from the table, such as special letters or the blank,
        /// fall back to the MetaLetter list too.
        /// </summary>
        public static int GetPointsFromLetter(this char letter, cyteria.bellevo.framework.LangID language)
        {
            // The tables are rewritten on every call; this is idempotent, so repeated calls give
            // the same result.
            _englishPoints['A'] = 1;
            _englishPoints['B'] = 3;
            _englishPoints['C'] = 3;
            _englishPoints['D'] = 2;
            _englishPoints['E'] = 1;
            _englishPoints['F'] = 4;
            _englishPoints['G'] = 2;
            _englishPoints['H'] = 4;
            _englishPoints['I'] = 1;
            _englishPoints['J'] = 8;
            _englishPoints['K'] = 5;
            _englishPoints['L'] = 1;
            _englishPoints['M'] = 3;
            _englishPoints['N'] = 1;
            _englishPoints['O'] = 1;
            _englishPoints['P'] = 3;
            _englishPoints['Q'] = 10;
            _englishPoints['R'] = 1;
            _englishPoints['S'] = 1;
            _englishPoints['T'] = 1;
            _englishPoints['U'] = 1;
            _englishPoints['V'] = 4;
            _englishPoints['W'] = 4;
            _englishPoints['X'] = 8;
            _englishPoints['Y'] = 4;
            _englishPoints['Z'] = 10;

            _frenchPoints['A'] = 1;
            _frenchPoints['B'] = 3;
            _frenchPoints['C'] = 3;
            _frenchPoints['D'] = 2;
            _frenchPoints['E'] = 1;
            _frenchPoints['F'] = 4;
            _frenchPoints['G'] = 2;
            _frenchPoints['H'] = 4;
            _frenchPoints['I'] = 1;
            _frenchPoints['J'] = 8;
            _frenchPoints['K'] = 10;
            _frenchPoints['L'] = 1;
            _frenchPoints['M'] = 2;
            _frenchPoints['N'] = 1;
            _frenchPoints['O'] = 1;
            _frenchPoints['P'] = 3;
            _frenchPoints['Q'] = 8;
            _frenchPoints['R'] = 1;
            _frenchPoints['S'] = 1;
            _frenchPoints['T'] = 1;
            _frenchPoints['U'] = 1;
            _frenchPoints['V'] = 4;
            _frenchPoints['W'] = 10;
            _frenchPoints['X'] = 10;
            _frenchPoints['Y'] = 10;
            _frenchPoints['Z'] = 10;

            // Only French takes values from the French table; the other languages score from
            // their own MetaLetter points.
            if (language == cyteria.bellevo.framework.LangID.ENG_US)
            {
                if (_englishPoints.ContainsKey(letter))
                {
                    return _englishPoints[letter];
                }
                else
                {
                    // The fallback scans this language's MetaLetter list and returns 0 for a
                    // letter it does not contain.
                    return LetterUtils.GetPointsForLetter(language, letter);
                }
            }
            else
            {
                if (language == cyteria.bellevo.framework.LangID.FRE_FR && _frenchPoints.ContainsKey(letter))
                {
                    return _frenchPoints[letter];
                }
                else
                {
                    return LetterUtils.GetPointsForLetter(language, letter);
                }
            }
        }

        /// <summary>
        /// Shared static state written from GetPointsFromLetter with no locking.
        /// </summary>
        private static Dictionary<char, int> _englishPoints = new Dictionary<char, int>();
        private static Dictionary<char, int> _frenchPoints = new Dictionary<char, int>();
    }
}//namespace Utils
