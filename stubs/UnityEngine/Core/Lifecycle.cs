// Stand-in for Unity's MonoBehaviour message dispatch: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy found by reflection (cached per type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus;
        }

        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        internal static Messages For(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (!cache.TryGetValue(type, out var m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                    OnApplicationQuit = Find(type, "OnApplicationQuit"),
                    OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool)),
                };
                cache[type] = m;
            }
            return m;
        }

        // The most derived instance method of that name and parameters, public or not, up to MonoBehaviour.
        static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static void Call(MonoBehaviour mb, MethodInfo method, params object[] args)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message that returns IEnumerator starts a coroutine here, Awake included;
                // Unity runs Start this way but not Awake.
                var result = method.Invoke(mb, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                UnityPlayer.Register(mb);
                Call(mb, For(mb).Awake);
            }
            EnableIfAwake(mb);
        }

        internal static void EnableIfAwake(MonoBehaviour mb)
        {
            if (mb.awoken && !mb.enableCalled && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                Call(mb, For(mb).OnEnable);
            }
        }

        internal static void DisableIfEnabled(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, For(mb).OnDisable);
            }
        }

        // The object became active in hierarchy: Awake and OnEnable for each component, then the children.
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(mb);
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        // The object stopped being active in hierarchy: OnDisable for each component (its coroutines stop; an animator, unless
        // told to keep its state, forgets it and its parameters, as Unity's does), then the children.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    DisableIfEnabled(mb);
                    CoroutineRunner.StopAll(mb);
                }
                else if (c is Animator animator && !animator.keepAnimatorStateOnDisable)
                {
                    animator.Rebind();
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void Destroyed(MonoBehaviour mb)
        {
            CoroutineRunner.StopAll(mb);
            if (mb.awoken && !mb.destroyed)
            {
                Call(mb, For(mb).OnDestroy);
            }
        }
    }
}
