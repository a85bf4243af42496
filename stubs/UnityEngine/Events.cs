// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction), not Unity's code. Listeners added from code are
// runtime listeners (not cloned by Instantiate); listeners wired by a scene (Host.Wire) are persistent calls kept in a
// serialized list, so a prefab clone calls the clone's own components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;

        internal void Invoke(object eventArg)
        {
            if (!target) return;
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName) continue;
                var ps = m.GetParameters();
                if (ps.Length == 0) { m.Invoke(target, null); return; }
                if (ps.Length == 1)
                {
                    object arg = argument != null ? Convert.ChangeType(argument, ps[0].ParameterType) : eventArg;
                    m.Invoke(target, new[] { arg });
                    return;
                }
            }
            Debug.LogError($"[UnityEvent] {target.name} has no method {methodName}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void InvokePersistent(object arg)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(arg);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var call in _calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
        }
    }
}
