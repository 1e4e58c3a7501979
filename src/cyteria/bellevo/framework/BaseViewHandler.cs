/*
 * Drives a view's open and close on its prefab object and relays each phase to the owning
 * BaseView. Open and Close take one of three routes: an explicit animation parameter, the default
 * isHidden, Appear and Disappear bools when an enabled animator is present, or an immediate call
 * of the show or hide callbacks. Animation events reach OnAnimationEvent with 0 or 1 to mark
 * phases. The final disappear runs any pending close callback and then View.Destroy, which removes
 * the view from its manager.
 */
using System;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace cyteria.bellevo.framework {

    /// <summary>
    /// Defined BaseView animation class.
    /// </summary>
    public class BaseViewHandler : MonoBehaviour, ILoggable
    {
        #region member variables

        /// <summary>
        /// Filled lazily by the Animation property.
        /// </summary>
        private AnimationHandler _animationHandler;
        private IAudioPlayer _audioPoolSystem;

        private IViewManager _viewManager;
        private BaseView _view;
        /// <summary>
        /// Set by Close and cleared by Open, OnAppear and HandleDisappear. While it is set, further
        /// Close calls are ignored.
        /// </summary>
        protected bool _isClosing;

        /// <summary>
        /// When set, the open parameter replaces the default Appear and isHidden bools on open.
        /// </summary>
        private AnimationParameter _openAnimParam;

        private AnimationParameter _closeAnimParam;

        /// <summary>
        /// Action passed to Close(Action). It runs once in HandleDisappear and is then cleared.
        /// </summary>
        private Action _onDisappeared;

        #endregion

        #region properties

        /// <summary>
        /// Gets the view manager.
        /// </summary>
        /// <value>The view manager.</value>
        public IViewManager ViewManager
        {
            get { return _viewManager; }
        }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        /// <value>The view.</value>
        public BaseView View
        {
            get { return _view; }
            set { _view = value; }
        }

        public bool ViewIsClosing
        {
            get {return _isClosing;}
        }

        /// <summary>
        /// Gets the animation.
        /// </summary>
        /// <value>The animation.</value>
        public AnimationHandler Animation
        {
            get {
                if(_animationHandler == null)
                {
                    // A null result is not cached, so GetComponent is retried on each access while
                    // the component is absent.
                    _animationHandler = GetComponent<AnimationHandler>();
                }
                return _animationHandler;
            }
        }

        /// <summary>
        /// True after HandleAppear and false after HandleDisappear.
        /// </summary>
        public bool IsAppeared { get; private set; }

        #endregion

        #region methods

        [PseudoConstruct]
        public void BaseViewHandlerConstructor(IViewManager viewManager, IAudioPlayer audioPoolSystem)
        {
            // Supplied through the PseudoConstruct method rather than a constructor, since this is
            // a MonoBehaviour.
            _viewManager = viewManager;
            _audioPoolSystem = audioPoolSystem;
        }

        private bool HasAnimationParam(string name)
        {
            // Linear scan over the animator's parameters by name. This lets AnimationSetBool skip
            // names the controller does not define.
            for (int i = 0; i < Animation.Animation.parameterCount; ++i)
            {
                if (Animation.Animation.parameters[i].name.Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        private void AnimationSetBool(string name, bool value)
        {
            if (HasAnimationParam(name))
            {
                Animation.SetBool(name, value);
            }
        }

        /// <summary>
        /// Open this window.
        /// </summary>
        public virtual void Open()
        {
            // Clearing the flag lets a new Open proceed after an earlier close.
            _isClosing = false;
            StartAppearing();
        }

        protected void StartAppearing()
        {
            var animation = Animation;
            // A parameter whose ParamType is neither Int32 nor Boolean sets nothing, but Jump(0f)
            // still runs.
            if (animation != null && _openAnimParam != null)
            {
                animation.enabled = true;

                if (_openAnimParam.ParamType == typeof(System.Int32))
                {
                    animation.SetInteger(_openAnimParam.Name, _openAnimParam.IntValue);
                }
                else if (_openAnimParam.ParamType == typeof(System.Boolean))
                {
                    animation.SetBool(_openAnimParam.Name, _openAnimParam.BoolValue);
                }

                animation.Jump(0f);

            }
            else if (animation != null && animation.enabled)
            {
                // OnAnimationEvent reads isHidden, so false here sends later events to the show
                // side.
                AnimationSetBool("isHidden", false);
                AnimationSetBool("Appear", true);

                animation.Jump(0f);
            }
            else
            {
                // With no animator in use, View.OnShow and View.OnAppeared run inside this Open
                // call.
                OnShow();
                OnAppear();
            }
        }

        /// <summary>
        /// Close this window.
        /// </summary>
        public virtual void Close(Action action)
        {
            // Only the first Close's action is kept. Later calls during the same close are
            // dropped.
            if (_isClosing)
                return;

            // Stored before closing so that HandleDisappear can run it, even when the close
            // completes synchronously.
            _onDisappeared = action;
            Close();
        }

        public virtual void Close()
        {
            if (_isClosing)
                return;

            // Set before any animation starts, so a Close reached again during this one returns at
            // once.
            _isClosing = true;

            if (Animation != null && _closeAnimParam != null)
            {
                Animation.enabled = true;

                if (_closeAnimParam.ParamType == typeof(System.Int32))
                {
                    Animation.SetInteger(_closeAnimParam.Name, _closeAnimParam.IntValue);
                }
                else if (_closeAnimParam.ParamType == typeof(System.Boolean))
                {
                    Animation.SetBool(_closeAnimParam.Name, _closeAnimParam.BoolValue);
                }

                Animation.Jump(0f);

            }
            else if (Animation != null && Animation.enabled)
            {
                AnimationSetBool("isHidden", true);
                AnimationSetBool("Disappear", true);
                Animation.Jump(0f);
            }
            else
            {
                // Without animation, the whole close, including View.Destroy, happens within this
                // call.
                OnHide();
                OnDisappear();
            }
        }

        public virtual void OnBack()
        {
            if(View != null)
                View.OnBack();
        }

        public virtual void OnShow() {
            View.OnShow();
        }

        public virtual void OnAppear() {
            // The Appear bool is reset only if the controller defines it.
            _isClosing = false;
            if(Animation != null)
                AnimationSetBool("Appear", false);

            HandleAppear();
        }

        public virtual void OnAppearWithIntParam(string paramName)
        {
            // The int-parameter variant resets the named parameter to 0 and then finishes the same
            // way as OnAppear.
            if (Animation != null)
                Animation.SetInteger(paramName, 0);

            HandleAppear();
        }

        public virtual void OnAppearWithBoolParam(string paramName)
        {
            if (Animation != null)
                Animation.SetBool(paramName, false);

            HandleAppear();
        }
       
        public virtual void OnHide() {
            View.OnHide();
        }

        public virtual void OnDisappear() {
            if(Animation != null)
                AnimationSetBool("Disappear", false);

            HandleDisappear();
        }

        public virtual void OnDisappearWithIntParam(string paramName)
        {
            // Counterpart of OnAppearWithIntParam for the close side.
            Animation.SetInteger(paramName, 0);
            HandleDisappear();
        }

        public virtual void OnDisappearWithBoolParam(string paramName)
        {
            Animation.SetBool(paramName, false);
            HandleDisappear();
        }

        private void HandleAppear()
        {
            View.OnAppeared();
            IsAppeared = true;
        }

        private void HandleDisappear()
        {
            // Order matters here. The close callback runs while View is still set, and
            // View.Destroy comes last because it leads to Shutdown, which clears View and this
            // handler's link.
            View.OnDisappeared();
            IsAppeared = false;

            if (_onDisappeared != null)
            {
                _onDisappeared();
                _onDisappeared = null;
            }

            _isClosing = false;
            View.Destroy();
        }

        public virtual void OnAnimationEvent(float Value)
        {
            if (Animation != null && View != null)
            {
                // The float is compared exactly, so values other than 0 and 1 are ignored. At 0 a
                // hidden view finishes disappearing and a visible one starts showing. At 1 a
                // hidden view starts hiding and a visible one finishes appearing.
                if (Value == 0f) {
                    if (Animation.GetBool("isHidden"))
                    {
                        OnDisappear();
                    }
                    else
                    {
                        OnShow();
                    }
                } else if (Value == 1F) {
                    if (Animation.GetBool("isHidden"))
                    {
                        OnHide();
                    }
                    else
                    {
                        OnAppear();
                    }
                }
            }
        }

        public void PlaySound(string name)
        {
            // With no audio player, the sound is skipped and an error is logged if logging is
            // enabled.
            if(_audioPoolSystem != null)
            {
                _audioPoolSystem.PlaySound(name, false, false);
            }else if(this.IsLogEnabled())
            {
                this.LogError("Can't play sound: AudioSystem is not initialized!");
            }
        }

        public virtual void Deactivate()
        {
            if(Animation != null)
            {
                // Parameters are saved before the object goes inactive and restored only after it
                // is active again.
                Animation.SaveParams();
            }
            this.SetGameObjectActive(false);
        }

        public virtual void Activate()
        {
            this.SetGameObjectActive(true);
            if(Animation != null)
            {
                Animation.RestoreParams();
            }
        }

        public void SetOpenAnimParam(AnimationParameter animParam)
        {
            _openAnimParam = animParam;
        }

        public void SetCloseAnimParam(AnimationParameter animParam)
        {
            _closeAnimParam = animParam;
        }

        protected void MoveTextEndDelayed(InputField inputField) {
            StartCoroutine(MoveTextEndCoroutine(inputField));
        }

        IEnumerator MoveTextEndCoroutine(InputField inputField) {
            if(inputField != null) {
                try
                {
                    // Passing false moves the caret to the end without selecting. Exceptions are
                    // swallowed so a destroyed field does not break the coroutine.
                    inputField.MoveTextEnd(false);
                }
                catch (Exception)
                {
                    // the input field may already have been destroyed
                }
            }

            yield return null;
        }

        public virtual void RefreshView()
        {
            // Every link from View to the transform is checked before refreshing.
            if (View != null && View.PrefabObject != null && View.PrefabObject.gameObject != null && View.PrefabObject.gameObject.transform != null) {
                RefreshViewTransform (View.PrefabObject.gameObject.transform);
            }
        }

        protected void RefreshViewTransform(Transform transform)
        {
            if (transform != null && transform.gameObject != null)
            {
                // The active state is flipped and then set back, so the object ends up as it was.
                // An inactive object is briefly activated.
                bool activeNow = transform.gameObject.activeSelf;
                transform.SetGameObjectActive(!activeNow);
                transform.SetGameObjectActive(activeNow);
            }
        }
        #endregion
    }
}
