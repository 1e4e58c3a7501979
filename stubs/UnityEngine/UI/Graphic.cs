// Stand-in for the Unity engine (host program): UnityEngine.UI Graphic, MaskableGraphic, Mask, GraphicRegistry, GraphicRaycaster, canvas update types, SetPropertyUtility; ICanvasRaycastFilter.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    /// <summary>No canvas is ever rebuilt by the stand-in (nothing is drawn), so neither pass is running.</summary>
    public partial class CanvasUpdateRegistry
    {
        protected CanvasUpdateRegistry() { }

        public static bool IsRebuildingLayout() { return false; }
        public static bool IsRebuildingGraphics() { return false; }
    }

    /// <summary>The engine's (internal) helper: assigns and reports whether the value changed.</summary>
    public static partial class SetPropertyUtility
    {
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;
            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                return false;
            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;
            currentValue = newValue;
            return true;
        }
    }

    /// <summary>
    /// Base of everything drawn on a canvas. Here only the data is kept: colour, material,
    /// dirty flags. Rebuild(PreRender) fills a VertexHelper through OnPopulateMesh and the mesh
    /// modifiers, but nothing calls it on its own. CrossFade* sets the CanvasRenderer colour at
    /// once (no tween).
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer)), RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI = null;
        protected static Texture2D s_WhiteTexture = null;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        // Unity serializes this too; it is left out of serialization here so a prefab placeholder
        // doesn't replace the default (null) material.
        protected Material m_Material;

        [NonSerialized] private RectTransform m_RectTransform;
        [NonSerialized] private CanvasRenderer m_CanvasRender;
        [NonSerialized] private bool m_VertsDirty;
        [NonSerialized] private bool m_MaterialDirty;

        [NonSerialized] private static VertexHelper s_VertexHelper;

        protected Graphic()
        {
            if (s_WhiteTexture == null)
                s_WhiteTexture = Texture2D.whiteTexture;
            useLegacyMeshGeneration = true;
        }

        protected bool useLegacyMeshGeneration { get; set; }

        public static Material defaultGraphicMaterial
        {
            // Always null in this stub, unlike Unity, which creates the default canvas material on
            // first use, so material gives null here unless one was set.
            get { return s_DefaultUI; }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (SetPropertyUtility.SetColor(ref m_Color, value))
                    SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                    m_RectTransform = (transform as RectTransform) ?? GetComponent<RectTransform>();
                return m_RectTransform;
            }
        }

        /// <summary>The nearest enabled Canvas on this object or a parent.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled)
                        return c;
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRender == null)
                {
                    m_CanvasRender = GetComponent<CanvasRenderer>();
                    if (m_CanvasRender == null)
                        m_CanvasRender = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRender;
            }
        }

        /// <summary>
        /// Draw order on the canvas: the position among the active graphics in a depth-first walk
        /// of the canvas hierarchy; -1 when not drawn (inactive or without a canvas).
        /// </summary>
        public int depth
        {
            get
            {
                if (!IsActive())
                    return -1;
                var c = canvas;
                if (c == null)
                    return -1;
                int counter = 0;
                var stack = new Stack<Transform>();
                stack.Push(c.transform);
                while (stack.Count > 0)
                {
                    var t = stack.Pop();
                    if (!t.gameObject.activeInHierarchy)
                        continue;
                    var g = t.GetComponent<Graphic>();
                    if (g != null && g.isActiveAndEnabled)
                    {
                        if (g == this)
                            return counter;
                        counter++;
                    }
                    for (int i = t.childCount - 1; i >= 0; i--)
                        stack.Push(t.GetChild(i));
                }
                return -1;
            }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture
        {
            get { return s_WhiteTexture; }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (!IsActive())
                return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
            m_DirtyVersion++;
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
        }

        [NonSerialized] internal int m_DirtyVersion;

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                SetLayoutDirty();
                SetVerticesDirty();
            }
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            SetAllDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            GraphicRegistry.Register(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            GraphicRegistry.Unregister(this);
            base.OnDisable();
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender)
                return;
            if (m_VertsDirty)
            {
                UpdateGeometry();
                m_VertsDirty = false;
            }
            if (m_MaterialDirty)
            {
                UpdateMaterial();
                m_MaterialDirty = false;
            }
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        protected virtual void UpdateMaterial() { }

        /// <summary>Fills the shared VertexHelper (OnPopulateMesh, then each IMeshModifier on the object).</summary>
        protected virtual void UpdateGeometry()
        {
            if (s_VertexHelper == null)
                s_VertexHelper = new VertexHelper();
            var rt = rectTransform;
            if (rt != null && rt.rect.width >= 0 && rt.rect.height >= 0)
                OnPopulateMesh(s_VertexHelper);
            else
                s_VertexHelper.Clear();

            foreach (var component in GetComponents<Component>())
            {
                var modifier = component as IMeshModifier;
                if (modifier != null)
                    modifier.ModifyMesh(s_VertexHelper);
            }
        }

        /// <summary>One quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f));

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Asks the ICanvasRaycastFilter components on this object and its parents, as the engine does.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
                return false;

            bool ignoreParentGroups = false;
            bool continueTraversal = true;
            for (Transform t = transform; t != null; t = continueTraversal ? t.parent : null)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    var c = component as Canvas;
                    if (c != null && c.overrideSorting)
                        continueTraversal = false;

                    var filter = component as ICanvasRaycastFilter;
                    if (filter == null)
                        continue;

                    var raycastValid = true;
                    var group = component as CanvasGroup;
                    if (group != null)
                    {
                        if (!ignoreParentGroups && group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                            raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                        else if (!ignoreParentGroups)
                        {
                            raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                    }
                    else
                    {
                        raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }

                    if (!raycastValid)
                        return false;
                }
            }
            return true;
        }

        /// <summary>No pixel snapping: there are no pixels.</summary>
        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            return point;
        }

        public Rect GetPixelAdjustedRect()
        {
            // Never snapped in this stub, unlike Unity, which pixel-adjusts the rect when the
            // canvas is pixel perfect.
            var rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0, 0, 0, 0);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha))
                return;
            Color current = canvasRenderer.GetColor();
            Color target = targetColor;
            if (!useRGB)
            {
                target.r = current.r;
                target.g = current.g;
                target.b = current.b;
            }
            if (!useAlpha)
                target.a = current.a;
            canvasRenderer.SetColor(target);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        protected MaskableGraphic() { }

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (value == m_Maskable)
                    return;
                m_Maskable = value;
                SetMaterialDirty();
            }
        }
    }

    /// <summary>The enabled graphics; GetGraphicsForCanvas gives those whose nearest canvas is the one asked for.</summary>
    public partial class GraphicRegistry
    {
        private static readonly List<Graphic> s_Graphics = new List<Graphic>();

        protected GraphicRegistry() { }

        internal static void Register(Graphic graphic)
        {
            if (!s_Graphics.Contains(graphic))
                s_Graphics.Add(graphic);
        }

        internal static void Unregister(Graphic graphic)
        {
            s_Graphics.Remove(graphic);
        }

        public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
        {
            var result = new List<Graphic>();
            if (canvas == null)
                return result;
            s_Graphics.RemoveAll(g => g == null);
            foreach (var g in s_Graphics)
            {
                if (g.canvas == canvas)
                    result.Add(g);
            }
            return result;
        }
    }

    /// <summary>Raycasts against the graphics of its canvas. Nothing is on a screen, so it finds nothing.</summary>
    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster() { }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }

        public override Camera eventCamera
        {
            // Always null in this stub, while Unity gives null only for a screen-space overlay
            // canvas or a camera canvas without a camera, and otherwise the canvas's camera.
            get { return null; }
        }
    }

    /// <summary>Clips its children to its rect; here only raycasts are limited to the rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        [NonSerialized] private RectTransform m_RectTransform;

        protected Mask() { }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                    m_RectTransform = (transform as RectTransform) ?? GetComponent<RectTransform>();
                return m_RectTransform;
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
                return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }
}
