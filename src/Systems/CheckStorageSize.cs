/*
 * Checks free storage during startup and either continues to the next step or shows a blocking
 * popup that quits the app. Free bytes come from Android StatFs, and a failed query reports a
 * large value so the check passes. Space already used by dictionaries is counted toward the 10 MiB
 * requirement.
 */
using System;
using UnityEngine;
using cyteria.bellevo.framework;

namespace Systems
{
	public class CheckStorageSize : Singleton<CheckStorageSize>, ILoggable
	{
		// Free space required to launch the game.
		const long NEED_FREE_SPACE = 10485760L;

		/// <summary>
		/// Returned when StatFs cannot be queried; it is far above the threshold, so a failed query
		/// never blocks launch.
		/// </summary>
		const long DISK_SPACE_IS_ENOUGH = 10000000000L;

		static Action agg;

		long getAndroidFreeSpace()
		{
			try
			{
				using (AndroidJavaObject stats = new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath))
				{
					// Both int results are widened to long before multiplying, so large volumes do
					// not overflow int.
					long available = (long)stats.Call<int>("getBlockSize") * (long)stats.Call<int>("getAvailableBlocks");
					return available;
				}
			}
			catch (Exception)
			{

			}

			return CheckStorageSize.DISK_SPACE_IS_ENOUGH;
		}

		long getFreeSpace()
		{
			return getAndroidFreeSpace();
		}

		public void ShowIfNeeded(Action nextStepAction)
		{
			long freeSpace = getFreeSpace();

			if (this.IsLogEnabled())
			{
				this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". CheckDiskFull. freeSpace=" + freeSpace.ToString());
			}

			if (freeSpace >= NEED_FREE_SPACE)
			{
				nextStepAction();

				return;
			}

			long usedDiskSpace = DictionariesUpdater.Instance.GetUsedDiskSpace();

			// If dictionaries use 4194304 bytes, then 6291456 free bytes are enough to continue.
			if (freeSpace >= NEED_FREE_SPACE - usedDiskSpace)
			{
				nextStepAction();

				return;
			}

			RiverManager.Instance.DisableAppLoadingTimeEvent();

			StringManager strMan = StringManager.Instance;

			PopupDlgView popup = PopupDlgView.Create(strMan.Localize("NO_FREE_SPACE_TITLE_STRID"), strMan.Localize("NO_FREE_SPACE_MESSAGE_STRID"), strMan.Localize("DICTIONARIES_UPDATING_FAILURE_OK_BUTTON_STRID"), false, TextAnchor.MiddleCenter, false, false);

			// On this path the app quits when the popup closes, and nextStepAction is never
			// called.
			popup.OnClose = delegate ()
			{
            	Application.Quit();
			};

			popup.HideCrossButton();
		}
	}
}
