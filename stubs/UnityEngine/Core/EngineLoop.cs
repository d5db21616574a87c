// Stand-in for the engine's player loop: the scene's objects, MonoBehaviour messages by reflection, one frame of
// fixed 1/60 s (Start, Update, LateUpdate, coroutines, Invoke timers, end-of-frame Destroy), scene loading and
// prefab assets. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object[] NoArgs = new object[0];
        const double Eps = 1e-6;
        static bool loading;

        // Exceptions thrown by the game's messages, coroutines and timers (logged, and the frame goes on, as in the engine).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        sealed class InvokeTimer
        {
            internal MonoBehaviour owner;
            internal string name;
            internal double at, repeat;
        }

        /// <summary>
        /// Unlike Unity's player loop, this frame makes no FixedUpdate, physics, rendering or OnGUI
        /// calls.
        /// </summary>
        public static void RunFrame()
        {
            if (loading) EndSceneLoad();
            Component[] all = components.ToArray();
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    // An IEnumerator returned by Start or any other message is dropped here, so
                    // its body never runs; Unity runs a Start that returns IEnumerator as a
                    // coroutine.
                    Call(b, "Start", NoArgs);
                }
            }
            foreach (Component c in all)
                if (Runs(c as MonoBehaviour) && ((MonoBehaviour)c).started) Call((MonoBehaviour)c, "Update", NoArgs);
            foreach (Component c in all)
                if (Runs(c as MonoBehaviour) && ((MonoBehaviour)c).started) Call((MonoBehaviour)c, "LateUpdate", NoArgs);

            // Coroutines resume here after LateUpdate; in Unity, yield null and WaitForSeconds
            // resume after Update but before LateUpdate.
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.lastFrame != Time.frameCount && Ready(co)) Advance(co);

            foreach (InvokeTimer t in invokes.ToArray())
            {
                if (!invokes.Contains(t)) continue;
                if (t.owner.destroyed) { invokes.Remove(t); continue; }
                if (Time.gameTime + Eps < t.at) continue;
                if (t.repeat > 0) t.at += t.repeat; else invokes.Remove(t);
                if (!Call(t.owner, t.name, NoArgs))
                    Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.name + " couldn't be called.");
            }

            while (true)
            {
                List<KeyValuePair<Object, double>> due = doomed.FindAll(d => Time.gameTime + Eps >= d.Value);
                if (due.Count == 0) break;
                doomed.RemoveAll(d => Time.gameTime + Eps >= d.Value);
                foreach (KeyValuePair<Object, double> d in due) DestroyNow(d.Key);
            }

            components.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(co => co.done);
            Input.EndFrame();
            Time.Advance();
        }

        static bool Runs(MonoBehaviour b)
        {
            return (object)b != null && !b.destroyed && b.enabledFlag && b.owner.activeInHierarchy && !b.owner.asset;
        }

        public static void ResetWorld()
        {
            foreach (Component c in components)
            {
                c.destroyed = true;
                if ((object)c.owner != null) c.owner.destroyed = true;
            }
            roots.Clear();
            assets.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            doomed.Clear();
            Exceptions.Clear();
            loading = false;
            Time.Reset();
            Input.EndFrame();
            PlayerPrefs.Forget();
            Screen.Reset();
            Random.InitState(0);
        }

        public static void BeginSceneLoad() { loading = true; }

        public static void EndSceneLoad()
        {
            loading = false;
            // Every Awake runs before any OnEnable here; Unity calls each script's OnEnable right
            // after that script's own Awake.
            Component[] all = components.ToArray();
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b != null && !b.destroyed && !b.awoken && b.owner.activeInHierarchy && !b.owner.asset)
                {
                    b.awoken = true;
                    Call(b, "Awake", NoArgs);
                }
            }
            foreach (Component c in all) Sync(c);
            Time.levelLoadTime = Time.gameTime;
        }

        // A prefab: out of the scene, gets no messages, is not found by Find; Instantiate makes live copies.
        public static void MarkAsAsset(GameObject root)
        {
            List<Transform> siblings = root.transform.Siblings;
            if (siblings != null) siblings.Remove(root.transform);
            root.transform.parentT = null;
            SetAsset(root, true);
            assets.Add(root);
            Refresh(root);
        }

        // Sends a message (e.g. OnApplicationPause, OnApplicationFocus) to every behaviour on an active object.
        public static void SendToAll(string message, object value)
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b != null && !b.destroyed && b.owner.activeInHierarchy && !b.owner.asset)
                    Call(b, message, new object[] { value });
            }
        }

        internal static void Register(Component c) { components.Add(c); }

        internal static void SetAsset(GameObject g, bool asset)
        {
            g.asset = asset;
            foreach (Transform child in g.transform.children) SetAsset(child.gameObject, asset);
        }

        // Every object of the scene, depth first (inactive ones too).
        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (Transform r in roots) AddTree(r, all);
            return all;
        }

        static void AddTree(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform child in t.children) AddTree(child, all);
        }

        // Brings the Awake/OnEnable/OnDisable state of every behaviour under g in line with activation.
        internal static void Refresh(GameObject g)
        {
            if (loading) return;
            foreach (Component c in g.components.ToArray()) Sync(c);
            foreach (Transform child in g.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Sync(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b == null || b.destroyed || loading) return;
            if (!b.awoken && b.owner.activeInHierarchy && !b.owner.asset)
            {
                b.awoken = true;
                Call(b, "Awake", NoArgs);
            }
            bool live = !b.destroyed && b.owner.activeInHierarchy && !b.owner.asset;
            if (live && b.enabledFlag && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable", NoArgs);
            }
            else if ((!live || !b.enabledFlag) && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable", NoArgs);
            }
            if (!live) StopCoroutines(b, co => true);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            doomed.Add(new KeyValuePair<Object, double>(obj, Time.gameTime + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            GameObject g = obj as GameObject;
            if ((object)g == null)
            {
                Component c = obj as Component;
                if ((object)c != null) Teardown(new List<Component> { c });
                if ((object)c != null && (object)c.owner != null) c.owner.components.Remove(c);
                obj.destroyed = true;
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            AddTree(g.transform, tree);
            List<Component> all = new List<Component>();
            foreach (GameObject x in tree) all.AddRange(x.components);
            Teardown(all);
            List<Transform> siblings = g.transform.Siblings;
            if (siblings != null) siblings.Remove(g.transform);
            assets.Remove(g);
            foreach (GameObject x in tree) x.destroyed = true;
            foreach (Component c in all) c.destroyed = true;
        }

        // OnDisable for the enabled ones, then OnDestroy for the awoken ones; their coroutines stop.
        static void Teardown(List<Component> all)
        {
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b == null || !b.onEnableCalled) continue;
                b.onEnableCalled = false;
                Call(b, "OnDisable", NoArgs);
            }
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b == null) continue;
                StopCoroutines(b, co => true);
                if (b.awoken) Call(b, "OnDestroy", NoArgs);
            }
        }

        // The method of that name on the most derived type first, then up to MonoBehaviour; argCount parameters,
        // or none (a message may leave its parameter out).
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            (Type, string, int) key = (type, name, argCount);
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount) { found = m; break; }
            if (found == null && argCount > 0) found = FindMethod(type, name, 0);
            methods[key] = found;
            return found;
        }

        // Calls a message if the behaviour has it; false if it has none.
        internal static bool Call(MonoBehaviour b, string name, object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            return true;
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such routine on " + b.name);
                return null;
            }
            if (!b.owner.activeInHierarchy || b.owner.asset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(b, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, b) && match(co)) co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            object w = co.waitingFor;
            if (w is WaitForSeconds) return Time.gameTime + Eps >= co.resumeAt;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is Coroutine) return ((Coroutine)w).done;
            return true;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested, at once.
        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    co.stack.Push((IEnumerator)y);
                    continue;
                }
                co.waitingFor = y;
                if (y is WaitForSeconds) co.resumeAt = Time.gameTime + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour b, string name, float time, float repeat)
        {
            invokes.Add(new InvokeTimer { owner = b, name = name, at = Time.gameTime + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour b, string name)
        {
            invokes.RemoveAll(t => ReferenceEquals(t.owner, b) && (name == null || t.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour b, string name)
        {
            return invokes.Exists(t => ReferenceEquals(t.owner, b) && (name == null || t.name == name));
        }
    }
}
