/*
 * Shares a post to Facebook, logging in first when needed, and reports the result through a
 * completion callback. TryPost stores the caller's prepare and complete delegates and drives an
 * idle/login/posting state machine through SetState. SetState removes the listeners of the state
 * being left and subscribes those of the state being entered. A successful login moves to posting.
 * A failed login, or any share result, calls the completion delegate and returns to idle. Create
 * injects NimbleManager, which the bare constructor leaves unset.
 */
using cyteria.bellevo.framework;
using Game;
using System;


namespace Network
{
	public struct PublishingInfo
	{
		public string Title;
		public string Message;
		public string PictureUrl;
		public string Link;

		public PublishingInfo(string title, string message, string pictureUrl, string link = null)
		{
			Title = title;
			Message = message;
			PictureUrl = pictureUrl;
			// A null link becomes an empty string, so this constructor never leaves Link null.
			Link = link != null ? link : string.Empty;
		}
	}

	public sealed class FacebookPoster
	{
		public delegate PublishingInfo PreparePostDelegate();
		public delegate void CompleteDelegate(bool success);

		private PreparePostDelegate _preparePost = null;
		private CompleteDelegate _completeSharing = null;
		private bool _postSecondTime = false;
		private string _postId = string.Empty;


		[Inject]
		public INimbleManager NimbleManager { get; set; }

		private State _state = State.idle;

		public FacebookPoster()
		{
		}

		public static FacebookPoster Create(bool postSecondTime = true)
		{
			var result = new FacebookPoster();
			GlobalContext.Get().Injector.Inject(result);
			result._postSecondTime = postSecondTime;
			return result;
		}

		public void TryPost(PreparePostDelegate prepareDelegate, CompleteDelegate completeDelegate) 
		{
			// Resetting to idle first drops any listeners left from an earlier attempt.
			SetState(State.idle);
			_preparePost = prepareDelegate;
			_completeSharing = completeDelegate;

			// When second posts are disabled and a post was already shared, the earlier post is
			// opened in the browser instead. The stored ID is split on underscores and its first
			// two parts fill the path. No state changes and the completion delegate is not called.
			if (!_postSecondTime && !String.IsNullOrEmpty(_postId))
			{
				var splited = _postId.Split('_');

				UnityEngine.Application.OpenURL(String.Format("https://www.facebook.com/{0}/posts/{1}", splited[0], splited[1]));
			} 
			else if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetSocialClient(Authenticator.FACEBOOK).IsLoggedIn)
			{
				SetState(State.posting);
			}
			else
			{
				SetState(State.login);
			}
		}

		public void Stop()
		{
			SetState(State.idle);
		}

		private void SetState(State newState)
		{
			// Re-entering the current state does nothing, so listeners are not subscribed twice.
			if (_state == newState)
			{
				return;
			}

			switch (_state)
			{
				case State.login:
					Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnLoginCompleted);
					Singleton<GameSignals>.Instance.MayhemLoginFailed.RemoveListener(OnLoginFailed);
					break;
				case State.posting:
					Singleton<NimbleManagerSignals>.Instance.PostIsShared.RemoveListener(OnPostIsShared);
					Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
					break;
				case State.idle:
					break;
			}

			switch(newState)
			{
				case State.login:
					Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnLoginCompleted);
					Singleton<GameSignals>.Instance.MayhemLoginFailed.AddListener(OnLoginFailed);
					NimbleManager.Login(Authenticator.FACEBOOK, null, null);
					break;
				case State.posting:
					Singleton<NimbleManagerSignals>.Instance.PostIsShared.AddListener(OnPostIsShared);
					Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.loadingCaptionType);
					// The prepare delegate is called only on entering posting, that is, after
					// login when a login was needed.
					PublishingInfo publishingInfo = _preparePost();
					NimbleManager.FacebookShare(publishingInfo.Title, publishingInfo.Message, publishingInfo.PictureUrl, publishingInfo.Link);
					break;
				case State.idle:
					break;
			}

			_state = newState;

		}

		private void OnLoginFailed(Authenticator authenticator, MayhemLoginErrorCode errorCode)
		{
			if (authenticator == Authenticator.FACEBOOK)
			{
				_completeSharing(false);
				SetState(State.idle);
			}
		}

		private void OnLoginCompleted(Authenticator authenticator, MayhemLoginErrorCode errorCode)
		{
			if (authenticator == Authenticator.FACEBOOK)
			{
				SetState(State.posting);
			}
			
		}

		private void OnPostIsShared (bool isSuccess, string postId)
		{
			if (isSuccess)
			{
				// Only a successful share replaces the stored ID that TryPost checks.
				_postId = postId;
			}
		
			_completeSharing(isSuccess);
			SetState(State.idle);
		}

		private enum State
		{
			idle,
			login,
			posting
		}
	}
}
