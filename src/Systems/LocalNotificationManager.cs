/*
 * Reschedules reminder notifications after every unconditional turn end. Each time it cancels all
 * pending ones. Then, if the remote feature switch and the user setting both allow it, it sorts
 * the remote list of delays in minutes and schedules one notification per delay. The sorted
 * position picks which group of three localisation keys supplies a random message.
 */
using Game;
using Network;

using cyteria.bellevo.framework;
using RemoteConstants;

using System;
using System.Collections.Generic;
using System.Linq;


namespace Systems {
	public class LocalNotificationManager : Singleton<LocalNotificationManager>, IInitializable {
		readonly INotificationService _notificationService = new AndroidNotificationService();

		readonly string[] _oneDayKeys =			{ "LOCAL_PN_1DAY_1_STRID",
												  "LOCAL_PN_1DAY_2_STRID",
												  "LOCAL_PN_1DAY_3_STRID" };

		readonly string[] _severalDaysKeys =	{ "LOCAL_PN_4DAY_1_STRID",
												  "LOCAL_PN_4DAY_2_STRID",
												  "LOCAL_PN_4DAY_3_STRID" };

		readonly string[] _oneWeekKeys =		{ "LOCAL_PN_1WEEK_1_STRID",
												  "LOCAL_PN_1WEEK_2_STRID",
												  "LOCAL_PN_1WEEK_3_STRID" };

		readonly string[] _twoWeeksKeys =		{ "LOCAL_PN_2WEEK_1_STRID",
												  "LOCAL_PN_2WEEK_2_STRID",
												  "LOCAL_PN_2WEEK_3_STRID" };

		System.Random _random = new System.Random();
		/// <summary>
		/// Kept across calls, so positions past the fourth reuse the most recent key.
		/// </summary>
		string _lastNotificationKey;

		public LocalNotificationManager() {
			Singleton<GameSignals>.Instance.TurnEndUnconditional.AddListener(GenerateNotifications);
		}

		public override void Shutdown() {
			Singleton<GameSignals>.Instance.TurnEndUnconditional.RemoveListener(GenerateNotifications);
		}

		// The constructor already listens for turn ends; the boot only has to create the manager.
		public void Initialize(InstanceInitializedCallback initializedCallback = null) {
			if (initializedCallback != null) {
				initializedCallback(this);
			}
		}

		/// <summary>
		/// Index 0 is the one-day group and 3 the two-week group, with any other index returning
		/// null. Next(Length) picks a position from 0 to 2.
		/// </summary>
		private string GetRandomMessageByPeriodIndex(int index) {
			switch (index) {
				case 0: return _oneDayKeys[_random.Next(_oneDayKeys.Length)];
				case 1: return _severalDaysKeys[_random.Next(_severalDaysKeys.Length)];
				case 2: return _oneWeekKeys[_random.Next(_oneWeekKeys.Length)];
				case 3: return _twoWeeksKeys[_random.Next(_twoWeeksKeys.Length)];
				default: return null;
			}
		}

		void GenerateNotifications() {
			// Cancelling first means that turning the feature or the setting off also removes
			// notifications scheduled earlier.
			_notificationService.CancelAllNotifications();
			bool isEnableNotificationFeature = Singleton<RemoteConstantsManager>.Instance.IsLocalNotesFeatureOn;
			if (!isEnableNotificationFeature || !Singleton<GameSettings>.Instance.EnableNotifications) {
				return;
			}
			List<int> periods = Singleton<RemoteConstantsManager>.Instance.LocalNotesPeriods;
			// For example, [10080, 1440, 5760, 20160, 30000] becomes [1440, 5760, 10080, 20160,
			// 30000]. Here 1440 gets a one-day message and 30000 repeats the two-week key chosen
			// for 20160.
			periods.Sort();
			for (int index = 0; index < periods.Count; index++) {
				string message = GetRandomMessageByPeriodIndex(index);
				if (!string.IsNullOrEmpty(message)) {
					_lastNotificationKey = message;
				}
				if (!string.IsNullOrEmpty(_lastNotificationKey)) {
					SheduleNotification(periods[index], StringManager.Instance.Localize(_lastNotificationKey));
				}
			}
		}

		void SheduleNotification(int fireTimeInMinutes, string message) {
			// A message containing "[NAME]" needs a suggested contact. With none, that
			// notification is skipped rather than sent with the placeholder.
			if (message.Contains("[NAME]")) {
				List<User> suggestedUsers = Singleton<NetworkClient>.Instance.ContactsList.SuggestedUsers;
				if (suggestedUsers == null || suggestedUsers.Empty()) {
					return;
				}
				message = message.Replace("[NAME]", suggestedUsers.First().Username);
			}
			Notification notification = new Notification();
			notification.FireTimeInMinutes = fireTimeInMinutes;
			notification.Message = message;
			notification.Title = "Scrabble";
			_notificationService.ScheduleLocalNotification(notification);
		}
	}
}
