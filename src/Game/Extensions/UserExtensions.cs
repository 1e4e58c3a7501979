using cyteria.bellevo.framework;
using Network;
using UnityEngine;
using Utils;

namespace Game.Extensions
{
	/// <summary>
	/// Names shown for players on avatars, cards and in the match lists.
	/// </summary>
	public static class UserExtensions
	{
		/// <summary>
		/// Longest name shown in full on an avatar; longer ones end with "...".
		/// </summary>
		public const int MAX_AVATAR_DISPLAY_TEXT_LENGTH = 12;

		/// <summary>
		/// Number of computer opponents that have a name of their own.
		/// </summary>
		public const int AI_USER_NAME_COUNT = 4;

		private const string YOU_STRING_ID = "EOG_LBL_PNAME_YOU_STRID";
		/// <summary>
		/// Keys of the computer opponents' names; {0} runs from 1 to AI_USER_NAME_COUNT.
		/// </summary>
		private const string AI_NAME_STRING_ID = "GSCN_TXT_PLYRCRD_CPU{0}NM_STRID";
		/// <summary>
		/// Shown for an online opponent not known yet.
		/// </summary>
		private const string RANDOM_OPPONENT_STRING_ID = "MENU_LBL_SGGSTDGMS_RNDMOPP_STRID";

		public static string AvatarYouText()
		{
			return StringManager.Instance.Localize(YOU_STRING_ID);
		}

		/// <summary>
		/// Name of the computer opponent at the given index (0 to 3); user may be null.
		/// </summary>
		public static string AvatarAiUserText(this ScrabbleUser user, int index)
		{
			int nameIndex = Mathf.Clamp(index, 0, AI_USER_NAME_COUNT - 1);
			return StringManager.Instance.Localize(string.Format(AI_NAME_STRING_ID, nameIndex + 1));
		}

		/// <summary>
		/// Name of the device's own player in a game against the computer.
		/// </summary>
		public static string AvatarLocalUserText(this ScrabbleUser user)
		{
			return LocalPlayerName(false);
		}

		/// <summary>
		/// The logged-in player's name, or "You" for a guest or when nobody is logged in.
		/// </summary>
		public static string LocalPlayerName(bool fullName)
		{
			NetworkClient networkClient = Singleton<NetworkClient>.Instance;
			User loggedUser = (networkClient != null && networkClient.HasLoggedInClient) ? networkClient.MainLoggedInClient.LoggedUser : null;

			if (loggedUser == null || loggedUser.IsGuestUser)
			{
				return AvatarYouText();
			}

			string name = fullName ? loggedUser.DisplayName : loggedUser.Username;
			if (string.IsNullOrEmpty(name))
			{
				name = loggedUser.Username;
			}

			return string.IsNullOrEmpty(name) ? AvatarYouText() : name;
		}

		/// <summary>
		/// Text drawn on an avatar: the given name, shortened, or the placeholder when empty.
		/// </summary>
		public static string AvatarDisplayText(this ScrabbleUser user, string name)
		{
			return name.AvatarRandomNameIfNull().TruncateAvatarDisplayText();
		}

		/// <summary>
		/// Avatar text of a player in a match list of the given mode.
		/// </summary>
		public static string AvatarDisplayText(this ScrabbleUser user, MatchMode matchMode)
		{
			return user.GameListDisplayText(matchMode).TruncateAvatarDisplayText();
		}

		public static string AvatarDisplayText(this ScrabbleUser user, ScrabbleMatch match)
		{
			return user.OnlinePlayerName(match).TruncateAvatarDisplayText();
		}

		public static string AvatarDisplayText(User user)
		{
			if (user == null)
			{
				return AvatarYouText();
			}

			string name = string.IsNullOrEmpty(user.DisplayName) ? user.Username : user.DisplayName;
			return name.AvatarRandomNameIfNull().TruncateAvatarDisplayText();
		}

		/// <summary>
		/// Name of a player in the match lists: "You" for the local player against the computer,
		/// the computer's name for an AI, the stored name otherwise.
		/// </summary>
		public static string GameListDisplayText(this ScrabbleUser user, MatchMode matchMode)
		{
			if (user.IsLocal && matchMode != MatchMode.gameModePassAndPlay)
			{
				return LocalPlayerName(false);
			}

			if (user.IsAI)
			{
				return user.AvatarAiUserText(user.Index);
			}

			return user.Username.AvatarRandomNameIfNull();
		}

		/// <summary>
		/// Name of a player inside a match. index overrides the player's seat for computer names;
		/// with several computers seat 1 takes the first name.
		/// </summary>
		public static string OnlinePlayerName(this ScrabbleUser user, ScrabbleMatch match, int index = -1, bool fullName = false)
		{
			MatchMode matchMode = match != null ? match.SessionType : MatchMode.gameModeInvalid;

			if (user.IsLocal && matchMode != MatchMode.gameModePassAndPlay)
			{
				OnlineUser localOnlineUser = user as OnlineUser;
				if (localOnlineUser == null || localOnlineUser.IsLoggedUser)
				{
					return LocalPlayerName(fullName);
				}
			}

			if (user.IsAI)
			{
				int aiIndex = index >= 0 ? index : user.Index;
				if (aiIndex == 1 && match != null && match.IsMultipleCPU)
				{
					aiIndex = 0;
				}
				return user.AvatarAiUserText(aiIndex);
			}

			OnlineUser onlineUser = user as OnlineUser;
			if (onlineUser != null)
			{
				if (onlineUser.IsWaitingUser)
				{
					return string.Empty.AvatarRandomNameIfNull();
				}
				return onlineUser.Username.PatchEmptyPlayerName(onlineUser.Index, onlineUser.MayhemID);
			}

			return user.Username.AvatarRandomNameIfNull();
		}

		/// <summary>
		/// Shortens a name to maxLength characters followed by "...".
		/// </summary>
		public static string TruncateAvatarDisplayText(this string text, int maxLength = MAX_AVATAR_DISPLAY_TEXT_LENGTH)
		{
			if (text == null)
			{
				return string.Empty;
			}

			if (maxLength >= 0 && text.Length > maxLength)
			{
				return text.Substring(0, maxLength) + "...";
			}

			return text;
		}

		/// <summary>
		/// The placeholder name of an opponent not known yet, for a null or empty name.
		/// </summary>
		public static string AvatarRandomNameIfNull(this string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return StringManager.Instance.Localize(RANDOM_OPPONENT_STRING_ID);
			}

			return name;
		}

		/// <summary>
		/// A server user without a name is called after its id, e.g. "Player12345".
		/// </summary>
		public static string PatchEmptyPlayerName(this string name, int index, string mayhemID)
		{
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}

			return "Player" + (string.IsNullOrEmpty(mayhemID) ? (index + 1).ToString() : mayhemID);
		}

		/// <summary>
		/// Computer opponents' names have avatars of their own; any other name has none (null).
		/// </summary>
		public static Sprite GetUserCustomAvatarSpriteByText(string userName)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return null;
			}

			for (int i = 0; i < AI_USER_NAME_COUNT; i++)
			{
				if (userName == AvatarAiUserText(null, i))
				{
					return AvatarSpriteConfig.GetAISprite(i);
				}
			}

			return null;
		}
	}
}
