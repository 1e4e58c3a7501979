using System;
using cyteria.bellevo.framework;
using RemoteConstants;
using UnityEngine;

namespace Systems
{
	/// <summary>
	/// The "rate us" prompt: after a happy moment the player is asked whether they love the app;
	/// yes leads to the store rating page, and the answer is remembered; no offers to contact
	/// customer support. The prompt is used only when the remote configuration turns it on, and not
	/// again within its cooldown.
	/// </summary>
	public class RateAppManager : Singleton<RateAppManager>, IInitializable, ILoggable
	{
		public enum ImpressionType
		{
			EndOfTurn,
			Bingo,
			Share
		}

		private const string STORE_URL = "https://play.google.com/store/apps/details?id=com.example.game";

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		/// <summary>
		/// onDone runs once the prompt is over, or at once when no prompt is due.
		/// </summary>
		public void StartRateAppProcess(ImpressionType impressionType, Action onDone = null)
		{
			if (!IsPromptDue())
			{
				Finish(onDone);
				return;
			}

			SaveManager saveManager = SaveManager.Instance;
			saveManager.SetInt(SaveItemName.RATE_THIS_APP_COUNT, saveManager.GetInt(SaveItemName.RATE_THIS_APP_COUNT, 0) + 1, false);
			saveManager.SetLong(SaveItemName.RATE_THIS_APP_TIMESTAMP, DateTime.UtcNow.Ticks, true);

			if (this.IsLogEnabled())
			{
				this.Log("RateAppManager: prompt after " + impressionType);
			}

			DoYouLoveAppPopupView lovePopup = DoYouLoveAppPopupView.Create();
			lovePopup.DoYouLoveAppPopupHandler.YesAction = () => {
				RateMePopupView ratePopup = RateMePopupView.Create();
				ratePopup.RateMePopupHandler.RateAction = () => {
					saveManager.SetBool(SaveItemName.RATE_THIS_APP_RATED, true, true);
					Application.OpenURL(STORE_URL);
					Finish(onDone);
				};
				ratePopup.RateMePopupHandler.NoThanksAction = () => {
					saveManager.SetBool(SaveItemName.RATE_THIS_APP_RATED, true, true);
					Finish(onDone);
				};
				ratePopup.RateMePopupHandler.RemindLaterAction = () => Finish(onDone);
			};
			lovePopup.DoYouLoveAppPopupHandler.NoAction = () => {
				ContactUsPopupView contactPopup = ContactUsPopupView.Create();
				contactPopup.ContactUsPopupHandler.ContactUsAction = () => {
					new OpenTeslaLink();
					Finish(onDone);
				};
				contactPopup.ContactUsPopupHandler.CancelAction = () => Finish(onDone);
				contactPopup.ContactUsPopupHandler.CloseAction = () => Finish(onDone);
			};
			lovePopup.DoYouLoveAppPopupHandler.CloseAction = () => Finish(onDone);
		}

		private bool IsPromptDue()
		{
			RemoteConstantsManager remoteConstants = Singleton<RemoteConstantsManager>.Instance;
			SaveManager saveManager = SaveManager.Instance;

			if (!remoteConstants.RateAppFeatureOn || saveManager == null || saveManager.GetBool(SaveItemName.RATE_THIS_APP_RATED, false))
			{
				return false;
			}

			long lastShown = saveManager.GetLong(SaveItemName.RATE_THIS_APP_TIMESTAMP, 0);
			return lastShown == 0 || DateTime.UtcNow.Ticks - lastShown >= TimeSpan.FromMinutes(remoteConstants.RateAppCooldownMinutes).Ticks;
		}

		private static void Finish(Action onDone)
		{
			if (onDone != null)
			{
				onDone();
			}
		}
	}
}
