/*
 * Keeps the signed-in user's profile for one authenticator together with its authentication state.
 * SetState handles every state change: it ignores a repeat of the current state, clears the
 * profile on NONE, and on SUCCESS fills per-authenticator fields and then posts LoginSuccess. It
 * posts NetworkOffline on OFFLINE and logs each real change.
 */
namespace cyteria.bellevo.framework
{
	public class NimbleUserInfoClient : NimbleUserInfo, ILoggable
	{
		/// <summary>
		/// Starts at NONE, so an early SetState(NONE) returns at once and does not call ClearInfo.
		/// </summary>
		private NimbleBridge_Authenticator.State _state = NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_NONE;
		
		#region constructors

		public NimbleUserInfoClient(Authenticator authenticator) 
			: base()
		{
			Authenticator = authenticator;
			AuthenticatorID = NimbleManager.InternalToNimbleBridgeAuthID(Authenticator);			
		}

		#endregion // constructors

		/// <summary>
		/// Resets only profile fields. Authenticator, AuthenticatorID, tokens and the Synergy
		/// fields keep their values.
		/// </summary>
		internal void ClearInfo()
		{
			UserID = null;
			DisplayName = null;
			OriginalFullName = null;
			TreatedAsFriend = false;
			FacebookID = null;
			GameCenterID = null;
			LastLogin = null;
			NucleusID = null;
			ProfilePictureUrl = null;
			Username = null;
			HasApp = false;
		}

		// Anonymous login through Synergy is instantaneous.
		internal void EmulateSuccessLoginForAnonymous()
		{
			// Acts only from NONE. In GOING, SUCCESS or any other state it does nothing, so no
			// second LoginSuccess is posted.
			if (_state == NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_NONE)
			{
				SetState(NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_SUCCESS);
			}
		}

		internal void SetState(NimbleBridge_Authenticator.State state)
		{
			// Returning early on a repeat means SUCCESS set twice posts LoginSuccess once and logs
			// once.
			if(_state == state) return;
            
			_state = state;
			
			switch (_state)
			{
                case NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_UNAVAILABLE:
                    
                    break;
				
				case NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_NONE:
								
					ClearInfo();
				
					break;
				
				case NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_GOING:
									
					break;
				
				case NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_SUCCESS:
				
					switch (Authenticator)
					{
						case Authenticator.FACEBOOK:
                        {
							if (this.IsLogEnabled())
							{
                                this.Log("Facebook ID: " + FacebookID);
                                this.Log("Facebook access token present: " + !string.IsNullOrEmpty(FacebookToken));
                            }
							break;
						}
						
						case Authenticator.ANONYMOUS:
						{
							DisplayName = "Guest";
						
							// Set before the post below, so listeners see the Synergy ID already
							// in UserID.
							UserID = GlobalContext.Get().GetInstance<INimbleManager>().SynergyId;
							break;
						}
						default:
						break;
					}
					
					// Posts this same object, so listeners hold the live instance that a later
					// ClearInfo changes.
					Singleton<NimbleManagerSignals>.Instance.LoginSuccess.Post(this);
					break;
	
				case NimbleBridge_Authenticator.State.NIMBLE_IDENTITY_AUTHENTICATION_OFFLINE:
				
					Singleton<NimbleManagerSignals>.Instance.NetworkOffline.Post();
					break;
				default:
				break;
			}
			
			if (this.IsLogEnabled())
			{
                this.Log(Authenticator.ToString() + " state: " + _state);
            }
		}

		internal NimbleBridge_Authenticator.State GetState()
		{
			return _state;	
		}
		
		internal void SetProfilePictureUrl(string url)
		{
			ProfilePictureUrl = url;			
		}
	}
}
