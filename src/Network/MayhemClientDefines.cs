using cyteria.bellevo.framework;
using Utils;

namespace Network
{
	/// <summary>
	/// Refresh delays (ms), page sizes and placeholder names used by the game server client. The
	/// values are those of DefaultMayhemClientDefine.
	/// </summary>
	public class MayhemClientDefines : Singleton<MayhemClientDefines>, IInitializable, ILoggable
	{
		private const string GUEST_USERNAME = "Guest";
		private const string WAITING_USERNAME_STRING_ID = "MENU_LBL_SGGSTDGMS_RNDMOPP_STRID";

		public MayhemClientDefines()
		{
			RefreshChatTimeMs = (int)DefaultMayhemClientDefine.refreshChatTimeMs;
			RefreshPlayTimeMs = (int)DefaultMayhemClientDefine.refreshPlayTimeMs;
			RefreshPlayOnMyTurnTimeMs = (int)DefaultMayhemClientDefine.RefreshPlayOnMyTurnTimeMs;
			RefreshRecentMatchListTimeMs = (int)DefaultMayhemClientDefine.refreshRecentMatchListTimeMs;
			RefreshMyTurnMatchListTimeMs = (int)DefaultMayhemClientDefine.refreshMyTurnMatchListTimeMs;
			MatchPerFilterRecent = (int)DefaultMayhemClientDefine.matchPerFilterRecent;
			MatchPerFilterMyTurn = (int)DefaultMayhemClientDefine.matchPerFilterMyTurn;
			MatchPerFilterCompleted = (int)DefaultMayhemClientDefine.matchPerFilterCompleted;
			UserPerGetUserInfo = (int)DefaultMayhemClientDefine.userPerGetUserInfo;
			GuestUsername = GUEST_USERNAME;
			WaitingUsername = string.Empty;
		}

		public int RefreshChatTimeMs { get; private set; }
		public int RefreshPlayTimeMs { get; private set; }
		public int RefreshPlayOnMyTurnTimeMs { get; private set; }
		public int RefreshRecentMatchListTimeMs { get; private set; }
		public int RefreshMyTurnMatchListTimeMs { get; private set; }
		public int MatchPerFilterRecent { get; private set; }
		public int MatchPerFilterMyTurn { get; private set; }
		public int MatchPerFilterCompleted { get; private set; }
		public int UserPerGetUserInfo { get; private set; }

		/// <summary>
		/// Base of a guest's name; the last digits of the guest's id are appended to it.
		/// </summary>
		public string GuestUsername { get; private set; }

		/// <summary>
		/// Name shown for an opponent who has not joined yet.
		/// </summary>
		public string WaitingUsername { get; private set; }

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			UpdateDefines();

			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		/// <summary>
		/// Rereads what depends on the current language.
		/// </summary>
		public void UpdateDefines()
		{
			WaitingUsername = StringManager.Instance.Localize(WAITING_USERNAME_STRING_ID);
		}
	}
}
