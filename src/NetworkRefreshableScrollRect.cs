using System;
using UnityEngine;
using UnityEngine.Events;
using Engine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game;
using Game.Extensions;
using DG.Tweening;
using cyteria.bellevo.framework;
using Network;

/// <summary>
/// Use this instead of <see cref="ScrollRect"/> to enable pull-down to refresh for a scroll pool.
/// </summary>
public class NetworkRefreshableScrollRect : ShieldedScrollRect, ILoggable
{
	public interface ILabelsOffsetObserver
	{
		void SetOffset (bool value);
	}

	public delegate bool CheckDelegate ();

	public delegate DateTime GetDateDelegate ();

	/// <summary>
	/// The condition which should be true if content refreshing should happen during the creation of <see cref="NetworkRefreshableScrollRect"/>.
	/// </summary>
	public bool CheckConditionOnTheStart { get; set; }

	/// <summary>
	/// Gets or sets the content vertical (top) shift. Can be changed only if content does not have <see cref="VerticalLayoutGroup"/> with <see cref="VerticalLayoutGroup.padding"/> componenet.
	/// Else, <see cref="VerticalLayoutGroup.padding"/>.top must be changed for that.
	/// </summary>
	public int ContentVerticalShift {
		// A VerticalLayoutGroup on the content takes priority. When one exists, the serialized
		// _contentVerticalShift field is neither read nor written.
		get { 
			VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup> ();
			if (layout != null) {
				return layout.padding.top;
			}
			return _contentVerticalShift;
		}
		set {
			VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup> ();
			if (layout != null) {
				layout.padding.top = value;
			} else {
				_contentVerticalShift = value;		
			}
		}
	}

