// Stand-in for UnityEngine.Events.UnityEvent (persistent listeners) and, in Stubs, for Unity's EventTrigger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object[] args;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        /// <summary>
        /// Takes any number of arguments, while Unity's persistent calls take at most one.
        /// </summary>
        public void AddPersistentListener(Object target, string method, params object[] args)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, method = method, args = args ?? new object[0] });
        }

        public virtual void Invoke()
        {
            foreach (var p in m_PersistentCalls.ToList())
                if (p.target) World.Run(() => Call(p));
        }

        static void Call(PersistentCall p)
        {
            var m = FindMethod(p.target.GetType(), p.method, p.args) ?? throw new MissingMethodException(p.target.GetType().Name, p.method);
            var ps = m.GetParameters();
            var args = p.args.Select((a, i) => Convert(a, ps[i].ParameterType)).ToArray();
            m.Invoke(p.target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        static MethodInfo FindMethod(Type t, string name, object[] args)
        {
            for (; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == args.Length && ps.Select((q, i) => Fits(args[i], q.ParameterType)).All(x => x)) return m;
                }
            return null;
        }

        static bool Fits(object a, Type t) => a is null ? !t.IsValueType : t.IsInstanceOfType(a) || (t.IsPrimitive && a is IConvertible && !(a is string));

        static object Convert(object a, Type t) => a is null || t.IsInstanceOfType(a) ? a : System.Convert.ChangeType(a, t);
    }
}

namespace Stubs
{
    /// <summary>
    /// These are plain UnityEvent fields that pass no event data. Unity's EventTrigger instead
    /// keeps a list of entries whose callbacks receive BaseEventData.
    /// </summary>
    public class PointerEvents : MonoBehaviour
    {
        public UnityEvent down = new UnityEvent(), up = new UnityEvent(), beginDrag = new UnityEvent(),
            drag = new UnityEvent(), endDrag = new UnityEvent(), exit = new UnityEvent();
    }
}
