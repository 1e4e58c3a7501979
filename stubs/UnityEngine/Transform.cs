// Stand-in for the Unity engine (host program): Transform and RectTransform (hierarchy, local/world values, UI rect layout maths).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        // ---- hierarchy ----
        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        /// <summary>
        /// Enumerates a copy of the children, so reparenting them inside a foreach still visits
        /// each one. Unity's enumerator reads the live list by index and can skip children that
        /// move.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this)))
            {
                Debug.LogError("SetParent: a transform can't be its own ancestor");
                return;
            }
            if (p == m_parent) return;
            var go = m_gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else GameObject.SceneRoots.Remove(go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (!go.m_isAsset && !go.m_destroyed) GameObject.SceneRoots.Add(go);
            if (worldPositionStays)
            {
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive) Lifecycle.ActiveChanged(go, nowActive);
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public void DetachChildren()
        {
            foreach (var c in m_children.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }

        List<Transform> Siblings
        {
            get { return m_parent != null ? m_parent.m_children : GameObject.SceneRoots.Select(g => g.m_transform).ToList(); }
        }

        public int GetSiblingIndex() { return Siblings.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null)
            {
                var roots = GameObject.SceneRoots;
                roots.Remove(m_gameObject);
                roots.Insert(Mathf.Clamp(index, 0, roots.Count), m_gameObject);
                return;
            }
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // Finds a descendant by name or by a relative path "a/b/c" (inactive ones included).
        public Transform Find(string n)
        {
            if (n == null) return null;
            if (n.Length == 0) return this;
            return FindPath(this, n.Split('/'), 0);
        }

        static Transform FindPath(Transform t, string[] parts, int i)
        {
            if (i == parts.Length) return t;
            if (parts[i].Length == 0) return FindPath(t, parts, i + 1);
            if (parts[i] == "..") return t.m_parent == null ? null : FindPath(t.m_parent, parts, i + 1);
            foreach (var c in t.m_children)
                if (c.m_gameObject.name == parts[i])
                {
                    var r = FindPath(c, parts, i + 1);
                    if (r != null) return r;
                }
            return null;
        }

        [Obsolete("use Transform.Find")]
        public Transform FindChild(string n) { return Find(n); }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return m_gameObject;
            foreach (var c in m_children.ToArray())
                foreach (var g in c.SelfAndDescendants()) yield return g;
        }

        // ---- local values ----
        internal virtual Vector3 GetLocalPosition() { return m_localPosition; }
        internal virtual void SetLocalPosition(Vector3 v) { m_localPosition = v; }
        internal void SetLocalPositionKeepingRect(Vector3 v) { SetLocalPosition(v); }

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        // ---- world values ----
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(GetLocalPosition(), m_localRotation, m_localScale);
                return m_parent != null ? m_parent.localToWorldMatrix * m : m;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return localToWorldMatrix.MultiplyPoint3x4(Vector3.zero); }
            set { SetLocalPosition(m_parent != null ? m_parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value); }
        }

        public Quaternion rotation
        {
            get { return m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
            set { m_localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
        }

        public Vector3 lossyScale
        {
            get { return m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale; }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
        public Vector3 InverseTransformVector(Vector3 v) { return worldToLocalMatrix.MultiplyVector(v); }
    }

    public sealed partial class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchoredPosition;
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
        public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
        public Vector2 anchoredPosition { get { return m_anchoredPosition; } set { m_anchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
        public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_localPosition.z); }
            set { m_anchoredPosition = new Vector2(value.x, value.y); m_localPosition.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get { return m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                var d = value - offsetMin;
                m_sizeDelta -= d;
                m_anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                var d = value - offsetMax;
                m_sizeDelta += d;
                m_anchoredPosition += Vector2.Scale(d, m_pivot);
            }
        }

        Vector2 ParentSize
        {
            get { return m_parent is RectTransform prt ? prt.rect.size : Vector2.zero; }
        }

        Rect ParentRect
        {
            get { return m_parent is RectTransform prt ? prt.rect : new Rect(0, 0, 0, 0); }
        }

        public Rect rect
        {
            get
            {
                var size = m_sizeDelta + Vector2.Scale(m_anchorMax - m_anchorMin, ParentSize);
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
                return pr.min + Vector2.Scale(a, pr.size);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var p = AnchorReference + m_anchoredPosition;
            return new Vector3(p.x, p.y, m_localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            m_anchoredPosition = new Vector2(v.x, v.y) - AnchorReference;
            m_localPosition = new Vector3(0, 0, v.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = m_sizeDelta;
            s[i] = size - ParentSize[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            var amin = m_anchorMin; amin[axis] = anchor; m_anchorMin = amin;
            var amax = m_anchorMax; amax[axis] = anchor; m_anchorMax = amax;
            var sd = m_sizeDelta; sd[axis] = size; m_sizeDelta = sd;
            var ap = m_anchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_pivot[axis]) : inset + size * m_pivot[axis];
            m_anchoredPosition = ap;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }
    }
}

namespace UnityEngine
{
    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
        ScaleX = 32, ScaleY = 64, ScaleZ = 128, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = 6, AnchoredPosition3D = 14, Scale = 224, AnchorMin = 768, AnchorMax = 3072, Anchors = 3840,
        SizeDelta = 12288, Pivot = 49152,
    }

    // Editor-only bookkeeping in Unity; nothing to do here.
    public partial struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
