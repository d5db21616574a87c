// Stand-in for the engine's object cloning behind Object.Instantiate: copies a whole GameObject tree with every
// component's field values (all but [NonSerialized] ones); references into the source tree point into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // asAsset: the copy stays out of the scene and keeps its name (an asset loaded from a bundle).
        internal static Object Clone(Object original, bool asAsset, bool place, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component) source = ((Component)original).gameObject;
            if ((object)source == null)
            {
                // A non-GameObject original only gets a shallow copy here, with no reference
                // remapping.
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> made = new List<Component>();
            GameObject root = CopyTree(source, map, made);
            for (int i = 0; i < made.Count; i += 2) CopyFields(made[i], made[i + 1], made[i].GetType(), map);

            root.transform.localPosition = place ? position : source.transform.position;
            root.transform.localRotation = place ? rotation : source.transform.rotation;
            if (asAsset)
            {
                EngineLoop.SetAsset(root, true);
                return (Object)map[original];
            }
            root.name = source.name + "(Clone)";
            EngineLoop.roots.Add(root.transform);
            EngineLoop.Refresh(root);
            return (Object)map[original];
        }

        // made collects (source, copy) component pairs, one after the other.
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<Component> made)
        {
            GameObject dst = new GameObject(src.name, src.transform.GetType(), false);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.activeFlag = src.activeFlag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyFrom(src.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.owner = dst;
                dst.components.Add(d);
                EngineLoop.Register(d);
                if (c is Behaviour) ((Behaviour)d).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = d;
                made.Add(c);
                made.Add(d);
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject copy = CopyTree(child.gameObject, map, made);
                copy.transform.parentT = dst.transform;
                dst.transform.children.Add(copy.transform);
            }
            return dst;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            // Every field that is not [NonSerialized] is copied, private ones included; Unity's
            // Instantiate copies only public or [SerializeField] fields and leaves the others at
            // their initial values.
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static bool IsOwnSerializable(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string) return v;
            object done;
            if (v is Object) return map.TryGetValue(v, out done) ? done : v;
            Type t = v.GetType();
            if (t.IsValueType)
            {
                if (t.IsPrimitive || t.IsEnum || !IsOwnSerializable(t)) return v;
                object box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, t, map);
                return box;
            }
            if (v is Delegate)
            {
                Delegate d = (Delegate)v;
                if (d.Target is Object && map.TryGetValue(d.Target, out done) && d.GetInvocationList().Length == 1)
                    return Delegate.CreateDelegate(t, done, d.Method);
                return v;
            }
            if (map.TryGetValue(v, out done)) return done;
            if (v is Array)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (IsOwnSerializable(t))
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, t, map);
                return n;
            }
            // Any other reference, such as a dictionary, is shared with the original here; Unity
            // does not serialize such a field, so its clone keeps its own initial value.
            return v;
        }
    }
}
