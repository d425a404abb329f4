// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): working listener lists.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Stand-in for the serialized (persistent) calls a scene or prefab wires in: a target object
        // and the name of a public method on it, called before the runtime listeners, as Unity does.
        private readonly List<(Object target, string methodName)> persistentCalls = new List<(Object, string)>();

        // Stand-in only: what a prefab loader uses to wire an event as the editor would.
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add((target, methodName));
        }

        public int GetPersistentEventCount() => persistentCalls.Count;

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, methodName) in persistentCalls.ToArray())
            {
                if (target == null)
                {
                    continue;
                }
                var type = target.GetType();
                MethodInfo method = args.Length > 0
                    ? type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, Array.ConvertAll(args, a => a?.GetType() ?? typeof(object)), null)
                    : null;
                if (method != null)
                {
                    method.Invoke(target, args);
                    continue;
                }
                method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                method?.Invoke(target, null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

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

        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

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
