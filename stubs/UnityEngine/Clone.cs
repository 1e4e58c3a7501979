// Stand-in for the Unity engine (host program): Object.Instantiate — clones a GameObject tree with its components, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Which fields Unity would serialize.
    internal static partial class Serialized
    {
        internal static bool IsField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static bool IsContainerOrSerializable(Type t)
        {
            return t.IsArray || IsList(t) || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t));
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // Engine base classes whose fields the cloner handles itself.
        internal static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(object);
        }

        // All instance fields from the type down to (not including) the engine base classes.
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    internal static partial class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)original.CloneShallow();
                CopyFields(copy, original, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.SendCreated();
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Value is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Key, map);

            var t = root.m_transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            root.m_isAsset = false;
            if (parent == null) GameObject.SceneRoots.Add(root);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null && worldStays)
            {
                var st = srcGo.m_transform;
                t.rotation = st.rotation;
                var ps = parent.lossyScale; var ws = st.lossyScale;
                t.m_localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
                t.position = st.position;
            }
            if (root.activeInHierarchy) Lifecycle.ActiveChanged(root, true);
            return original is GameObject ? root : map[original];
        }

        // Copies the tree; the copy's root is marked as an asset so nothing wakes until it is placed.
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var st = src.m_transform;
            var go = new GameObject(src.name, true, st is RectTransform);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            var t = go.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            if (st is RectTransform srt && t is RectTransform rt)
            {
                rt.m_anchorMin = srt.m_anchorMin; rt.m_anchorMax = srt.m_anchorMax;
                rt.m_anchoredPosition = srt.m_anchoredPosition; rt.m_sizeDelta = srt.m_sizeDelta; rt.m_pivot = srt.m_pivot;
            }
            map[src] = go;
            map[st] = t;
            foreach (var c in src.m_components.ToArray())
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)c.CloneShallow();
                copy.m_gameObject = null;
                if (copy is MonoBehaviour mb) { mb.m_awoken = false; mb.m_started = false; mb.m_enableCalled = false; }
                map[c] = copy;
                go.AttachComponent(copy);
            }
            foreach (var child in st.m_children.ToArray())
            {
                var cg = CloneTree(child.m_gameObject, map);
                cg.m_isAsset = false;
                cg.m_transform.m_parent = t;
                t.m_children.Add(cg.m_transform);
            }
            return go;
        }

        // Fixes the fields of a MemberwiseClone'd object as Unity's copy would have them:
        // references into the cloned tree point to the clones; serialized lists, arrays and
        // [Serializable] classes are copied; other (non-serialized) reference fields get the
        // value a new instance has, so no runtime state (lists, events, delegates) is shared.
        static void CopyFields(Object copy, Object original, Dictionary<Object, Object> map)
        {
            object fresh = null;
            bool freshTried = false;
            foreach (var f in Serialized.Fields(copy.GetType()))
            {
                // Value-type fields stay as MemberwiseClone left them. A List or array inside a
                // [Serializable] struct therefore stays shared with the original, while Unity's
                // copy gives the clone its own.
                if (f.IsLiteral || f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
                var v = f.GetValue(copy);
                // A null field stays null in the clone. Unity's serializer has no null for plain
                // [Serializable] classes, lists or arrays, so Unity's copy would hold a new
                // default instance or an empty container.
                if (v == null) continue;
                if (v is Object o)
                {
                    if (map.TryGetValue(o, out var n)) f.SetValue(copy, n);
                    continue;
                }
                if (Serialized.IsField(f) && Serialized.IsContainerOrSerializable(v.GetType()))
                {
                    f.SetValue(copy, DeepCopy(v, map, 0));
                    continue;
                }
                if (!freshTried)
                {
                    freshTried = true;
                    try { fresh = Activator.CreateInstance(copy.GetType(), true); }
                    catch (Exception) { fresh = null; }
                }
                if (fresh != null) f.SetValue(copy, f.GetValue(fresh));
            }
            if (fresh is Object fo) fo.m_destroyed = true;
        }

        internal static object DeepCopy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (t.IsValueType || t == typeof(string) || depth > 16) return v;
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(DeepCopy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (Serialized.IsList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) r.Add(DeepCopy(e, map, depth + 1));
                return r;
            }
            if (!Serialized.IsContainerOrSerializable(t)) return v;
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (Exception) { return v; }
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized.IsField(f)) f.SetValue(copy, DeepCopy(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
