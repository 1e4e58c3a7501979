using UnityEngine;

namespace cyteria.bellevo.framework
{
	public interface IBaseView
	{
		/// <summary>
		/// The default enum value is UnknownLayer (0), which is none of the named layers.
		/// </summary>
		CanvasLayer CanvasLayer { get; }
		string PrefabName { get; }
		bool Localizable { get; }

		// methods
		void Init(GameObject window);	// Ctor is initialized, this provide the gameObject Reference

		void Shutdown();				// Call So as to implement the finalizing functions
		void Destroy();					// This would Destroy the Window.

		void DoCreate(IViewManager viewManager, Transform parent);
		void OnCreate();
		void OnDestroy();
		bool OnBackKey();
		void OnShow();
		void OnAppeared();
		void OnHide();
		void OnDisappeared();
		void OnOrientationChanged();
	}
}
