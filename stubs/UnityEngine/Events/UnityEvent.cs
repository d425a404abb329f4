// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): working listener lists.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Stand-in for one serialized (persistent) call that a scene or prefab wires in: a target (a
    // component, or a GameObject whose components are searched) and the name of a public method on it.
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Filled by a prefab file ("onClick": { "m_PersistentCalls": [ { "target": "#", "methodName": "Choose" } ] })
        // or AddPersistentListener; copied by Instantiate. Called before the runtime listeners, as Unity does.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                var receivers = call.target is GameObject go ? (object[])go.GetComponents<Component>() : new object[] { call.target };
                foreach (var receiver in receivers)
                {
                    if (TryCall(receiver, call.methodName, args))
                    {
                        break;
                    }
                }
            }
        }

        // A method taking the event's arguments if there is one, else one taking none.
        private static bool TryCall(object receiver, string methodName, object[] args)
        {
            var type = receiver.GetType();
            MethodInfo method = args.Length > 0
                ? type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, Array.ConvertAll(args, a => a?.GetType() ?? typeof(object)), null)
                : null;
            if (method != null)
            {
                method.Invoke(receiver, args);
                return true;
            }
            method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            method?.Invoke(receiver, null);
            return method != null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var call in listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
