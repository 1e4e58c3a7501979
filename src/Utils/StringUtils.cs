/*
 * Static string helpers for game screens and data: a case-insensitive FNV-1 style name hash,
 * HTML-style escaping of display text, mappings between dictionary enum values and their text keys
 * or localized names, localized relative-time and last-move captions for game cards, picture-URL
 * parsing from a SimpleJSON answer, and shortening of full names. Captions are built by fetching a
 * localized template and replacing bracketed placeholders such as [TIME] or [PLAYER_NAME_UPPER].
 * Localized text comes from the IStringManager resolved through GlobalContext, except the move
 * caption, which uses StringManager.Instance directly.
 */
using Dictionary;
using System.Collections.Generic;
using SimpleJSON;
using cyteria.bellevo.framework;

namespace Utils
{
	public static class StringUtils
	{
		private const uint kFNVPrime32 = 16777619;
		private const uint kFNVOffset32 = 2166136261;

		/// <summary>
		/// Starts from the FNV offset basis and, for each lowercased character, multiplies by the
		/// FNV prime and then XORs in the character, so "Name" and "NAME" hash alike. The products
		/// wrap modulo 2^32 under C#'s default unchecked arithmetic. An empty name returns the
		/// offset basis unchanged, and a null name throws on name.Length.
		/// </summary>
		public static uint _HashName32(string name)
		{
			uint hash32 = kFNVOffset32;
			for(int i = 0; i < name.Length; i++)
			{
				hash32 = (hash32*kFNVPrime32) ^ char.ToLower( name[i] );
			}
			return hash32;
		}
		
		// テキスト用：表示される可能性があるHTMLタグ風の文字をサニタイズ
		public static void ConvertAsciiToHtml( ref string str )
		{
			// Existing &lt; and &gt; are decoded first so they are not double-encoded below. Then
			// & must be escaped before < and >, or the &lt; and &gt; produced would get their &
			// turned into &amp;. Example: "a &lt;b> & c" becomes "a <b> & c" and then "a &lt;b&gt;
			// &amp; c".
			str = str.Replace("&lt;", "<");
			str = str.Replace("&gt;", ">");
			str = str.Replace("&", "&amp;");
			str = str.Replace("<", "&lt;");
			str = str.Replace(">", "&gt;");
			// Percent signs become the entity &#37;. Each non-overlapping pair of spaces becomes a
			// space followed by U+00A0, so four spaces turn into plain and non-breaking spaces in
			// turn.
			str = str.Replace("%", "&#37;");
			str = str.Replace("  "," \u00A0");            // 半角スペース２つ以上
		}

		/// <summary>
		/// A word-list value without a case returns a fixed developer error text instead of
		/// throwing.
		/// </summary>
		public static string GetWordsListDictionaryString(Dictionary.WordsListDict wordsListDict)
		{
			string retStr = string.Empty;
			IStringManager stringManager = GlobalContext.Get().GetInstance<IStringManager>();

			switch (wordsListDict)
			{
			case Dictionary.WordsListDict.wordsListCollins:
				retStr = stringManager.Localize("WORDLIST_COLLINS_NME_STRID");
				break;
			case Dictionary.WordsListDict.wordsListTWL:
				retStr = stringManager.Localize("WORDLIST_TWL_NME_STRID");	
				break;
			case Dictionary.WordsListDict.wordsListOSPD4:
				retStr = stringManager.Localize("WORDLIST_MW_NME_STRID");	
				break;
			case Dictionary.WordsListDict.wordsListFWL:
				retStr = stringManager.Localize("WORDLIST_FRENCH_NME_STRID");		
				break;
			case Dictionary.WordsListDict.wordsListSWL:
				retStr = stringManager.Localize("WORDLIST_SPANISH_NME_STRID");		
				break;
			case Dictionary.WordsListDict.wordsListIWL:
				retStr = stringManager.Localize("WORDLIST_ITALIAN_NME_STRID");		
				break;
			case Dictionary.WordsListDict.wordsListGWL:
				retStr = stringManager.Localize("WORDLIST_GERMAN_NME_STRID");		
				break;
			case Dictionary.WordsListDict.wordsListPWL:
				retStr = stringManager.Localize("WORDLIST_PORTUGUESE_NME_STRID");		
				break;
			default:
				retStr = "Dev conversion Error #3";
				break;
			}

			return retStr;
		}

