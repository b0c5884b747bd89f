// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent / UnityEvent<T0>.
// Runtime listeners (AddListener) live in a plain field, so Instantiate does not copy them; persistent
// listeners (what a scene or prefab wires in the editor) are a serialized list of (target, method name) that
// Instantiate copies and remaps. They run first, then the runtime ones, like Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // Calls the first method so named that takes the event's arguments, or nothing (optional parameters get
        // their defaults).
        public void Invoke(object[] args)
        {
            if (target == null)
            {
                return;
            }
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                {
                    var call = m.Name == methodName ? Bind(m.GetParameters(), args) : null;
                    if (call != null)
                    {
                        m.Invoke(m.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, call, null);
                        return;
                    }
                }
            }
            Debug.LogError($"UnityEvent: no method {methodName} on {target.name} fits the call");
        }

        private static object[] Bind(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length == args.Length && Array.TrueForAll(ps, p => args[p.Position] == null || p.ParameterType.IsInstanceOfType(args[p.Position])))
            {
                return args;
            }
            return Array.TrueForAll(ps, p => p.IsOptional) ? Array.ConvertAll(ps, p => p.DefaultValue) : null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new();
        private List<Delegate> _calls;

        /// <summary>Not Unity API: wires a listener the way the editor does (kept by Instantiate, remapped to the copy).</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            (m_PersistentCalls ??= new()).Add(new PersistentCall { target = target, methodName = methodName });

        protected void AddCall(Delegate call) => (_calls ??= new()).Add(call);

        protected void RemoveCall(Delegate call) => _calls?.Remove(call);

        // Persistent calls run now; the runtime listeners returned are a snapshot, so listeners added or
        // removed while invoking take effect next time.
        protected Delegate[] Prepare(params object[] args)
        {
            if (m_PersistentCalls != null)
            {
                foreach (var call in m_PersistentCalls.ToArray())
                {
                    call.Invoke(args);
                }
            }
            return _calls?.ToArray() ?? Array.Empty<Delegate>();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Prepare())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Prepare(arg0))
            {
                call(arg0);
            }
        }
    }
}
