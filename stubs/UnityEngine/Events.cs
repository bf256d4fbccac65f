// Stand-in for the Unity engine API: UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>A copy for Instantiate: the listeners set on the original's own objects (the inspector's) follow to the copies.</summary>
        internal UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            // Unlike Unity's Instantiate, which carries over only persistent listeners, this also
            // copies AddListener ones whose target maps to a copy.
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate call in Calls())
                if (call.Target != null && map.TryGetValue(call.Target, out object target))
                    copy.Add(Delegate.CreateDelegate(call.GetType(), target, call.Method));
            return copy;
        }
        internal abstract IEnumerable<Delegate> Calls();
        internal abstract void Add(Delegate call);
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>
        /// Clears all listeners; Unity's RemoveAllListeners keeps persistent ones.
        /// </summary>
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
        internal override IEnumerable<Delegate> Calls() { return listeners; }
        internal override void Add(Delegate call) { listeners.Add((UnityAction)call); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
        internal override IEnumerable<Delegate> Calls() { return listeners; }
        internal override void Add(Delegate call) { listeners.Add((UnityAction<T0>)call); }
    }
}
