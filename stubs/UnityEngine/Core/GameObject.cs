// Stand-in for UnityEngine.GameObject: name, tag, layer, activation, components and lookups by name, path or tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool asset;
        Transform tr;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform), true) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        // inScene: put at the end of the scene's root objects (false while cloning).
        internal GameObject(string name, Type transformType, bool inScene)
        {
            this.name = name;
            tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.owner = this;
            components.Add(tr);
            EngineLoop.Register(tr);
            if (inScene) EngineLoop.roots.Add(tr);
        }

        public Transform transform { get { return tr; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag is set that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get { return activeFlag && ((object)tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            EngineLoop.Refresh(this);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.GetComponents<T>());
            foreach (Transform child in g.tr.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = tr; (object)t != null; t = t.parentT)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if ((object)c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && !need.IsAbstract && (object)GetComponent(need) == null) AddComponent(need);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            EngineLoop.Register(c);
            EngineLoop.Sync(c);
            return c;
        }

        // A UI object's Transform becomes a RectTransform, keeping its place, values and children.
        Transform ReplaceTransform(Type type)
        {
            if (type.IsInstanceOfType(tr)) return tr;
            Transform n = (Transform)Activator.CreateInstance(type, true);
            n.owner = this;
            n.CopyFrom(tr);
            n.parentT = tr.parentT;
            List<Transform> siblings = tr.Siblings;
            int at = siblings == null ? -1 : siblings.IndexOf(tr);
            if (at >= 0) siblings[at] = n;
            n.children.AddRange(tr.children);
            foreach (Transform child in n.children) child.parentT = n;
            tr.destroyed = true;
            components[0] = n;
            tr = n;
            EngineLoop.Register(n);
            return n;
        }

        public void SendMessage(string methodName) { Send(methodName, new object[0]); }

        public void SendMessage(string methodName, object value) { Send(methodName, new object[] { value }); }

        void Send(string methodName, object[] args)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && EngineLoop.Call((MonoBehaviour)c, methodName, args)) received = true;
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // By name, by "a/b" path from any object, or by "/root/child" path; active objects only.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            if (rooted) name = name.Substring(1);
            int cut = name.IndexOf('/');
            string first = cut < 0 ? name : name.Substring(0, cut);
            List<GameObject> candidates = rooted ? EngineLoop.roots.ConvertAll(t => t.gameObject) : EngineLoop.SceneObjects();
            foreach (GameObject g in candidates)
            {
                if (g.name != first) continue;
                Transform t = cut < 0 ? g.tr : g.tr.Find(name.Substring(cut + 1));
                if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that no object carries gives null here, even if that tag is not defined; Unity
            // throws for a tag that is not defined.
            foreach (GameObject g in EngineLoop.SceneObjects())
                if (g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    }
}