		/// <summary>
		/// Each listed key maps back to the enum value that GetDictionaryString turns into that
		/// key. Any other text, including "ENGLISH_TWL", null, or a key in a different case, falls
		/// through to dictEnglishTwl.
		/// </summary>
		public static DictType GetDictionaryFromString(string dictString)
		{
			if(dictString == "ENGLISH_MW")

			{
				return DictType.dictEnglishMerriamWebster;
			}
			else if(dictString == "ENGLISH_COLLINS")
			{
				return DictType.dictTypeFirst;
			}
			else if(dictString == "FRENCH_FWL")
			{
				return DictType.dictFrenchFirst;
			}
			else if(dictString == "SPANISH")
			{
				return DictType.dictSpanishFirst;
			}
			else if(dictString == "ITALIAN")
			{
				return DictType.dictItalianFirst;
			}
			else if(dictString == "GERMAN")
			{
				return DictType.dictGermanFirst;
			}
			else if(dictString == "PORTUGUESE")
			{
				return DictType.dictPortugueseFirst;
			}
			else
			{
				return DictType.dictEnglishTwl;
			}
		}

		public static string GetDictionariesString()
		{
			System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
			
			// Casts the integers 0 through 7 to DictType and joins their keys with commas, writing
			// a comma before every entry except the first. An integer without a case in
			// GetDictionaryString adds "NOT_DEFINED".
			for ( int i = 0; i < 8; i++ )
			{
				if(sBuilder.Length > 0)
				{
					sBuilder.Append(',');
				}
				
				sBuilder.Append(GetDictionaryString((DictType)i));
			}

			return sBuilder.ToString();
		}

		public static string GetDictionaryString(DictType dictType)
		{
			switch(dictType)
			{
			case DictType.dictEnglishTwl:
				return "ENGLISH_TWL";
				
			case DictType.dictEnglishMerriamWebster:
				return "ENGLISH_MW";
				
			case DictType.dictTypeFirst:
				return "ENGLISH_COLLINS";
				
			case DictType.dictFrenchFirst:
				return "FRENCH_FWL";
				
			case DictType.dictSpanishFirst:
				return "SPANISH";
				
			case DictType.dictItalianFirst:
				return "ITALIAN"; 	
				
			case DictType.dictGermanFirst:
				return "GERMAN";
				
			case DictType.dictPortugueseFirst:
				return "PORTUGUESE";
			}
			
			return "NOT_DEFINED";
		}


