/*
 * Abstract profile record for one user as seen by an authenticator, extended by the client,
 * Facebook and Origin classes here. The properties are plain auto-properties with no checks. Each
 * subclass fills in only what its source supplies, so the rest stay null, false or default.
 * ToString turns the record into a multi-line text dump for logging.
 */
using System;
using System.Text;

namespace cyteria.bellevo.framework
{
	public abstract class NimbleUserInfo : ILoggable
	{

		#region constructors

		/// <summary>
		/// Protected so only subclasses create instances. It sets nothing, so every property starts
		/// at its type default.
		/// </summary>
		protected NimbleUserInfo()
		{
		}

		#endregion // constructors

		#region public properties

		/// <summary>
		/// Each subclass constructor sets this first, then derives AuthenticatorID from it through
		/// NimbleManager.InternalToNimbleBridgeAuthID.
		/// </summary>
		public Authenticator Authenticator { get; set; }
		public string AuthenticatorID { get; set; }
		public string DisplayName { get; set; }
		public string FacebookID { get; set; }
		public string FacebookToken { get; set; }
		public string OriginToken { get; set; }
		public string OriginTokenType { get; set; }
		public string GameCenterID { get; set; }
		public string LastLogin { get; set; }
		public string NucleusID { get; set; }
		public string ApplicationID { get; set; }
		public string ProfilePictureUrl { get; set; }
		public string Username { get; set; }
		public bool HasApp { get; set; }

		public string OriginalFullName { get; set; }
		public bool TreatedAsFriend { get; set; }

		// - Synergy
		public string UserID { get; set; }
		public string MayhemUserID { get; set; }
		public string SynergyUserID { get; set; }
		public TimeSpan LastActivity { get; set; }
		public string LastPlatformUsed { get; set; }
		public string PlatformsUsed { get; set; }
		public string LastSynergyPlatformUsed { get; set; }
		public DateTime SignupTime { get; set; }

		#endregion // public properties

		/// <summary>
		/// Writes one "Name: value" line per field, each ending in a newline, with the FacebookToken
		/// value masked when set. A null string prints
		/// as an empty value after its label. LastActivity and SignupTime print their defaults (a
		/// zero span and the minimum date) when never set.
		/// </summary>
		public override string ToString()
		{
			// AuthenticatorID, OriginToken, OriginTokenType, OriginalFullName and TreatedAsFriend
			// are not written, so the dump is not a full copy of the record.
			StringBuilder b = new StringBuilder();

			// The enum value is written as its member name, for example "Authenticator: FACEBOOK".
			b.Append("Authenticator: ").Append(Authenticator).Append("\n");
			b.Append("UserID: ").Append(UserID).Append("\n");
			b.Append("DisplayName: ").Append(DisplayName).Append("\n");
			b.Append("FacebookID: ").Append(FacebookID).Append("\n");
			b.Append("FacebookToken: ").Append(string.IsNullOrEmpty(FacebookToken) ? FacebookToken : "***").Append("\n");
			b.Append("GameCenterID: ").Append(GameCenterID).Append("\n");
			b.Append("LastLogin: ").Append(LastLogin).Append("\n");
			b.Append("NucleusID: ").Append(NucleusID).Append("\n");
			b.Append("ApplicationID: ").Append(ApplicationID).Append("\n");
			b.Append("ProfilePictureUrl: ").Append(ProfilePictureUrl).Append("\n");
			b.Append("Username: ").Append(Username).Append("\n");
			// A bool is written as "True" or "False".
			b.Append("HasApp: ").Append(HasApp).Append("\n");

			b.Append("MayhemUserID: ").Append(MayhemUserID).Append("\n");
			b.Append("SynergyUserID: ").Append(SynergyUserID).Append("\n");
			// A TimeSpan uses its default format, so an unset value prints "LastActivity:
			// 00:00:00".
			b.Append("LastActivity: ").Append(LastActivity).Append("\n");
			b.Append("LastPlatformUsed: ").Append(LastPlatformUsed).Append("\n");
			b.Append("PlatformsUsed: ").Append(PlatformsUsed).Append("\n");
			b.Append("LastSynergyPlatformUsed: ").Append(LastSynergyPlatformUsed).Append("\n");
			// DateTime.ToString follows the current culture, so this line's format can differ
			// between devices.
			b.Append("SignupTime: ").Append(SignupTime).Append("\n");

			return b.ToString();
		}
	}
}
