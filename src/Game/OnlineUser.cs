/*
 * Wraps a User as a Scrabble player. The constructor passes type, id and index to the base class,
 * and the name, picture, flags and stats members read from or update the wrapped User.
 * IsLoggedUser asks the network client's social manager whether this User is the logged-in one.
 */
using cyteria.bellevo.framework;
using Engine;
using Network;

namespace Game{
	public class OnlineUser : ScrabbleUser
	{
		
		public OnlineUser (User user, PlayerType playerType, string playerId, int index)
			: base (playerType, playerId, index )
		{
			User = user;
			RefundGiven = false;
		}
		
		
		/// <summary>
		/// The copy shares the same User reference. RefundGiven is not copied, so it keeps its
		/// default false.
		/// </summary>
		public OnlineUser (OnlineUser rhs)
			: base(rhs)
		{
			User = rhs.User;
		}
		
		public override string Username {
			get {
				return User.Username;
			}
		}
		
		public string MayhemID{
			get{
				return User.MayhemID;
			}
		}
		
		public override string PictureProfileURL {
			get {
				return User.ProfilePictureUrl;
			}
		}
		
		public bool IsFacebookUser{
			get{
				return User.IsFacebookUser;
			}
		}
		
		public bool IsWaitingUser{
			get{
				return User.IsWaitingUser;
			}
		}

		public bool IsGuestUser {
			get{
				return User.IsGuestUser;
			}
		}
		
		public bool IsOriginUser {
			get{
				return User.IsOriginUser;
			}
		}
		
		
		public bool IsLoggedUser {
			get{

				return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsLoggedUser(User);
			}
		}
		
		
		

		public void UpdateStats(MayhemUserStats.StatsType statsType, int value, string stringValue ){

			User.UpdateStats (statsType, value, stringValue);

		}


		public MayhemUserStats Stats{
			get{
				return User.Stats;
			}
		}
		
		/// <summary>
		/// Settable, so the wrapped User can be swapped; every delegating member reads the current
		/// value.
		/// </summary>
		public User User{ get; set; }
		public bool RefundGiven { get; set; }
	}
}