		#region Game Card String Function
		// Card表示用の文字列を取得
		public static string GetLastTimeString(System.TimeSpan timeData)
		{
			string retStr = "UNKNOWN_TIME";
			string placeHolderString = "[TIME]";
			IStringManager stringManager = GlobalContext.Get().GetInstance<IStringManager>();

			// Picks the largest unit that applies: more than 27 days counts in 30-day months, 7 to
			// 27 days in weeks, then days, hours, minutes and finally seconds, with a singular
			// template when the count is 1. Example: 20 days gives 20/7 = 2 weeks, and 28 days
			// gives 0 months, which is raised to 1 below.
			if( timeData.Days > 27)
			{
				int convDay = timeData.Days / 30;
				convDay = (convDay > 0) ? convDay : 1;
				
				// Days 28 to 59 give convDay 1 and the one-month text with [TIME] filled. From 60
				// days on, the plural template is used with [TIME] removed, so no month count is
				// shown.
				if( convDay <= 1 )
				{
					retStr = stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONEMONTH_STRID");
					retStr = retStr.Replace(placeHolderString, convDay.ToString());
				}
				else
				{
					retStr = stringManager.Localize("MENU_TXT_GMCRD_TMAGO_MONTHS_STRID");
					retStr = retStr.Replace(placeHolderString, string.Empty).Trim();
				}
			}
			else if( timeData.Days > 6)
			{
				int convWeek = timeData.Days / 7;
				retStr = (convWeek == 1) ? stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONEWEEK_STRID") : stringManager.Localize("MENU_TXT_GMCRD_TMAGO_WEEKS_STRID");
				retStr = retStr.Replace(placeHolderString, convWeek.ToString());
			}
			else if( timeData.Days > 0)
			{
				retStr = (timeData.Days == 1) ? stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONEDY_STRID") : stringManager.Localize("MENU_TXT_GMCRD_TMAGO_DYS_STRID");
				retStr = retStr.Replace(placeHolderString, timeData.Days.ToString());
			}
			else if( timeData.Hours > 0)
			{
				retStr = (timeData.Hours == 1) ? stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONEHR_STRID") : stringManager.Localize("MENU_TXT_GMCRD_TMAGO_HRS_STRID");
				retStr = retStr.Replace(placeHolderString, timeData.Hours.ToString());
			}
			else if( timeData.Minutes > 0)
			{
				retStr = (timeData.Minutes == 1) ? stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONEMIN_STRID") : stringManager.Localize("MENU_TXT_GMCRD_TMAGO_MINS_STRID");
				retStr = retStr.Replace(placeHolderString, timeData.Minutes.ToString());
			}
			else
			{
				// Reached when days, hours and minutes are all zero or negative. A negative
				// seconds part is clamped to 0, so a span of -5 minutes shows the plural seconds
				// template with 0.
				int convSecond = System.Math.Max(timeData.Seconds, 0);
				retStr = (convSecond == 1) ? stringManager.Localize("MENU_TXT_GMCRD_TMAGO_ONESCND_STRID") : stringManager.Localize("MENU_TXT_GMCRD_TMAGO_SCNDS_STRID");
				retStr = retStr.Replace(placeHolderString, convSecond.ToString());
			}

			return retStr;
		}

		
		// Card表示用の文字列を取得
		public static string GetEndedTimeString(System.TimeSpan timeData)
		{
			IStringManager stringManager = GlobalContext.Get().GetInstance<IStringManager>();
			
			// Endedを埋め込む
			string endedFormat = stringManager.Localize("TURN_COMPLETED_TIME_FORMAT_ENDED_STRID");

			// 時間テキストを作成
			string timeText = GetLastTimeString(timeData);
			// The localized template must hold a {0} slot for the relative time; string.Format
			// throws FormatException on malformed braces.
			return string.Format(endedFormat, timeText);
		}
		
		
		// 遊んだ時の状態表示用の文字列を取得
		public static string GetLastPlayedMoveString( Engine.MoveType moveType, string playerNameUpper,  string payerNameLower, bool isMyTurn, int movesCount, int tilesExchanged, int moveScore )
		{
			string retStr = string.Empty;
			StringManager stringManager = StringManager.Instance;
			
			// Chooses a localized template by move type, mostly keyed on isMyTurn. Exchanges use
			// the singular template for one tile or fewer and fill [#_TILES]. Forfeits use the
			// moves-left template when movesCount is 2 or less. Plays fill [POINTS_SCORED] with
			// moveScore. Unlisted move types leave the text empty.
			switch(moveType)
			{
			case Engine.MoveType.nudge:
				retStr = stringManager.Localize(isMyTurn ?"TICRD_USRNDGD_STRID" : "TICRD_OPPNNTNDGD_STRID", true);
				break;
				
			case Engine.MoveType.firstType:
				retStr = stringManager.Localize(isMyTurn ? "TICRD_PSSD_OPP_STRID" : "TICRD_PSSD_USR_STRID", true);
				break;
				
			case Engine.MoveType.exchange:
				retStr = stringManager.Localize(tilesExchanged > 1 ? "TICRD_EXCHNGD_STRID" : "TICRD_ONEEXCHNGD_STRID", true);
				retStr = retStr.Replace( "[#_TILES]", tilesExchanged.ToString() );
				break;
				
			case Engine.MoveType.forfeit:
			case Engine.MoveType.nudge_forfeit:				
				if(movesCount <= 2)
				{
					retStr = stringManager.Localize(isMyTurn ? "TICRD_MVS_LEFT_USR_STRID" : "TICRD_MVS_LEFT_OPP_STRID", true);
				}
				else
				{
					retStr = stringManager.Localize(isMyTurn ? "TICRD_MVS_FRFTED_USR_STRID" : "TICRD_MVS_FRFTED_OPP_STRID", true);
				}
				
				break;
				
			case Engine.MoveType.play:
				if(isMyTurn)
				{
					retStr = stringManager.Localize("TICRD_PNTSFRLSTTRN_STRID", true);
					retStr = retStr.Replace( "[POINTS_SCORED]", moveScore.ToString() );
				}
				else
				{
					retStr = stringManager.Localize("TICRD_PNTSFRBYWHO_STRID", true);
					retStr = retStr.Replace( "[POINTS_SCORED]", moveScore.ToString() );
				}
				break;
				
			default:
				break;
			}
			
			// プレイヤー名を埋め込む
                string[] wordsUpper = playerNameUpper.Split(' ');
                string[] wordsLower = payerNameLower.Split(' ');

                if(wordsUpper[0].Length - playerNameUpper.Length > 3)
                {
                    playerNameUpper = wordsUpper[0];
                }

                if (wordsLower[0].Length - payerNameLower.Length > 3)
                {
                    payerNameLower = wordsLower[0];
                }

                // Names are filled last, so any template chosen above may carry either name
                // placeholder. Both names must be non-null, since they are split above.
                retStr = retStr.Replace( "[PLAYER_NAME_UPPER]", playerNameUpper );
			retStr = retStr.Replace( "[PLAYER_NAME_LOWER]", payerNameLower );
			
			return retStr;
		}

