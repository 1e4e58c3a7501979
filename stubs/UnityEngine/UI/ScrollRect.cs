// Stand-in for the Unity engine (host program): UnityEngine.UI.ScrollRect — scroll settings and normalized positions as data, drag callbacks for subclasses.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The normalized position is stored, not derived from the content's bounds (there is no
    /// layout); it starts at the top left (0, 1) and a change fires onValueChanged. Drags only
    /// track whether one is in progress; the content moves only through
    /// SetContentAnchoredPosition or the game's own code.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0, 1);
        private Vector2 m_Velocity;
        private bool m_Dragging;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            Vector2 position = m_NormalizedPosition;
            if (axis == 0)
            {
                if (position.x == value)
                    return;
                position.x = value;
            }
            else
            {
                if (position.y == value)
                    return;
                position.y = value;
            }
            m_NormalizedPosition = position;
            // Fires at once, even with no content. Unity fires it from LateUpdate, once the
            // content has actually moved.
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        private T FindChild<T>(string path) where T : Component
        {
            var t = transform.Find(path);
            return t != null ? t.GetComponent<T>() : null;
        }

        /// <summary>
        /// Prefabs here can't set references, so missing ones are taken from the children that
        /// Unity's stock scroll view has: "Viewport", "Viewport/Content" (or "Content"),
        /// "Scrollbar Horizontal" and "Scrollbar Vertical".
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (m_Viewport == null)
                m_Viewport = FindChild<RectTransform>("Viewport");
            if (m_Content == null)
                m_Content = FindChild<RectTransform>("Viewport/Content") ?? FindChild<RectTransform>("Content");
            if (m_HorizontalScrollbar == null)
                m_HorizontalScrollbar = FindChild<Scrollbar>("Scrollbar Horizontal");
            if (m_VerticalScrollbar == null)
                m_VerticalScrollbar = FindChild<Scrollbar>("Scrollbar Vertical");
        }

        public override bool IsActive()
        {
            return base.IsActive() && m_Content != null;
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        /// <summary>
        /// Ignores the wheel, unlike Unity, which moves the content by the scroll delta.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData) { }

        /// <summary>Moves the content, on the axes that scroll.</summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null)
                return;
            Vector2 current = m_Content.anchoredPosition;
            if (!m_Horizontal)
                position.x = current.x;
            if (!m_Vertical)
                position.y = current.y;
            if (position.x != current.x || position.y != current.y)
                m_Content.anchoredPosition = position;
        }

        protected virtual void LateUpdate() { }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
