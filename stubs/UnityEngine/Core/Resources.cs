// Stand-in for UnityEngine.Resources and TextAsset: text assets are read from Resources/<path>.json (or .txt) in the
// output folder; other assets are the prefab registered under that name (EngineLoop.MarkAsAsset), else a blank one.
using System;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this("") { }

        public TextAsset(string text) { content = text; }

        public string text { get { return content; } }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string last = path.Substring(path.LastIndexOf('/') + 1);
            if (systemTypeInstance == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                foreach (string extension in new string[] { ".json", ".txt" })
                    if (File.Exists(file + extension)) return new TextAsset(File.ReadAllText(file + extension)) { name = last };
                return null;
            }
            foreach (GameObject a in EngineLoop.assets)
            {
                if (a.name != path && a.name != last) continue;
                if (systemTypeInstance.IsInstanceOfType(a)) return a;
                if (typeof(Component).IsAssignableFrom(systemTypeInstance) && (object)a.GetComponent(systemTypeInstance) != null)
                    return a.GetComponent(systemTypeInstance);
            }
            // Unity returns null when no asset exists at the path; this stub returns a new blank
            // object instead, so a wrong path is not noticed.
            return Placeholder(systemTypeInstance, last);
        }

        // A blank asset of that type and name (null for a type that cannot be made).
        internal static Object Placeholder(Type type, string name)
        {
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject g = new GameObject(name, typeof(Transform), false);
                g.asset = true;
                if (type.IsInstanceOfType(g)) return g;
                return type.IsAbstract ? null : g.AddComponent(type);
            }
            if (type.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load(path, typeof(T))); }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>
        /// Empty body: nothing is freed, unlike Unity, which unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
