/*
 * Holds one event task's progress, completion and popup-shown state. All three are loaded from
 * SaveManager when the task is built and written back on each change, under keys made from the
 * event name and task ID. AddProgress is the only way to completion; it posts the completion
 * signal once and tells an optional listener about every progress change or reset.
 */
namespace Game
{
	using cyteria.bellevo.framework;
	using strange.extensions.signal.impl;
	using Systems;
	using UnityEngine;

	public class SpecialEvent_Task
	{
		private string _saveItemCompleted;
		private string _saveItemProgress;
		private Signal<SpecialEvent_Task> _completedSignal;

		private string _saveItemPopupShown;
		private ISpecialEventListener _specialEventListener;

		/// <summary>
		/// A tierToMakeVisible of -1 keeps the visibility given here for the task's whole life.
		/// </summary>
		public SpecialEvent_Task( string eventName, int _id, int maxProgress, Signal<SpecialEvent_Task> completedSignal, bool visibleTask, int tierToMakeVisible=-1)
		{
			ID = _id;
			MaxProgress = maxProgress;

			_saveItemCompleted = "TaskCompleted_" + eventName + ID.ToString();
			_saveItemProgress = "TaskProgress_" + eventName + ID.ToString();
			_saveItemPopupShown = "TaskPopup_" + eventName + ID.ToString();
			_completedSignal = completedSignal;
			VisibleTask = visibleTask;
			TierVisible = tierToMakeVisible;

			Completed = SaveManager.Instance.GetBool( _saveItemCompleted, false );
			CurrentProgress = SaveManager.Instance.GetInt( _saveItemProgress, 0 );
			PopupShown = SaveManager.Instance.GetBool( _saveItemPopupShown, false );
		}

		public int ID { get; private set; }
		public int MaxProgress { get; private set; }
		public int CurrentProgress { get; private set; }
		public bool PopupShown { get; set; }

		public bool Completed { get; private set; }
		public bool VisibleTask { get; private set; }
		public int TierVisible { get; private set; }
		public void SetVisibilityBasedOnTaskTier(int currentTier){
			if (TierVisible != -1) {
				VisibleTask = currentTier == TierVisible;
			}
		}


		public void SetSpecialEventListener( ISpecialEventListener specialEventListener ){
			_specialEventListener = specialEventListener;
		}

		/// <summary>
		/// Progress keeps growing past MaxProgress. The result is true only on the call that first
		/// completes the task: with max 5 and progress 4, a step of 3 gives 7 and true, and the
		/// next call returns false.
		/// </summary>
		public bool AddProgress( int step ) {
			bool completedBefore = false;
			CurrentProgress += step;
			if (!Completed && CurrentProgress >= MaxProgress) {
				Completed = true;
				SaveManager.Instance.SetBool( _saveItemCompleted, true, true );
				if( _completedSignal != null ){
					_completedSignal.Post( this );
				}

				completedBefore = true;
			}	
			SaveManager.Instance.SetInt(_saveItemProgress, CurrentProgress, true);
			if( _specialEventListener != null ){
				_specialEventListener.StateChanged( this );
			}

			return completedBefore;
		}

		/// <summary>
		/// Clears all three saved values but does not post the completion signal, so the next
		/// completion posts it again.
		/// </summary>
		public void ResetProgress( bool immediately ){
			CurrentProgress = 0;
			Completed = false;
			PopupShown = false;
			SaveManager.Instance.SetInt( _saveItemProgress, CurrentProgress, immediately );	
			SaveManager.Instance.SetBool( _saveItemCompleted, Completed, immediately );
			SaveManager.Instance.SetBool( _saveItemPopupShown, PopupShown, immediately );

			if( _specialEventListener != null ){
				_specialEventListener.StateChanged( this );
			}
		}

		public void OnPopupShown(){
			PopupShown = true;
			SaveManager.Instance.SetBool( _saveItemPopupShown, PopupShown, true );
		}


	}
}
