// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent(s). Runtime listeners are kept
// in a plain list (not copied by Instantiate, as in Unity); persistent calls (target + method name, as a
// scene file sets them) are serialized, so Instantiate copies them and re-points targets into the clone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>A call set as a scene file would: method by name on target, with the event's arguments,
    /// or with none, or with one fixed argument given as text (converted to the parameter type).</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (target == null) return;
            MethodInfo m = null;
            for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == methodName && (m == null || c.GetParameters().Length == (argument != null ? 1 : args.Length))) m = c;
            if (m == null) { Debug.LogError("Missing method " + methodName + " on " + target.name); return; }
            var ps = m.GetParameters();
            object[] a = ps.Length == 0 ? null : argument == null ? args
                : new[] { ps[0].ParameterType.IsEnum ? Enum.Parse(ps[0].ParameterType, argument) : Convert.ChangeType(argument, ps[0].ParameterType, CultureInfo.InvariantCulture) };
            try { m.Invoke(target, a); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private List<Delegate> m_Calls;
        private List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        public void AddPersistentListener(Object target, string methodName, string argument = null)
            => (m_PersistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        public int GetPersistentEventCount() => m_PersistentCalls?.Count ?? 0;
        public void RemoveAllListeners() => Calls.Clear();
        protected void Add(Delegate d) { if (d != null) Calls.Add(d); }
        protected void Remove(Delegate d) => Calls.RemoveAll(x => x.Equals(d));

        /// <summary>Persistent calls first, then runtime listeners (a snapshot, so listeners may change the list).</summary>
        protected IEnumerable<T> Begin<T>(params object[] args) where T : Delegate
        {
            if (m_PersistentCalls != null) foreach (var p in m_PersistentCalls.ToArray()) p.Invoke(args);
            foreach (var d in Calls.ToArray()) yield return (T)d;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (var d in Begin<UnityAction>()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 a) { foreach (var d in Begin<UnityAction<T0>>(a)) d(a); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 a, T1 b) { foreach (var d in Begin<UnityAction<T0, T1>>(a, b)) d(a, b); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var d in Begin<UnityAction<T0, T1, T2>>(a, b, c)) d(a, b, c); }
    }
}
