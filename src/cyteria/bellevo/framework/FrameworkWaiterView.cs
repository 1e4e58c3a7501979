/*
 * Framework waiter view shown from its own prefab without localization, which can post a timeout
 * signal after a given delay.
 */
using System;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace cyteria.bellevo.framework {
	public class FrameworkWaiterHandler : BaseViewHandler
	{
	}

	public class FrameworkWaiterView : WaiterView
	{
		#region properties

		public override String PrefabName
		{
			get { return "Framework/Prefabs/WaiterView"; }
		}

		public override Boolean Localizable
		{
			get { return false; }
		}
		#endregion

		#region methods

		public static FrameworkWaiterView Create(Single waitTime = 0f)
		{
			FrameworkWaiterView view = WaiterView.ShowWaiter<FrameworkWaiterView>();
			// A waitTime of 0 or less posts no timeout. The delayed post does not check whether
			// the waiter is still open.
			if (waitTime > 0f)
			{
				CoroutineCreator.Instance.DelayAction(() => {
                    Singleton<UISignals>.Instance.FrameworkWaiterTimeExpired.Post();
				}, waitTime);
			}
			return view;
		}

		public void Remove()
		{
			// Asks the root manager to pop the waiter layer, and only when some waiter is counted
			// as open.
			if (WaiterView.AreThereAnyWaiterViews)
			{
				RootViewManager.PopView(CanvasLayer.WaiterViewLayer);
			}
		}
		#endregion
	}
}
