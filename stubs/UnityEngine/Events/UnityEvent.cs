// Part of the stand-in for the Unity engine: UnityEvent and UnityAction (listeners added at run time).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // Run-time listeners are not serialized, so Instantiate does not copy them.
        [NonSerialized] internal List<UnityAction> m_calls = new List<UnityAction>();
        public void RemoveAllListeners() => m_calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void RemoveListener(UnityAction call) => m_calls.Remove(call);
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }
}