	/// <summary>
	/// Sets the content height.
	/// </summary>
	public float ContentHeight{ 
		get { 
			return content.rect.height;
		}
		set {
			// The width delta is set to zero, which makes the content match the anchored width.
			// The scrollbar is only ever turned on here, once the content grows taller than the
			// viewport, and it is never hidden again.
			content.sizeDelta = new Vector2 (0f, value);
			if (verticalScrollbar != null) {
				if (!verticalScrollbar.gameObject.activeSelf) {
					if (content.rect.height > (transform as RectTransform).rect.height) {
						verticalScrollbar.gameObject.SetActive (true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets the provider of <see cref="DateTime"/> of the last refresh. If it`s <c>NULL</c>, then timestamp of the last local refresh is used.
	/// </summary>
	public GetDateDelegate LastUpdateTimeProvider { get; set; }

	private States _state;

	private bool _isConnectedToNetwork;

	private CheckDelegate _ShouldBeRefreshingCondition;
	/// <summary>
	/// Condition of refreshing started. For example, if returns "true", then refreshing labels will be shown.
	/// </summary>
	public CheckDelegate ShouldBeRefreshingCondition {
		get { return _ShouldBeRefreshingCondition; }
		set { _ShouldBeRefreshingCondition = value; }
	}

	/// <summary>
	/// Whether the scrolling is performing (including the inertia motion).
	/// Is set to <c>TRUE</c> in OnBeginDrag, <c>FALSE</c> once the scroll position has stopped changing noticeably.
	/// </summary>
	public bool IsScrollingPerformed { get; private set; }

	private bool _theFirstRefreshPerformed = false;

	private bool _forceShowRefreshing = false;

	private bool _releaseInitiadedByUser = false;

	/// <summary>
	/// Interface to handle scroll rect labels offset by observer either
	/// </summary>	
	public ILabelsOffsetObserver OffsetObserver  = null;

	private Vector2 _desiredContentPosition;

	private float _desiredReachTime;

	private float _currentReachTime;

	private const float NETWORK_CHECK_INTERVAL = 1f;

	private bool _needRecalculateTexts = false;

	/// <summary>
	/// Current state of scroll rect
	/// </summary>
	public States State
	{
		// Setting the same state again does nothing, so labels and the observer are touched only
		// on real transitions.
		get { return _state; }
		set { 	
			if (_state != value) {
				switch (value) {
				case States.Disabled:
					SetLabelActive (LabelID.PullDown, false);
					SetLabelActive (LabelID.Refresh, false);
					SetLabelActive (LabelID.Release, false);
					SetLabelActive (LabelID.LastUpdate, false);
					if (OffsetObserver != null) {
						OffsetObserver.SetOffset (false);
					}	
					break;
				case States.PullDown:
					// The pull hint shows only before the first completed refresh or while
					// onboarding is unfinished, and only when the device is online.
					bool condition_pull = (!_theFirstRefreshPerformed || !OnboardingManager.Instance.IsOnboardingDone) && _isConnectedToNetwork;
					SetLabelActive (LabelID.PullDown, condition_pull);
					SetLabelActive (LabelID.Refresh, false);
					SetLabelActive (LabelID.Release, false);
					SetLabelActive (LabelID.LastUpdate, false);	
					if (OffsetObserver != null) {
						OffsetObserver.SetOffset (condition_pull);
					}				
					_releaseInitiadedByUser = false;
					_needRecalculateTexts = true;
					break;
				case States.Release:
					SetLabelActive (LabelID.PullDown, false);
					SetLabelActive (LabelID.Refresh, false);
					SetLabelActive (LabelID.Release, true);
					SetLabelActive (LabelID.LastUpdate, true);	
					if (OffsetObserver != null) {
						OffsetObserver.SetOffset (true);
					}				
					break;
				case States.Refreshing:
					// The refreshing and last-update labels show only when the refresh was forced,
					// started by a user release, is the first one, or happens during onboarding.
					// Background refreshes stay silent.
					bool condition= _forceShowRefreshing || _releaseInitiadedByUser || !_theFirstRefreshPerformed || !OnboardingManager.Instance.IsOnboardingDone;
					SetLabelActive (LabelID.PullDown, false);
					SetLabelActive (LabelID.Refresh, condition);
					SetLabelActive (LabelID.Release, false);
					SetLabelActive (LabelID.LastUpdate, condition);		
					if (OffsetObserver != null) {
						OffsetObserver.SetOffset (condition);
					}			
					SetLastUpdateLabelText ();
					_needRecalculateTexts = true;
					break;
				}
			
				// The state is stored after the labels are switched. While a case runs, _state
				// still holds the previous value.
				_state = value;
			}
		}
	}

	#region Label export data
	///<summary>
	/// Let`s enumerate all labels
	/// </summary>
	public enum LabelID
	{
		PullDown,
		Release,
		Refresh,
		LastUpdate
	}

	public enum States
	{
		Disabled,
		PullDown,
		Release,
		Refreshing
	}

	/// <summary>
	/// Labels with all hints
	/// </summary>
	[SerializeField]
	public
	Transform RefreshLabel;
	public Transform PullDownLabel;
	public Transform ReleaseLabel;
	public Transform LastUpdateLabel;

	[SerializeField]
	private int _contentVerticalShift = 45;

	/// <summary>
	/// Threshold on which Release label and refresh should be showed.
	/// </summary>
	[SerializeField]
	private float _refreshThreshold = 100f;

	/// <summary>
	/// Gets the label by ID.
	/// </summary>
	/// <returns>The label.</returns>
	/// <param name="labelID">Label identifier.</param>
	public Transform GetLabel (LabelID labelID)
	{
		switch (labelID) 
		{
		case LabelID.PullDown:
			return PullDownLabel;
		case LabelID.Release:
			return ReleaseLabel;
		case LabelID.Refresh:
			return RefreshLabel;
		case LabelID.LastUpdate:
			return LastUpdateLabel;
		default:
			return null;
		}
	}

	#endregion

	/// <summary>
	/// Action called when pull-down is reached.
	/// </summary>
	public System.Action RefreshAction;

	private System.Action _onAutoscrollFinished;

	private int _prevScrollingPosition;

	private float _scrollCheckTime = 0f;
	private const float SCROLL_CHECK_TIME = 0.25f;

	protected override void Start ()
	{
		base.Start ();
		_isConnectedToNetwork = NetworkState.IsConnectedToNetwork ();
		_nextCheckTime = Time.time + NETWORK_CHECK_INTERVAL;
		if (UISignals.Instance != null) {
			UISignals signals = UISignals.Instance;
			signals.NimbleLoginToFacebookStarted.AddListener (OnNimbleLoginToFacebookStarted);	
			signals.MayhemLoginToFacebookFailed.AddListener (OnMayhemLoginToFacebookFailed);	
			signals.OnlineMatchesStartedToReload.AddListener (OnOnlineMatchesStartedToReload);	
			signals.RefreshCompleted.AddListener (OnRefreshCompleted);	
			signals.NimbleLoginToFacebookFailed.AddListener (OnNimbleLoginToFacebookFailed);	
		}

		GlobalContext globalContext = GlobalContext.Get ();
		INimbleManager nimble_manager = null;
		if (globalContext != null) {
			nimble_manager = globalContext.GetInstance<INimbleManager> ();
		}
		if (CheckConditionOnTheStart && OnboardingManager.Instance != null && OnboardingManager.Instance.IsOnboardingDone 
			&& nimble_manager != null && nimble_manager.IsNimbleInFacebookLoginProcess) {
			OnNimbleLoginToFacebookStarted ();			   
		}

		if (!_isConnectedToNetwork) {
			SetLabelActive (LabelID.PullDown, false);
		}

		GameSignals.Instance.LanguageSelected.AddListener (OnLanguageSelected);
	}

	protected override void OnDestroy() 
	{
		GameSignals.Instance.LanguageSelected.RemoveListener (OnLanguageSelected);

		if (UISignals.Instance != null) {
			UISignals signals = UISignals.Instance;
			signals.NimbleLoginToFacebookStarted.RemoveListener (OnNimbleLoginToFacebookStarted);	
			signals.MayhemLoginToFacebookFailed.RemoveListener (OnMayhemLoginToFacebookFailed);	
			signals.OnlineMatchesStartedToReload.RemoveListener (OnOnlineMatchesStartedToReload);	
			signals.NimbleLoginToFacebookFailed.RemoveListener (OnNimbleLoginToFacebookFailed);	
			signals.RefreshCompleted.RemoveListener (OnRefreshCompleted);	
		}

		base.OnDestroy();
	}

	private void OnLanguageSelected(LangID obj)
	{
		SetLastUpdateLabelText (true);
	}

	private void OnNimbleLoginToFacebookStarted() 
	{
		// A login that starts while idle forces the refreshing labels to show. The first-refresh
		// flag is cleared so that the hint conditions treat this like a first refresh.
		if (_state == States.Disabled || _state == States.PullDown) {
			_theFirstRefreshPerformed = false;
			_forceShowRefreshing = true;
			State = States.Refreshing;
		} else if (_state == States.Refreshing) {
			_forceShowRefreshing = true;
		}
	}

	private void OnMayhemLoginToFacebookFailed()
	{
		_forceShowRefreshing = false;
	}

	private void OnRefreshCompleted()
	{
		_forceShowRefreshing = false;
	}

	private void OnOnlineMatchesStartedToReload()
	{
		_forceShowRefreshing = false;
	}

	private void OnNimbleLoginToFacebookFailed()
	{
		_forceShowRefreshing = false;
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		if (UISignals.Instance != null) {
			UISignals.Instance.TutorialBackToMainMenu.AddListener (OnTutorialRstarted);
		}
	}

	protected override void OnDisable ()
	{
		if (UISignals.Instance != null) {
			UISignals.Instance.TutorialBackToMainMenu.RemoveListener (OnTutorialRstarted);
		}
		base.OnDisable ();
	}

	private void OnTutorialRstarted()
	{
		if (OnboardingManager.Instance.IsOnboardingRestarted && _state == States.PullDown) {
			_theFirstRefreshPerformed = false;
			// The state passes through Disabled so that the PullDown case runs again. A direct
			// assignment to the same value would be ignored.
			State = States.Disabled;
			State = States.PullDown;
		}
	}

	/// <summary>
	/// Next time do display any stuff
	/// </summary>
	private float _nextCheckTime;

	private bool _networkConnectionChanged = true;

	private void Update()
	{
		// we don`t even need to check if there are no states to change
		if (Math.Abs (_nextCheckTime) < 0.01f) {
			return;
		}
		if (_nextCheckTime < Time.time) {
			if (_needRecalculateTexts) {
				LocalizableText.RecalculateTexts (gameObject);
				_needRecalculateTexts = false;
			}
			_nextCheckTime = Time.time + NETWORK_CHECK_INTERVAL;
			bool connection = NetworkState.IsConnectedToNetwork ();
			if (_isConnectedToNetwork != connection) {
				_networkConnectionChanged = true;
				_isConnectedToNetwork = connection;
			}
			// _networkConnectionChanged starts out true. Because of this, the first check always
			// moves the state to PullDown or Disabled according to the current connection.
			if (_networkConnectionChanged) {
				if (_isConnectedToNetwork) {
					State = States.PullDown;
				} else {
					State = States.Disabled;
				}
				_networkConnectionChanged = false;
			}

			// do not refresh during network checks	
			if (_isConnectedToNetwork) {
				// A refresh finishes when neither the forced flag nor the external condition holds
				// any more. The first-refresh flag is only latched after onboarding, so the pull
				// hint keeps showing during onboarding.
				if (_state == States.Refreshing && !ShouldBeRefreshing ()) {
					if (OnboardingManager.Instance.IsOnboardingDone) {
						_theFirstRefreshPerformed = true;
					}
					SetLastUpdateLabelText ();
					State = States.PullDown;
				}
				if (_state == States.PullDown && ShouldBeRefreshing ()) {
					State = States.Refreshing;
				}
			}
			// The speed-up signal is sent only while the refreshing hint is actually visible, not
			// on every silent refresh.
			if (_state == States.Refreshing && RefreshLabel.gameObject.activeSelf) {
				ActivityManager.SpeedupSignal.Send ();
			}

		}

		if (IsScrollingPerformed) {
			// The position is scaled to an integer in ten-thousandths. For example, 0.8734 becomes
			// 8734. A change of fewer than 5 units (0.0005) within 0.25 s counts as the inertia
			// having stopped.
			int current = (int)(normalizedPosition.y * 10000);
			_scrollCheckTime -= Time.deltaTime;
			if (_scrollCheckTime <= 0) {
				if (Math.Abs (current - _prevScrollingPosition) < 5) {
					IsScrollingPerformed = false;
				} else {
					_prevScrollingPosition = current;
					_scrollCheckTime = SCROLL_CHECK_TIME;
				}
			}
		}		
		// Autoscroll runs while a reach time is set and one extra frame past it. When SmoothDamp
		// is given _currentReachTime as its delta, it moves the content further along each frame.
		// The last pass lands on the target, and then CancelAutoscroll clears the state and fires
		// the finished callback.
		if (_desiredReachTime > 0 && _currentReachTime <= _desiredReachTime + Time.deltaTime) {
			_currentReachTime += Time.deltaTime;

			var position = content.anchoredPosition;
			for (int i = 0; i < 2; ++i) {
				// The speed is reset to zero for each axis on every frame. Because of this,
				// SmoothDamp carries no velocity from one frame to the next, and its progress
				// comes only from the growing elapsed time.
				float currentSpeed = 0;
				if (!Mathf.Approximately (position[i], _desiredContentPosition[i])) {
					position[i] = Mathf.SmoothDamp (position[i], _desiredContentPosition[i], ref currentSpeed, _desiredReachTime, float.PositiveInfinity, _currentReachTime);
				}
			}

			SetContentAnchoredPosition (position);
			if (_currentReachTime > _desiredReachTime + Time.deltaTime) {
				CancelAutoscroll();
			}
		}
	}

	public override void OnBeginDrag (PointerEventData eventData)
	{
		// Any new drag cancels a running autoscroll, and the finished callback fires.
		CancelAutoscroll();
		IsScrollingPerformed = true;
		_scrollCheckTime = SCROLL_CHECK_TIME;
		_prevScrollingPosition = (int)(normalizedPosition.y * 10000);
		base.OnBeginDrag (eventData);
	}

	public override void OnDrag (PointerEventData eventData)
	{
		base.OnDrag (eventData);
		// do not show refreshing on disabled/refreshing
		if (_state == States.Disabled || (_state == States.Refreshing && !_forceShowRefreshing) || !_isConnectedToNetwork) {
			return;
		}
		float shift = GetContentShift ();

		//if it`s more than threeshold - Release, else - Pull Down
		if (shift >= _refreshThreshold) {
			if (_state != States.Refreshing || _forceShowRefreshing) {
				State = States.Release;
				if (OnboardingManager.Instance.IsOnboardingDone) {
					_theFirstRefreshPerformed = true;
					_forceShowRefreshing = false;
				}
				_releaseInitiadedByUser = true;
			} 
		} else if (shift < _refreshThreshold && _state != States.Refreshing) {
			State = States.PullDown;
		}
	}

	public override void OnEndDrag (PointerEventData eventData)
	{
		base.OnEndDrag (eventData);
		
		// do not show refreshing on disabled/refreshing
		if (_state == States.Disabled || (_state == States.Refreshing && !_forceShowRefreshing) || !_isConnectedToNetwork || (ShouldBeRefreshingCondition != null && ShouldBeRefreshingCondition()))
		{
			if (_state == States.Release) {
				State = States.Refreshing;
			}
			return;
		}

		float shift = GetContentShift ();
		
		//if it`s more than threeshold - Release, else - Pull Down
		if (shift > _refreshThreshold) {
			if (RefreshAction != null) {
				RefreshAction ();
			}
			if (OnboardingManager.Instance.IsOnboardingDone) {
				_theFirstRefreshPerformed = true;
				_forceShowRefreshing = false;
			}
			State = States.Refreshing;
		} else if (shift < _refreshThreshold && _state != States.Refreshing) {
			State = States.PullDown;
		}
	}

	private bool ShouldBeRefreshing()
	{
		if (ShouldBeRefreshingCondition != null) {
			return _forceShowRefreshing || ShouldBeRefreshingCondition ();
		}
		return _forceShowRefreshing;
	}

	/// <summary>
	/// Gets the content shift, i.e. how much does content is shifted?
	/// </summary>
	/// <returns>The content shift.</returns>
	public float GetContentShift ()
	{
		// This is the distance the content's top edge has been pulled below the viewport top. With
		// anchorMax.y equal to 1 it is simply -offsetMax.y, so pulling down 120 units gives 120.
		return (transform as RectTransform).rect.height * (content.anchorMax.y - 1) - content.offsetMax.y;
	}

	/// <summary>
	/// Performs the autoscroll to the topmost position (in fact, just some anchored position).
	/// </summary>
	public void PerformAutoscrollToPosition (Vector2 position, float time)
	{
		_desiredContentPosition = position;
		_desiredReachTime = time;
		_currentReachTime = 0;
	}

	public void PerformAutoscrollToPositionY (float y, float time)
	{
		PerformAutoscrollToPosition (new Vector2 (content.anchoredPosition.x, y), time);
	}

	public void CancelAutoscroll()
	{
		_currentReachTime = 0;
		_desiredReachTime = 0;
		if (_onAutoscrollFinished != null) {
			_onAutoscrollFinished();
		}
	}

	/// <summary>
	/// Forcely stops the all scrolling inertia
	/// </summary>
	public void StopAllScrolling() 
	{
		IsScrollingPerformed = false;
		_scrollCheckTime = 0;
		CancelAutoscroll();
	}

	#region Labels' logic
	private void SetLabelActive (LabelID labelID, bool active)
	{
		Transform labelTransform = GetLabel (labelID);
		if (labelTransform != null) {
			labelTransform.gameObject.SetActive (active);
		}
	}

	/// <summary>
	/// Sets the last update label text.
	/// </summary>
	private void SetLastUpdateLabelText(bool force = false)
	{
		if (LastUpdateTimeProvider != null) {
			DateTime dateTime = LastUpdateTimeProvider ();
			// DateTime.MinValue from the provider means that no date is known, so the local
			// current time is shown instead.
			if (!dateTime.Equals (DateTime.MinValue)) {
				SetLastUpdateLabelText (dateTime, force);
				return;
			}
		}
		SetLastUpdateLabelText (DateTime.Now, force);
	}

	/// <summary>
	/// Sets the last update label.
	/// </summary>
	/// <param name="dateTime">Date time.</param>
	public void SetLastUpdateLabelText(DateTime dateTime, bool force = false)
	{
		Transform labelTransform = GetLabel (LabelID.LastUpdate);
		if (labelTransform != null) {
			// The text is updated only while the label is visible, unless forced. A language
			// change forces the update so that hidden labels are relocalized too.
			if (labelTransform.gameObject.activeSelf || force) {
				labelTransform.GetComponent<Text> ().text = Utils.CultureUtils.GetLocalizedDateString (dateTime, true);
			}
		}
	}

	/// <summary>
	/// Sets the autoscroll finished callback.
	/// </summary>
	public void SetAutoscrollFinishedCallback(Action action)
	{
		_onAutoscrollFinished = action;
	}
	#endregion
}
