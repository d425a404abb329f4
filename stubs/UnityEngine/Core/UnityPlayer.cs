// Stand-in only (no Unity counterpart): the Unity player's frame loop, driven by the host or a test, and its main-thread SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class UnityPlayer
    {
        public static string AssetsPath { get; set; }
        public static float FrameStep = 1f / 60f;
        public static bool QuitRequested { get; private set; }

        // Each frame after MonoBehaviour.Update, coroutines and the posted continuations.
        public static event Action OnUpdate;
        // After MonoBehaviour.LateUpdate.
        public static event Action OnLateUpdate;
        // End of frame, before pending Destroy()s run.
        public static event Action OnEndOfFrame;
        // At the end of Reset(): the stand-ins drop what the old run left waiting.
        public static event Action OnReset;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly MainThreadContext context = new MainThreadContext();
        static Thread mainThread;
        static bool quitCalled;

        static UnityPlayer()
        {
            InstallContext();
        }

        static void InstallContext()
        {
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            mainThread = Thread.CurrentThread;
        }

        internal static void Register(MonoBehaviour mb)
        {
            if (!mb.registered)
            {
                mb.registered = true;
                behaviours.Add(mb);
            }
        }

        /// <summary>
        /// A frame here calls only Start, Update and LateUpdate on behaviours, with no FixedUpdate
        /// and no rendering, unlike Unity's player loop, which also runs FixedUpdate on its fixed
        /// timestep; time moves by FrameStep, not by real time.
        /// </summary>
        public static void Frame()
        {
            InstallContext();
            Time.Advance(FrameStep);
            SceneManager.ProcessOperations();

            var snapshot = behaviours.ToArray();
            foreach (var mb in snapshot)
            {
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    var m = Lifecycle.For(mb);
                    Lifecycle.Call(mb, m.Start);
                    if (m.OnApplicationFocus != null && !mb.destroyed)
                    {
                        Lifecycle.Call(mb, m.OnApplicationFocus, true);
                    }
                }
            }
            foreach (var mb in snapshot)
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Lifecycle.Call(mb, Lifecycle.For(mb).Update);
                }
            }
            CoroutineRunner.Step(false);
            context.RunPending();
            Invoke(OnUpdate);

            foreach (var mb in snapshot)
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Lifecycle.Call(mb, Lifecycle.For(mb).LateUpdate);
                }
            }
            Invoke(OnLateUpdate);

            CoroutineRunner.Step(true);
            Invoke(OnEndOfFrame);
            RunPendingDestroys();
            behaviours.RemoveAll(mb => mb.destroyed);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        // Runs frames until the condition holds (checked before each frame); false if it still fails after maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        // Destroys every object, empties the scenes, disables the input actions, drops the web requests in flight,
        // sets time to 0, then raises OnReset; event subscribers stay.
        public static void Reset()
        {
            InstallContext();
            SceneManager.Reset();
            pendingDestroys.Clear();
            behaviours.Clear();
            CoroutineRunner.Clear();
            context.Clear();
            Time.Reset();
            Networking.UnityWebRequest.Reset();
            foreach (var action in UnityEngine.InputSystem.InputSystem.enabledActions.ToArray())
            {
                action.Disable();
            }
            QuitRequested = false;
            quitCalled = false;
            Invoke(OnReset);
        }

        // Application.Quit() and the end of the host: OnApplicationQuit on every live MonoBehaviour, once.
        public static void Quit()
        {
            QuitRequested = true;
            if (quitCalled)
            {
                return;
            }
            quitCalled = true;
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.awoken)
                {
                    Lifecycle.Call(mb, Lifecycle.For(mb).OnApplicationQuit);
                }
            }
        }

        // Calls every static method with [RuntimeInitializeOnLoadMethod] in the assembly, in Unity's load-type order.
        public static void RunInitializeOnLoadMethods(Assembly assembly)
        {
            var order = new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => new { m, a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.a != null && !x.m.ContainsGenericParameters)
                .OrderBy(x => Array.IndexOf(order, x.a.loadType))
                .ToList();
            foreach (var x in methods)
            {
                x.m.Invoke(null, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunPendingDestroys()
        {
            while (true)
            {
                int i = pendingDestroys.FindIndex(p => p.Value <= Time.time);
                if (i < 0)
                {
                    return;
                }
                var obj = pendingDestroys[i].Key;
                pendingDestroys.RemoveAt(i);
                if (obj)
                {
                    obj.DestroyNow();
                }
            }
        }

        // Invokes each handler, logging (not throwing) what a handler throws, as Unity does.
        internal static void Invoke(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action h in handlers.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Invoke<T>(Action<T> handlers, T arg)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action<T> h in handlers.GetInvocationList())
            {
                try
                {
                    h(arg);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Invoke<T1, T2>(Action<T1, T2> handlers, T1 arg1, T2 arg2)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action<T1, T2> h in handlers.GetInvocationList())
            {
                try
                {
                    h(arg1, arg2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Posted callbacks run on the main thread inside Frame(); Send from the main thread runs at once.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }

            // Runs the callbacks queued before this call; those they post run on the next frame.
            internal void RunPending()
            {
                int count;
                lock (queue)
                {
                    count = queue.Count;
                }
                for (int i = 0; i < count; i++)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (queue)
                    {
                        item = queue.Dequeue();
                    }
                    try
                    {
                        item.Key(item.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear()
            {
                lock (queue)
                {
                    queue.Clear();
                }
            }
        }
    }
}
