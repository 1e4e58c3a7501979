using cyteria.bellevo.framework;

namespace Network
{
	/// <summary>
	/// Facebook wall posts shared from the game's popups: localised title and message with the
	/// values filled in.
	/// </summary>
	public partial class FacebookWallPostHelper
	{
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