        // 取得（写真URLの取得）
        public static string ParsePictureURLFromJsonAnswer(JSONNode answer)
        {
            string retStr = string.Empty;

            // 写真URLの取得
            JSONNode picNode = answer["picture"];
            // Accepts two shapes of the picture field: a plain string, or an object whose data
            // holds url and is_silhouette. With no picture field, the result is empty.
            if (picNode == null)
            {
                return retStr;
            }
            // SimpleJSON's ToString renders a string node with its surrounding double quotes,
            // which is why both branches strip a leading and trailing quote pair, e.g. "\"abc\""
            // becomes "abc".
            retStr = picNode.ToString();

            JSONNode dataNode = picNode["data"];
            if (dataNode == null)
            {
                // 旧パターンと判断してOK
                if (retStr.StartsWith("\"") && retStr.EndsWith("\""))
                {
                    retStr = retStr.Substring(1, retStr.Length - 2);
                }

                return retStr;
            }
            else
            {
                // Sillhoette判定
                string isSillhoetteString = dataNode["is_silhouette"].ToString();
                string userName = (string)answer["name"];
                int letterIndex = LetterDefines.GetLetterSpriteIndex(userName[0]);
                // A silhouette picture yields an empty string only when the first character of the
                // name maps to a letter sprite index from 0 to 33; otherwise the silhouette URL is
                // still returned. The name must be non-empty, since its first character is read.
                if (isSillhoetteString.Contains("true") && letterIndex <= 33 && letterIndex >= 0)
                {
                    return string.Empty;
                }

                JSONNode urlNode = dataNode["url"];
                retStr = urlNode.ToString();

                if (retStr.StartsWith("\"") && retStr.EndsWith("\""))
                {
                    retStr = retStr.Substring(1, retStr.Length - 2);
                }

                return retStr;
            }
        }
		
		#endregion

        /// <summary>
        /// Keeps the first space-separated word as is and appends an uppercased initial with a
        /// period for each later word that starts with a letter, so "mary ann lee" becomes "mary A.
        /// L.". Null, empty or space-free names come back unchanged.
        /// </summary>
        public static string GenShortNameFromFull(string displayName)
        {
            // 空白を探す
            if (!string.IsNullOrEmpty(displayName) && displayName.Contains(" "))
            {
                string[] array = displayName.Split(' '); 
                if(array.Length < 2)
                {
                    return displayName;
                }

                string retStr = array[0];
                for (int i = 1; i < array.Length; i++)
                {
                    // スペース入りで文字列取得とかすると空文字列入っていることがあるので気をつけること
                    if (string.IsNullOrEmpty(array[i])) continue;

                    char firstLetter = array[i][0];
                    if(char.IsLetter(firstLetter))
                    {
                        string lastNamePrefixString = " " + System.Char.ToUpper(firstLetter) + ".";
                        retStr += lastNamePrefixString;
                    }                        
                }
                
                return retStr;
            }

            return displayName;
        }

        private const int MAX_LETTER_1000_pts = 5;
        private const int MAX_LETTER_1000_pts_THRESHOLD = 1000;
        private const int MAX_LETTER_100_pts = 6;
        private const int MAX_LETTER_100_pts_THRESHOLD = 100;
        private const int MAX_LETTER_10_pts = 7;
        private const int MAX_LETTER_NO_pts = 16;
    }
}
