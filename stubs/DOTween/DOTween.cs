// Stand-in for Demigiant's DOTween (DG.Tweening): tweens advanced from the frame loop with Time.deltaTime, eased, with loops, delays and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        static DOTween()
        {
            UnityPlayer.OnUpdate += Update;
            UnityPlayer.OnReset += EndAll;
        }

        // UnityPlayer.Reset(): the old run's tweens end without completing.
        private static void EndAll()
        {
            foreach (Tween tween in Active)
                tween.active = false;
            Active.Clear();
        }

        public static void Init()
        {
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Start(new Tweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Start(new Tweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Start(new Tweener<Color>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in Active.ToArray())
            {
                if (Equals(tween.target, targetOrId))
                {
                    if (complete)
                        tween.Complete();
                    tween.Kill();
                    count++;
                }
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] tweens = Active.ToArray();
            foreach (Tween tween in tweens)
            {
                if (complete)
                    tween.Complete();
                tween.Kill();
            }
            return tweens.Length;
        }

        private static Tweener Start(Tweener tween)
        {
            Active.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (Tween tween in Active.ToArray())
            {
                if (!tween.active || !tween.isPlaying)
                    continue;
                try
                {
                    tween.Advance(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Kill();
                }
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.OutBack:
                    const float c1 = 1.70158f;
                    return 1f + (c1 + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                default: return t;
            }
        }
    }

    public abstract class Tween
    {
        public object target;
        public bool active = true;
        public bool isPlaying = true;
        public bool isIndependentUpdate;
        public bool autoKill = true;
        public float duration;
        public float delay;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public Ease ease = Ease.OutQuad;
        public TweenCallback onComplete;
        public TweenCallback onUpdate;

        private float _elapsedDelay;
        private float _position;
        private int _completedLoops;
        private bool _started;
        private bool _complete;

        public bool IsActive() => active;

        public bool IsPlaying() => active && isPlaying;

        public bool IsComplete() => _complete;

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete)
                Complete();
            active = false;
            DOTween.Active.Remove(this);
        }

        // Jumps to the end value (the last loop's end for finite loops) and fires OnComplete.
        public void Complete()
        {
            if (!active || _complete)
                return;
            if (!_started)
            {
                _started = true;
                Begin();
            }
            bool backwards = loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0;
            Apply(backwards ? 0f : 1f);
            Finish();
        }

        internal void Advance(float deltaTime)
        {
            if (_elapsedDelay < delay)
            {
                _elapsedDelay += deltaTime;
                if (_elapsedDelay < delay)
                    return;
                deltaTime = _elapsedDelay - delay;
            }
            if (!_started)
            {
                _started = true;
                Begin();
            }
            _position += deltaTime;
            while (duration > 0f && _position >= duration && (loops < 0 || _completedLoops + 1 < loops))
            {
                _position -= duration;
                _completedLoops++;
            }
            bool done = loops >= 0 && _completedLoops + 1 >= loops && _position >= duration;
            float t = duration > 0f ? Math.Clamp(_position / duration, 0f, 1f) : 1f;
            if (loopType == LoopType.Yoyo && _completedLoops % 2 == 1)
                t = 1f - t;
            Apply(t);
            onUpdate?.Invoke();
            if (done)
                Finish();
        }

        private void Finish()
        {
            _complete = true;
            isPlaying = false;
            onComplete?.Invoke();
            if (autoKill)
                Kill();
        }

        protected abstract void Begin();

        protected abstract void Apply(float t);
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class Tweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly T _endValue;
        private readonly Func<T, T, float, T> _lerp;
        private T _startValue;

        public Tweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _lerp = lerp;
            this.duration = duration;
        }

        // The start value is read when the tween starts (after its delay), as DOTween does.
        protected override void Begin()
        {
            _startValue = _getter();
        }

        protected override void Apply(float t)
        {
            _setter(_lerp(_startValue, _endValue, DOTween.Evaluate(ease, t)));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        // loops -1 loops forever.
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            tween.loops = loops == 0 ? 1 : loops;
            tween.loopType = loopType;
            return tween;
        }

        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.isIndependentUpdate = isIndependentUpdate;
            return tween;
        }

        public static T SetAutoKill<T>(this T tween, bool autoKillOnCompletion = true) where T : Tween
        {
            tween.autoKill = autoKillOnCompletion;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onUpdate = action;
            return tween;
        }
    }
}
