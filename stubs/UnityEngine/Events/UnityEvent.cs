// Stands in for UnityEngine.Events: UnityAction and the zero-argument UnityEvent (a list of listeners that Invoke runs).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        // a delegate (immutable), so a copied event never shares later additions with its original
        protected UnityAction calls;
        public void RemoveAllListeners() { calls = null; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls += call; }
        public void RemoveListener(UnityAction call) { calls -= call; }
        public void Invoke() { if (calls != null) calls(); }
    }
}
