/*
 * Implements a button that runs its own selection-state machine, with a brand-dependent sprite
 * set. Pointer, select and submit handlers update the isPointerInside, isPointerDown and
 * hasSelection flags, then EvaluateAndTransitionToSelectionState derives Pressed, Highlighted or
 * Normal from them. InternalEvaluateAndTransitionToSelectionState swaps in Disabled when the
 * button is not interactable, and DoStateTransition applies the chosen state as a color fade, a
 * sprite swap or an animator trigger. Interactability comes from a Selectable component on the
 * same object combined with the result of the canvas-group walk.
 */
namespace Widgets {
    using Game;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [AddComponentMenu("UI/Branded Button", 30), ExecuteInEditMode, RequireComponent(typeof(RectTransform)), DisallowMultipleComponent, SelectionBase, RequireComponent(typeof(Navigator))]
    public class BrandedButton : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler {
        #region Serializables
        [SerializeField]
        private Graphic _targetGraphic;
        [SerializeField]
        private UnityEvent _onClick = new UnityEvent();
        [SerializeField]
        private TransitionMode _transition = TransitionMode.ColorTint;
        [SerializeField]
        private SpriteState _spriteStateRalrelia;
        [SerializeField]
        private SpriteState _spriteStateCalvirel;
        [SerializeField]
        private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField]
        private AnimationTriggers _animationTriggers = new AnimationTriggers();
        #endregion
        [SerializeField]
        private Brand _overridedBrand;
        [SerializeField]
        private bool _overrideBrand;
        /// <summary>
        /// Refilled by GetComponents at each level of the canvas-group walk, so no new list is made
        /// per level.
        /// </summary>
        private readonly List<CanvasGroup> _canvasGroupCache = new List<CanvasGroup>();
        /// <summary>
        /// Cached result of the last canvas-group walk; it is compared with the new result so the
        /// transition only reruns when it changes.
        /// </summary>
        private bool _groupsAllowInteraction = true;
        private SelectionState _currentSelectionState;
        public Brand OverridedBrand {
            get { return _overridedBrand; }
            set {
                // These setters only mark the target graphic's vertices dirty; they do not rerun
                // the state transition, so a swapped sprite stays as it is until the next
                // transition.
                if (SetPropertyUtility.SetStruct(ref _overridedBrand, value))
                    SetVerticesDirty();
            }
        }
        public bool OverrideBrand {
            get { return _overrideBrand; }
            set {
                if (SetPropertyUtility.SetStruct(ref _overrideBrand, value))
                    SetVerticesDirty();
            }
        }
        public bool IsRalrelia {
            // Without an override the brand is always Calvirel, so Ralrelia sprites are used only
            // when the override is on and set to Ralrelia.
            get { return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Ralrelia; }
        }
        public bool IsCalvirel {
            get { return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Calvirel; }
        }
        public SpriteState SpriteStateRalrelia {
            get { return _spriteStateRalrelia; }
            set {
                if (SetPropertyUtility.SetStruct(ref _spriteStateRalrelia, value))
                    SetVerticesDirty();
            }
        }
        public SpriteState SpriteStateCalvirel {
            get { return _spriteStateCalvirel; }
            set {
                if (SetPropertyUtility.SetStruct(ref _spriteStateCalvirel, value))
                    SetVerticesDirty();
            }
        }
        protected SelectionState currentSelectionState {
            get { return _currentSelectionState; }
        }
        #region SerializableProperties
        public TransitionMode Transition {
            get { return _transition; }
            set {
                if (SetPropertyUtility.SetStruct(ref _transition, value))
                    OnSetProperty();
            }
        }
        public ColorBlock Colors {
            get { return _colors; }
            set {
                if (SetPropertyUtility.SetStruct(ref _colors, value))
                    OnSetProperty();
            }
        }
        public AnimationTriggers AnimationTriggers {
            get { return _animationTriggers; }
            set {
                if (SetPropertyUtility.SetClass(ref _animationTriggers, value))
                    OnSetProperty();
            }
        }
        public Graphic TargetGraphic {
            get { return _targetGraphic; }
            set {
                if (SetPropertyUtility.SetClass(ref _targetGraphic, value))
                    OnSetProperty();
            }
        }
        public bool Interactable {
            // The flag lives on a separate Selectable component found on the same GameObject.
            get { return selectable.interactable; }
            set {
                // Nothing happens unless a Selectable exists and the value actually changes.
                Selectable selectable = this.selectable;
                if (selectable != null && selectable.interactable != value) {
                    selectable.interactable = value;
                    OnSetProperty();
                }
            }
        }
        #endregion
        #region UnityEvents
        public UnityEvent OnClick {
            get { return _onClick; }
            set { _onClick = value; }
        }
        public Image Image {
            get { return _targetGraphic as UnityEngine.UI.Image; }
            set { _targetGraphic = value; }
        }
        public BrandedImage BrandedImage {
            get { return _targetGraphic as BrandedImage; }
            set { _targetGraphic = value; }
        }
        public Animator Animator {
            get { return GetComponent<Animator>(); }
        }
        #endregion
        private bool isPointerInside { get; set; }
        private bool isPointerDown { get; set; }
        private bool hasSelection { get; set; }
        private Selectable selectable {
            get { return GetComponent<Selectable>(); }
        }
        private SpriteState SpriteState {
            get { 
                if (IsRalrelia)
                    return SpriteStateRalrelia;
                if (IsCalvirel)
                    return SpriteStateCalvirel;
                // A brand that is neither Ralrelia nor Calvirel gets an empty state, so every swap
                // sprite is null.
                return new SpriteState();
            }
        }
        /// <summary>
        /// This returns false, so OnSetProperty always takes its else branch and fades over
        /// fadeDuration instead of switching instantly.
        /// </summary>
        private bool isApplicationPlaying {
            get {
               return false;
            }
        }
        protected override void Awake() {
            // Falls back to a Graphic on the same GameObject when none was assigned.
            if (_targetGraphic == null)
                _targetGraphic = GetComponent<Graphic>();
        }
        protected override void OnCanvasGroupChanged() {
            // Figure out if parent groups allow interaction
            // If no interaction is alloweed then we need to not allow it.
            // Walk up the hierarchy collecting the canvas groups that are on the way.
            // if all allow interaction then we are actually interactable 
            // Otherwise it is false.

            bool groupAllowInteraction = true;
            Transform t = transform;
            bool stopWalk = false;
            while (t != null) {
                // A group with interactable off decides the result at once; a group with
                // ignoreParentGroups ends the walk after its own check, so groups above it are
                // never read.
                t.GetComponents(_canvasGroupCache);
                for (var i = 0; i < _canvasGroupCache.Count; i++) {
                    if (_canvasGroupCache[i].interactable == false) {
                        groupAllowInteraction = false;
                        break;
                    }
                    if (_canvasGroupCache[i].ignoreParentGroups) {
                        stopWalk = true;
                        break;
                    }
                }
                if (stopWalk)
                    break;
                t = t.parent;
            }
            if (groupAllowInteraction != _groupsAllowInteraction) {
                _groupsAllowInteraction = groupAllowInteraction;
                OnSetProperty();
            }
        }
        public virtual bool IsInteractable() {
            return _groupsAllowInteraction && Interactable;
        }
        protected override void OnDidApplyAnimationProperties() {
            OnSetProperty();
        }
        void SetVerticesDirty() {
            if (TargetGraphic != null)
                TargetGraphic.SetVerticesDirty();
        }
        protected override void OnEnable() {
            base.OnEnable();
            // Highlighted is restored only if hasSelection is still set; the transition is instant
            // so the button does not fade in on enable.
            SelectionState state = SelectionState.Normal;

            if (hasSelection)
                state = SelectionState.Highlighted;

            _currentSelectionState = state;
            InternalEvaluateAndTransitionToSelectionState(true);
        }
        protected override void OnDisable() {
            // The state is cleared before the base call runs.
            InstantClearState();
            base.OnDisable();
        }
        void OnSetProperty() {
            if (isApplicationPlaying) {
                InternalEvaluateAndTransitionToSelectionState(true);
            } else {
                InternalEvaluateAndTransitionToSelectionState(false); // This can be called when not in play mode too
            }
        }
        /// <summary>
        /// Clear any internal state from the Button (used when disabling).
        /// </summary>
        protected virtual void InstantClearState() {
            // Resets all input flags and puts the graphic back in its resting look: an instant
            // tint to white, the override sprite cleared, or the normal trigger fired.
            string triggerName = _animationTriggers.normalTrigger;

            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;

            switch (_transition) {
            case TransitionMode.ColorTint:
                StartColorTween(Color.white, true);
                break;
            case TransitionMode.SpriteSwap:
                DoSpriteSwap(null);
                break;
            case TransitionMode.Animation:
                TriggerAnimation(triggerName);
                break;
            }
        }
        /// <summary>
        /// Transition the Selectable to the entered state.
        /// </summary>
        /// <param name="state">State to transition to</param>
        /// <param name="instant">Should the transition occur instantly.</param>
        protected virtual void DoStateTransition(SelectionState state, bool instant) {
            // The state is first mapped to a color, sprite and trigger, then only the one that
            // matches _transition is applied. Normal uses a null sprite, which removes the
            // override so the graphic's own sprite shows. Nothing is applied while the GameObject
            // is inactive in the hierarchy.
            Color color;
            Sprite sprite;
            string triggerName;

            switch (state) {
                case SelectionState.Normal:
                    color = _colors.normalColor;
                    sprite = null;
                    triggerName = _animationTriggers.normalTrigger;
                    break;
                case SelectionState.Highlighted:
                    color = _colors.highlightedColor;
                    sprite = SpriteState.highlightedSprite;
                    triggerName = _animationTriggers.highlightedTrigger;
                    break;
                case SelectionState.Pressed:
                    color = _colors.pressedColor;
                    sprite = SpriteState.pressedSprite;
                    triggerName = _animationTriggers.pressedTrigger;
                    break;
                case SelectionState.Disabled:
                    color = _colors.disabledColor;
                    sprite = SpriteState.disabledSprite;
                    triggerName = _animationTriggers.disabledTrigger;
                    break;
                default:
                    color = Color.black;
                    sprite = null;
                    triggerName = string.Empty;
                    break;
            }
            if (!gameObject.activeInHierarchy)
                return;
            switch (_transition) {
                case TransitionMode.ColorTint:
                    // The multiplier scales all four channels, alpha included: a normalColor of
                    // (0.5, 0.5, 0.5, 1) with colorMultiplier 2 gives (1, 1, 1, 2).
                    StartColorTween(color * _colors.colorMultiplier, instant);
                    break;
                case TransitionMode.SpriteSwap:
                    DoSpriteSwap(sprite);
                    break;
                case TransitionMode.Animation:
                    TriggerAnimation(triggerName);
                    break;
            }
        }

