// Stand-in for More Effective Coroutines' MEC.Timing: runs IEnumerator<float> coroutines on the stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// No SlowUpdate segment here, unlike MEC, which has one.
    /// </summary>
    public enum Segment
    {
        Invalid = -1,
        Update,
        FixedUpdate,
        LateUpdate,
        RealtimeUpdate,
        EndOfFrame
    }

    public enum SingletonBehavior
    {
        Abort,
        Overwrite
    }

    public class Timing : MonoBehaviour
    {
        // A yielded value is the LocalTime to wait for; negative infinity (or NaN) waits one frame.
        public const float WaitForOneFrame = float.NegativeInfinity;

        private sealed class Routine
        {
            public int Id;
            public Timing Owner;
            public IEnumerator<float> Enumerator;
            public Segment Segment;
            public float WaitUntil;
            public int LastFrame;
            public CoroutineHandle WaitingFor;
            public bool Done;
        }

        private static Timing _instance;
        private static int _nextId;
        private static readonly Dictionary<int, Routine> _live = new Dictionary<int, Routine>();
        private static readonly List<Timing> _instances = new List<Timing>();
        private static Routine _current;
        private static Segment _currentSegment = Segment.Update;

        private readonly List<Routine> _routines = new List<Routine>();

        static Timing()
        {
            UnityPlayer.OnUpdate += () =>
            {
                // FixedUpdate coroutines are ticked exactly once per frame, just before Update. In
                // Unity, the fixed step runs zero or more times a frame on its own timestep.
                Tick(Segment.FixedUpdate);
                Tick(Segment.Update);
                Tick(Segment.RealtimeUpdate);
            };
            UnityPlayer.OnLateUpdate += () => Tick(Segment.LateUpdate);
            UnityPlayer.OnEndOfFrame += () => Tick(Segment.EndOfFrame);
        }

        public static Timing Instance
        {
            get
            {
                if (_instance == null || !_instance.gameObject)
                {
                    GameObject home = GameObject.Find("Timing Controller");
                    if (home == null)
                    {
                        home = new GameObject("Timing Controller");
                        DontDestroyOnLoad(home);
                    }
                    Timing timing = home.GetComponent<Timing>();
                    _instance = timing != null ? timing : home.AddComponent<Timing>();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        // The time that yielded values are compared with: scaled game time, or unscaled time in the
        // RealtimeUpdate segment.
        public static float LocalTime => _currentSegment == Segment.RealtimeUpdate ? Time.unscaledTime : Time.time;

        public static float DeltaTime => _currentSegment == Segment.RealtimeUpdate ? Time.unscaledDeltaTime : Time.deltaTime;

        private void Awake()
        {
            if (_instance == null)
                _instance = this;
        }

        private void OnDestroy()
        {
            KillCoroutinesOnInstance();
            if (ReferenceEquals(_instance, this))
                _instance = null;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return Instance.RunCoroutineOnInstance(coroutine, Segment.Update);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            return Instance.RunCoroutineOnInstance(coroutine, segment);
        }

        public CoroutineHandle RunCoroutineOnInstance(IEnumerator<float> coroutine)
        {
            return RunCoroutineOnInstance(coroutine, Segment.Update);
        }

        public CoroutineHandle RunCoroutineOnInstance(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null)
                return default;
            var routine = new Routine { Id = ++_nextId, Owner = this, Enumerator = coroutine, Segment = segment };
            _live.Add(routine.Id, routine);
            _routines.Add(routine);
            if (!_instances.Contains(this))
                _instances.Add(this);
            // A coroutine starts at once, except in the EndOfFrame segment: its first step runs at
            // the end of the frame.
            if (segment != Segment.EndOfFrame)
                Step(routine);
            return new CoroutineHandle(routine.Id);
        }

        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle, SingletonBehavior behaviorOnCollision)
        {
            return RunCoroutineSingleton(coroutine, handle, Segment.Update, behaviorOnCollision);
        }

        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle, Segment segment, SingletonBehavior behaviorOnCollision)
        {
            if (IsRunning(handle))
            {
                if (behaviorOnCollision == SingletonBehavior.Abort)
                    return handle;
                KillCoroutines(handle);
            }
            return RunCoroutine(coroutine, segment);
        }

        public static CoroutineHandle CallDelayed(float delay, Action action)
        {
            return action == null ? default : RunCoroutine(DelayedCall(delay, action));
        }

        private static IEnumerator<float> DelayedCall(float delay, Action action)
        {
            yield return WaitForSeconds(delay);
            action();
        }

        public static float WaitForSeconds(float waitTime)
        {
            return LocalTime + (float.IsNaN(waitTime) ? 0f : waitTime);
        }

        public float WaitForSecondsOnInstance(float waitTime)
        {
            return WaitForSeconds(waitTime);
        }

        // Holds the running coroutine until the other one ends: yield the returned value.
        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (_current == null || !IsRunning(otherCoroutine))
                return WaitForOneFrame;
            _current.WaitingFor = otherCoroutine;
            return float.NaN;
        }

        public static bool IsRunning(CoroutineHandle handle)
        {
            return handle.Key != 0 && _live.ContainsKey(handle.Key);
        }

        public static int KillCoroutines()
        {
            return _instance == null ? 0 : _instance.KillCoroutinesOnInstance();
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            if (handle.Key == 0 || !_live.TryGetValue(handle.Key, out Routine routine))
                return 0;
            End(routine);
            return 1;
        }

        public int KillCoroutinesOnInstance()
        {
            int count = 0;
            foreach (Routine routine in _routines)
            {
                if (!routine.Done)
                {
                    End(routine);
                    count++;
                }
            }
            _routines.Clear();
            return count;
        }

        private static void End(Routine routine)
        {
            routine.Done = true;
            _live.Remove(routine.Id);
        }

        private static void Step(Routine routine)
        {
            Routine previous = _current;
            Segment previousSegment = _currentSegment;
            _current = routine;
            _currentSegment = routine.Segment;
            routine.LastFrame = Time.frameCount;
            routine.WaitingFor = default;
            bool more;
            try
            {
                more = routine.Enumerator.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            finally
            {
                _current = previous;
                _currentSegment = previousSegment;
            }
            if (routine.Done)
                return;
            if (!more)
            {
                End(routine);
                return;
            }
            float value = routine.Enumerator.Current;
            routine.WaitUntil = float.IsNaN(value) ? float.NegativeInfinity : value;
        }

        private static void Tick(Segment segment)
        {
            int frame = Time.frameCount;
            Segment previousSegment = _currentSegment;
            _currentSegment = segment;
            try
            {
                foreach (Timing timing in _instances.ToArray())
                {
                    if (timing == null)
                    {
                        // Destroyed (e.g. by UnityPlayer.Reset): its coroutines end with it.
                        timing.KillCoroutinesOnInstance();
                        _instances.Remove(timing);
                        continue;
                    }
                    foreach (Routine routine in timing._routines.ToArray())
                    {
                        if (routine.Done || routine.Segment != segment || routine.LastFrame == frame)
                            continue;
                        if (routine.WaitingFor.Key != 0 && IsRunning(routine.WaitingFor))
                            continue;
                        if (LocalTime < routine.WaitUntil)
                            continue;
                        Step(routine);
                    }
                    timing._routines.RemoveAll(r => r.Done);
                }
            }
            finally
            {
                _currentSegment = previousSegment;
            }
        }
    }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int Key;

        internal CoroutineHandle(int key)
        {
            Key = key;
        }

        // Setting it to false kills the coroutine.
        public bool IsRunning
        {
            get { return Timing.IsRunning(this); }
            set
            {
                if (!value)
                    Timing.KillCoroutines(this);
            }
        }

        public bool Equals(CoroutineHandle other) => Key == other.Key;
        public override bool Equals(object other) => other is CoroutineHandle handle && Equals(handle);
        public override int GetHashCode() => Key;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.Key == b.Key;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.Key != b.Key;
        public override string ToString() => "CoroutineHandle " + Key;
    }
}

namespace MEC.Extensions
{
    // The status controllers import this namespace; the extension methods they reach live in
    // MECExtensionMethods (global namespace, as in MEC).
    internal static class ExtensionsNamespace
    {
    }
}
