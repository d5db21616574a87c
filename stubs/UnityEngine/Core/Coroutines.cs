// Stand-in for the engine's yield instructions and loading operations: Coroutine, YieldInstruction, WaitForSeconds,
// CustomYieldInstruction, AsyncOperation, ResourceRequest, AssetBundleRequest, AssetBundle and WWW. Loading is done
// at once; a bundle holds the registered asset named like its file, else a blank placeholder.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unlike Unity's CustomYieldInstruction, this stub does not implement IEnumerator.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal double resumeAt;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Done at once with progress 1 here; Unity's operations finish over later frames.
        /// </summary>
        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object loaded;

        internal ResourceRequest(Object loaded) { this.loaded = loaded; }

        public Object asset { get { return loaded; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] loaded;

        internal AssetBundleRequest(Object[] loaded) { this.loaded = loaded; }

        public Object asset { get { return loaded.Length > 0 ? loaded[0] : null; } }

        public Object[] allAssets { get { return loaded; } }
    }

    public class AssetBundle : Object
    {
        Object[] loaded;

        internal AssetBundle(string bundleName) { name = bundleName; }

        // Its one asset: a copy of the asset registered under the bundle's name (destroying it leaves the
        // registered one intact), else a blank object of that name.
        public Object[] LoadAllAssets()
        {
            if (loaded != null) return loaded;
            Object main = Resources.Placeholder(typeof(GameObject), name);
            foreach (GameObject a in EngineLoop.assets)
                if (a.name == name) { main = Cloner.Clone(a, true, false, default(Vector3), default(Quaternion)); break; }
            loaded = new Object[] { main };
            return loaded;
        }

        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(LoadAllAssets()); }

        public Object LoadAsset(string assetName, System.Type type)
        {
            foreach (Object o in LoadAllAssets())
                if (o.name == assetName && type.IsInstanceOfType(o)) return o;
            // A missing asset gives a blank placeholder here; Unity's LoadAsset returns null.
            return Resources.Placeholder(type, assetName);
        }

        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string assetName) { return new AssetBundleRequest(new Object[] { LoadAsset(assetName, typeof(Object)) }); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && loaded != null)
                foreach (Object o in loaded) Object.DestroyImmediate(o);
            loaded = null;
            destroyed = true;
        }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly string address;
        AssetBundle bundle;

        public WWW(string url) { address = url; }

        public string url { get { return address; } }

        /// <summary>
        /// Nothing is fetched: it is done at once with no error, empty text and no bytes, whereas
        /// Unity's WWW downloads the url.
        /// </summary>
        public bool isDone { get { return true; } }

        public override bool keepWaiting { get { return false; } }

        public string error { get { return null; } }

        public string text { get { return ""; } }

        public byte[] bytes { get { return new byte[0]; } }

        public void Dispose() { }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null) bundle = new AssetBundle(Path.GetFileName(address));
                return bundle;
            }
        }
    }
}