        void StartColorTween(Color targetColor, bool instant) {
            if (_targetGraphic == null)
                return;
            // With instant the duration is 0; the fade ignores time scale and includes alpha.
            _targetGraphic.CrossFadeColor(targetColor, instant ? 0f : _colors.fadeDuration, true, true);
        }
        void DoSpriteSwap(Sprite newSprite) {
            // Both checks cast the same _targetGraphic, and each applies only when it is of that
            // type.
            if (Image != null)
                Image.overrideSprite = newSprite;
            if (BrandedImage != null)
                BrandedImage.Sprite = newSprite;
        }
        void TriggerAnimation(string triggername) {
            // Returns without doing anything when there is no usable animator or the trigger name
            // is empty, as it is for the default state.
            if (Animator == null || !Animator.enabled || Animator.runtimeAnimatorController == null || string.IsNullOrEmpty(triggername))
                return;
            
            // All four triggers are cleared first so a trigger set earlier and not yet used cannot
            // fire after the new one.
            Animator.ResetTrigger(_animationTriggers.normalTrigger);
            Animator.ResetTrigger(_animationTriggers.pressedTrigger);
            Animator.ResetTrigger(_animationTriggers.highlightedTrigger);
            Animator.ResetTrigger(_animationTriggers.disabledTrigger);
            Animator.SetTrigger(triggername);
        }
        /// <summary>
        /// Is the object currently highlighted.
        /// </summary>
        protected bool IsHighlighted(BaseEventData eventData) {
            // Never true while pressed. Selection alone highlights. For pointer events the pointer
            // adds highlight when it is held down and dragged outside while this object is the
            // press target, or when it is inside, not held down, and the press target is either
            // nothing or this object. Other events use isPointerInside alone.
            bool result = false;
            if (IsActive() && !IsPressed()) {
                result = hasSelection;
                var pointerData = eventData as PointerEventData;
                if (pointerData != null)
                    result |= isPointerDown && !isPointerInside && pointerData.pointerPress == gameObject || !isPointerDown && isPointerInside && pointerData.pointerPress == null || !isPointerDown && isPointerInside && pointerData.pointerPress == gameObject;
                else
                    result |= isPointerInside;
            }
            return result;
        }
        /// <summary>
        /// Is the object currently pressed.
        /// </summary>
        protected bool IsPressed() {
            // Pressed needs both flags: holding the button and dragging outside drops to
            // Highlighted instead.
            return IsActive() && (isPointerInside && isPointerDown);
        }
        /// <summary>
        /// Update the current selection state of the Selectable.
        /// This will internally evaluate which state the Selectable should be in and transition to that state if it is different from the current state.
        /// </summary>
        protected void UpdateSelectionState(BaseEventData eventData) {
            // Checked in priority order Pressed, Highlighted, Normal; Disabled is never stored
            // here but applied later in InternalEvaluateAndTransitionToSelectionState.
            if (IsPressed())
                _currentSelectionState = SelectionState.Pressed;
            else if (IsHighlighted(eventData))
                _currentSelectionState = SelectionState.Highlighted;
            else
                _currentSelectionState = SelectionState.Normal;
        }
        /// <summary>
        /// Evaluate the state from UpdateSelectionState and Start the proper Color Tint or Sprite Swap transition.
        /// </summary>
        void EvaluateAndTransitionToSelectionState(BaseEventData eventData) {
            // Skipped entirely while inactive, so the flags still change but no visual transition
            // runs.
            if (!IsActive())
                return;
            UpdateSelectionState(eventData);
            InternalEvaluateAndTransitionToSelectionState(false);
        }
        void InternalEvaluateAndTransitionToSelectionState(bool instant) {
            var state = _currentSelectionState;
            // The stored state is kept, so the button goes back to it when it becomes interactable
            // again.
            if (IsActive() && !IsInteractable()) {
                state = SelectionState.Disabled;
            }
            DoStateTransition(state, instant);
        }
        #region IPointerXXXHandlers
        public virtual void OnPointerDown(PointerEventData eventData) {
            // Down, up and click react to the left button only; enter and exit react to any
            // pointer.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            isPointerDown = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            isPointerDown = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        public virtual void OnPointerExit(PointerEventData eventData) {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        #endregion
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            Press();
        }
        public virtual void OnSelect(BaseEventData eventData) {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        public virtual void OnDeselect(BaseEventData eventData) {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }
        /// <summary>
        /// Select this Selectable.
        /// </summary>
        public virtual void Select() {
            // Avoids a nested SetSelectedGameObject call while the event system is already
            // changing selection.
            if (EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        void Press() {
            // onClick runs only while the button is active and interactable.
            if (!IsActive() || !IsInteractable())
                return;
            _onClick.Invoke();
        }
        public virtual void OnSubmit(BaseEventData eventData) {
            Press();

            // if we get set disabled during the press
            // don't run the coroutine.
            if (!IsActive() || !IsInteractable())
                return;

            // Keyboard or gamepad submit has no pointer-up, so Pressed is shown and the coroutine
            // returns to the stored state afterwards.
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(OnFinishSubmit());
        }
        IEnumerator OnFinishSubmit() {
            // Waits in unscaled time, so it still ends with timeScale at 0; a fadeDuration of 0.1
            // at about 0.016 s per frame lasts about 7 frames.
            float fadeTime = Colors.fadeDuration;
            float elapsedTime = 0f;
            while (elapsedTime < fadeTime) {
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }
            DoStateTransition(currentSelectionState, false);
        }
        void SetSprite(Sprite sprite) {
        }
        public void SetNormalSprite() {
            SetSprite(null);
        }
        public void SetHighlightedSprite() {
            SetSprite(SpriteState.highlightedSprite);
        }
        public void SetPressedSprite() {
            SetSprite(SpriteState.pressedSprite);
        }
        public void SetDisabledSprite() {
            SetSprite(SpriteState.disabledSprite);
        }
        #region Sub-Types
        public enum TransitionMode {
            /// <summary>
            /// None leaves the graphic untouched in every transition.
            /// </summary>
            None,
            ColorTint,
            SpriteSwap,
            Animation,
        }
        // Selection state of the button.
        protected enum SelectionState {
            Normal,
            Highlighted,
            Pressed,
            Disabled,
        }
        #endregion
    }
}
