using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game;

namespace Network
{
	/// <summary>
	/// Facebook wall posts shared from the game's popups: localised title and message with the
	/// values filled in.
	/// </summary>
	public partial class FacebookWallPostHelper
	{
		/// <summary>
		/// End-of-match results carry no post info: an empty one is given.
		/// </summary>
		public static PublishingInfo GetEOGResultPostInfo(bool isCPUMode, KeyValuePair<ScrabbleUser, int> winner, KeyValuePair<ScrabbleUser, int> looser)
		{
			return default(PublishingInfo);
		}

		public static PublishingInfo GetBestWordPostInfo(string word, int score)
		{
			return ScorePost("FBPSTSPP_TXT_BESTWORD_TTL_STRID", "FBPSTSPP_TXT_BESTWORD_MSG_STRID", word, score);
		}

		public static PublishingInfo GetBingoPostInfo(string word, int score)
		{
			return ScorePost("FBPSTSPP_TXT_BINGO_TTL_STRID", "FBPSTSPP_TXT_BINGO_MSG_STRID", word, score);
		}

		/// <summary>
		/// Invites friends to the event through its share link.
		/// </summary>
		public static PublishingInfo GetMotherDayChallengePostInfo(string shareLink)
		{
			var stringManager = StringManager.Instance;
			return new PublishingInfo(stringManager.Localize("FBPSTSPP_TXT_CHALLENGE_TTL_STRID"),
				stringManager.Localize("FBPSTSPP_TXT_CHALLENGE_MSG_STRID"), string.Empty, shareLink);
		}

		public static PublishingInfo GetProfilePostInfo(string memberSince, string score)
		{
			var stringManager = StringManager.Instance;
			string message = stringManager.Localize("FBPSTSPP_TXT_PROFILE_MSG_STRID")
				.Replace("[DATE]", memberSince)
				.Replace("[SCORE]", score);
			return new PublishingInfo(stringManager.Localize("FBPSTSPP_TXT_PROFILE_TTL_STRID"), message, string.Empty);
		}

		private static PublishingInfo ScorePost(string titleId, string messageId, string word, int score)
		{
			var stringManager = StringManager.Instance;
			string message = stringManager.Localize(messageId)
				.Replace("[WORD]", word)
				.Replace("[#_POINTS_SCORED]", score.ToString());
			return new PublishingInfo(stringManager.Localize(titleId), message, string.Empty);
		}
	}
}
