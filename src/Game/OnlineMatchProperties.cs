using System.Collections.Generic;
using UnityEngine;
using Engine;
using Network;
using Dictionary;
using cyteria.bellevo.framework;
using Utils;

namespace Game
{
	//! OnlineMatchProperties, spécialisation de la classe des préferences pour ce qui concerne les matches de type online
	public class OnlineMatchProperties : MatchProperties
	{
	    //! Constructeur
	    public OnlineMatchProperties ()
	    {
	        Access = Access.accessPublic;
	        Speed = Speed.speedTurbo;
	        Join = false;
	        StartUserCount = 0;
	        AdsDisabled = false;

			// Every instance gets the next number from a static seed, so ids are unique within the
			// process; the increment is not thread-safe.
			_internalId = _internalIdSeed++;
		}

		public int InternalId
		{
			get { return _internalId; }
		}

	    //! Copie complète des paramètres d'un autre MatchProperties
	    /*!
	    	\param rhs : MatchProperties à copier
	    */
	    public override void CleanCopy (MatchProperties rhs)
	    {
	        // The base copy runs first; the online fields are copied only when rhs is online
	        // properties as well.
	        base.CleanCopy(rhs);
			OnlineMatchProperties onlineRhs = rhs as OnlineMatchProperties;
			
			if (onlineRhs != null)
			{
		    	Access = onlineRhs.Access;
		    	Speed = onlineRhs.Speed;
		    	Join = onlineRhs.Join;
		    	StartUserCount = onlineRhs.StartUserCount;
                // New lists are made so the copy and the source do not share opponent lists; null
                // lists in rhs throw ArgumentNullException.
                OpponentSocialUserIds = new List<string>(onlineRhs.OpponentSocialUserIds);
                OpponentMayhemUserIds = new List<string>(onlineRhs.OpponentMayhemUserIds);
                AdsDisabled = onlineRhs.AdsDisabled;
			}
		}
		
	    //! Fonction calculant le mode de match online correspondant à l'utilisateur
	    /*!
			\param user : utilisateur
	        \return MatchMode : Le mode de match correspondant
	    */
	    public static MatchMode GetOnlineMatchMode(User user)
	    {
			MatchMode mode = MatchMode.gameModeOnline;
			// An Origin sign-in is checked before Facebook, so a user who has both gets the Origin
			// mode.
			if (user.IsOriginUser)
			{
				mode = MatchMode.gameModeOnlineOrigin;
			}
			else if (user.IsFacebookUser)
			{
				mode = MatchMode.gameModeOnlineFacebook;
			}
			
	        return mode;
	    }
		
		
	    //! Méthode permettant l'obtention de l'authentification correspondant à un mode de jeu.
	    /*!
			\param mode : mode de jeu
	        \return Authenticator : L'authentification correspondante
	    */
	    public static Authenticator GetAuthenticator(MatchMode mode)
	    {
	        // Any mode other than the two online social modes maps to ANONYMOUS, including
	        // gameModeOnline.
	        Authenticator authenticator = Authenticator.ANONYMOUS;

	        if (mode == MatchMode.gameModeOnlineOrigin)
			{
				authenticator = Authenticator.ORIGIN;
			}
			else if (mode == MatchMode.gameModeOnlineFacebook)
			{
				authenticator = Authenticator.FACEBOOK;
			}			
	        return authenticator;
		}

	    public Access Access;
	    public Speed Speed;
	    public bool Join;
	    public int StartUserCount;
        public List<string> OpponentSocialUserIds = new List<string>();
        public List<string> OpponentMayhemUserIds = new List<string>();

		private int _internalId;
		private static int _internalIdSeed = 0;
	}
}
