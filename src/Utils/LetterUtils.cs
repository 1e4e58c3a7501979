/*
 * Builds, for each supported language, the tile set as an ordered list of MetaLetter entries, each
 * holding a letter, its number of tiles in the bag and its points, and caches that list per
 * language. CreateMetaLetters picks one Generate method by language and stores the result, and
 * GetPointsForLetter looks letters up in that cached set. LetterDefines.GetPointsFromLetter falls
 * back to GetPointsForLetter for letters missing from its fixed tables. GetBagSize returns
 * per-language constants, and ReplaceAllSpecialCharacters turns the single placeholder characters
 * used in the Spanish set into two-letter strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utils
{
    /// <summary>
    /// Utility class that holds generic letter data used throughout the game.
    /// </summary>
    public static class LetterUtils
    {
        //==============================
        // General Language Functions
        //==============================

        private const string SP_CH_LETTER_STRING = "CH";
        /// <summary>
        /// Expansion of LetterDefines.SP_LL_LETTER (']'); with the CH and RR strings these are the
        /// only replacements ReplaceAllSpecialCharacters makes.
        /// </summary>
        private const string SP_LL_LETTER_STRING = "LL";
        /// <summary>
        /// Expansion of LetterDefines.SP_RR_LETTER ('['), so a stored word such as PE[O becomes
        /// PERRO.
        /// </summary>
        private const string SP_RR_LETTER_STRING = "RR";

        /// <summary>
        /// One list per language, filled on first request and reused afterwards; CreateMetaLetters
        /// hands out read-only views of these same lists, and this class never rebuilds or clears
        /// them.
        /// </summary>
        private static Dictionary<cyteria.bellevo.framework.LangID, List<MetaLetter>> _cache = new Dictionary<cyteria.bellevo.framework.LangID, List<MetaLetter>>();

        /// <summary>
        /// Returns the tile set for a language, building it on the first call; later calls return a
        /// read-only view of the cached list without rebuilding. Entries follow the order of the
        /// Add calls in the matching Generate method, so positions differ by language: Spanish has
        /// no K entry, so L sits at position 10, not 11.
        /// </summary>
        public static ReadOnlyCollection<MetaLetter> CreateMetaLetters(this cyteria.bellevo.framework.LangID language)
        {
            // Cache hit: no Generate method runs.
            if (_cache.ContainsKey(language))
            {
                return _cache[language].AsReadOnly();
            }

            // A fresh list for each cache miss; it becomes the cached instance below, so it must
            // not be shared between languages.
            List<MetaLetter> collection = new List<MetaLetter>();
            //Due to the amount of special characters in each language build ever language independently
            //Some languages have very different formula for letter distturbons that need to be hand typed
            //in order to ensure it's consistant.
            //This funciton also determines letter index span of each language.
            switch (language)
            {
                case cyteria.bellevo.framework.LangID.ENG_US:
                    GenerateEnglishLetters(collection);
                    break;
                case cyteria.bellevo.framework.LangID.FRE_FR:
                    GenerateFrenchLetters(collection);
                    break;
                case cyteria.bellevo.framework.LangID.ITA_IT:
                    GenerateItalianLetters(collection);
                    break;
                case cyteria.bellevo.framework.LangID.GER_DE:
                    GenerateGermanLetters(collection);
                    break;
                case cyteria.bellevo.framework.LangID.SPA_ES:
                    GenerateSpanishLetters(collection);
                    break;
                case cyteria.bellevo.framework.LangID.POR_BR:
                    GeneratePortugueseLetters(collection);
                    break;
                // A language outside the six cases leaves the list empty, so callers get an empty
                // collection and GetPointsForLetter scores every letter 0 for it.
                default:
                    break;
            }

            // The empty result is cached too, so an unsupported language is also resolved only
            // once.
            _cache[language] = collection;

            return collection.AsReadOnly();
        }

        /// <summary>
        /// The bag size is the number of letter tileds per language with
        /// the duplications added in. Has to be done manually.
        /// </summary>
        /// <param name="language">The current Language</param>
        /// <returns>Size of the tile bag for this language</returns>
        public static int GetBagSize(cyteria.bellevo.framework.LangID language)
        {
            // Each constant equals the sum of frequencies in the matching Generate method, for
            // example English 9 + 2 + 2 + ... + 2 = 100 and Portuguese 120 including its three
            // blanks; a change to a distribution needs the matching constant changed with it.
            switch (language)
            {
                case cyteria.bellevo.framework.LangID.ENG_US: return (LetterDefines.ENGLISH_BAG_SIZE);//Proper Count = 100
                case cyteria.bellevo.framework.LangID.FRE_FR: return (LetterDefines.FRENCH_BAG_SIZE);//Proper Count = 102
                case cyteria.bellevo.framework.LangID.ITA_IT: return (LetterDefines.ITALIAN_BAG_SIZE);
                case cyteria.bellevo.framework.LangID.GER_DE: return (LetterDefines.GERMAN_BAG_SIZE); //Proper Count = 102
                case cyteria.bellevo.framework.LangID.SPA_ES: return (LetterDefines.SPANISH_BAG_SIZE);
                case cyteria.bellevo.framework.LangID.POR_BR: return (LetterDefines.PORTUGUESE_BAG_SIZE);
                // Unsupported languages report an empty bag, matching the empty list
                // CreateMetaLetters builds for them.
                default:
                    break;
            }
            return 0;
        }

        public static string ReplaceAllSpecialCharacters(this string str)
        {
            //=============================
            // Replace all Special Characters of other languages with
            // their 2 letter representations that will BOTH need
            // to be used to pronounce the character in other materials.
            //=============================

            str = str.Replace(LetterDefines.SP_CH_LETTER.ToString(), SP_CH_LETTER_STRING);
            // Each replacement inserts only plain A-Z letters, so the order of the three calls
            // does not matter and no output is replaced twice; 'Ñ' is left as it is. For example,
            // "}E" becomes "CHE".
            str = str.Replace(LetterDefines.SP_LL_LETTER.ToString(), SP_LL_LETTER_STRING);
            str = str.Replace(LetterDefines.SP_RR_LETTER.ToString(), SP_RR_LETTER_STRING);
            return str;
        }

        //==============================
        // Language ENGLISH
        //==============================
        private static void GenerateEnglishLetters(List<MetaLetter> metaLetters)
        {
            // Arguments are the letter, its number of tiles in the bag and its points; English
            // lists A to Z and then the blank, 27 entries and 100 tiles.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 9, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 4, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 12, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 3, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 9, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.K_LETTER, 1, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 4, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 8, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 4, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 4, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.W_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.Y_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 1, 10));
            // The blank tile, stored as a space, scores 0 in every language, so GetPointsForLetter
            // returns 0 for ' '.
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 2, 0));
        }

        //==============================
        // Language FRENCH
        //==============================
        private static void GenerateFrenchLetters(List<MetaLetter> metaLetters)
        {
            // Same layout as English, 27 entries, but K, W, X, Y and Z are each worth 10, for 102
            // tiles in all.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 9, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 3, 2));
            // Fifteen E tiles, three more than English.
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 15, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 2, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 8, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.K_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 3, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.W_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.Y_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 2, 0));
        }

        //==============================
        // Language ITALIAN
        //==============================
        private static void GenerateItalianLetters(List<MetaLetter> metaLetters)
        {
            // Italian keeps all 26 letters, so positions match English; the nonzero counts sum to
            // 120.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 14, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 3, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 6, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 3, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 11, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 3, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 2, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 2, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 12, 1));
            // J, K, W, X and Y get zero tiles and zero points, so they never enter the bag but
            // still hold a position, which keeps the later letters where they are in English.
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 0, 0));
            metaLetters.Add(new MetaLetter(LetterDefines.K_LETTER, 0, 0));
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 5, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 5, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 5, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 15, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 3, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 6, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 6, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 6, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 5, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 3, 5));
            // W, X and Y likewise have no tiles; Z, with 2 tiles worth 8, stays at position 25.
            metaLetters.Add(new MetaLetter(LetterDefines.W_LETTER, 0, 0));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 0, 0));
            metaLetters.Add(new MetaLetter(LetterDefines.Y_LETTER, 0, 0));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 2, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 2, 0));
        }

        //==============================
        // Language GERMAN
        //==============================
        private static void GenerateGermanLetters(List<MetaLetter> metaLetters)
        {
            // German lists A to Z, then Ä, Ö and Ü, then the blank: 30 entries and 102 tiles.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 4, 1));
            // Fifteen E tiles; N follows with 9.
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 15, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 3, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 4, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 1, 6));
            metaLetters.Add(new MetaLetter(LetterDefines.K_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 3, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 4, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 9, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 3, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 1, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 7, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 1, 6));
            metaLetters.Add(new MetaLetter(LetterDefines.W_LETTER, 1, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.Y_LETTER, 1, 10));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 1, 3));
            // The umlauts come after Z, so the A-Z positions match English; each has a single
            // tile.
            metaLetters.Add(new MetaLetter(LetterDefines.DE_A_TREMA_LETTER, 1, 6));
            metaLetters.Add(new MetaLetter(LetterDefines.DE_O_TREMA_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.DE_U_TREMA_LETTER, 1, 6));
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 2, 0));
        }

        //==============================
        // Language SPANISH
        //==============================
        private static void GenerateSpanishLetters(List<MetaLetter> metaLetters)
        {
            // Spanish omits K and W, so from L onward positions shift against English, and it
            // appends four special letters after Z: 29 entries and 100 tiles.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 12, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 4, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 5, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 12, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 1, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 2, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 1, 8));
            // L directly follows J, because there is no K entry.
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 4, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 9, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 2, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 4, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 1, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.Y_LETTER, 1, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 1, 10));
            // '}', ']', 'Ñ' and '[' stand for CH, LL, Ñ and RR, one tile each;
            // ReplaceAllSpecialCharacters expands the first, second and fourth into two letters.
            metaLetters.Add(new MetaLetter(LetterDefines.SP_CH_LETTER, 1, 5));
            metaLetters.Add(new MetaLetter(LetterDefines.SP_LL_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.SP_NNE_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.SP_RR_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 2, 0));
        }

        //==============================
        // Language PORTUGUESE (BRAZILIAN)
        //==============================
        private static void GeneratePortugueseLetters(List<MetaLetter> metaLetters)
        {
            // Portuguese omits K, W and Y, adds Ç after Z and has three blanks: 25 entries and 120
            // tiles.
            metaLetters.Add(new MetaLetter(LetterDefines.A_LETTER, 14, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.B_LETTER, 3, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.C_LETTER, 4, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.D_LETTER, 5, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.E_LETTER, 11, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.F_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.G_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.H_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.I_LETTER, 10, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.J_LETTER, 2, 5));
            // No K entry, so L sits at position 10, as in Spanish.
            metaLetters.Add(new MetaLetter(LetterDefines.L_LETTER, 5, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.M_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.N_LETTER, 4, 3));
            metaLetters.Add(new MetaLetter(LetterDefines.O_LETTER, 10, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.P_LETTER, 4, 2));
            metaLetters.Add(new MetaLetter(LetterDefines.Q_LETTER, 1, 6));
            metaLetters.Add(new MetaLetter(LetterDefines.R_LETTER, 6, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.S_LETTER, 8, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.T_LETTER, 5, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.U_LETTER, 7, 1));
            metaLetters.Add(new MetaLetter(LetterDefines.V_LETTER, 2, 4));
            metaLetters.Add(new MetaLetter(LetterDefines.X_LETTER, 1, 8));
            metaLetters.Add(new MetaLetter(LetterDefines.Z_LETTER, 1, 8));
            // Ç is the only special letter in this set, with 2 tiles worth 3 points.
            metaLetters.Add(new MetaLetter(LetterDefines.PT_C_CEDILLA_LETTER, 2, 3));
            // Three blanks, one more than every other language, counted in the 120-tile total.
            metaLetters.Add(new MetaLetter(LetterDefines.JOKER_LETTER, 3, 0));
        }

        /// <summary>
        /// Searches the cached tile set for an exact character match and returns that entry's
        /// points. Letters are stored in upper case, so 'a' finds nothing, and any letter not in
        /// the set returns 0: English 'Q' gives 10, Spanish 'K' gives 0.
        /// </summary>
        public static int GetPointsForLetter(cyteria.bellevo.framework.LangID language, char letter)
        {
            // Going through CreateMetaLetters builds and caches the set if this language has not
            // been requested yet.
            ReadOnlyCollection<MetaLetter> metaLetters = CreateMetaLetters(language);

            // Entries are checked in list order and the first match wins; each letter appears once
            // per language, so the order does not change the result.
            for (int var = 0; var < metaLetters.Count; var++)
            {
                if (letter.Equals(metaLetters[var].Letter))
                {
                    return metaLetters[var].Points;
                }
            }

            // No entry matched, or the language is unsupported.
            return 0;
        }
    }
}//namespace Utils
