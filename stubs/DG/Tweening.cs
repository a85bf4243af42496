// Stand-in for Demigiant's DOTween (DG.Tweening), not DOTween's code: only the tweens and calls src/ makes.
// Tweens are advanced once per frame from the engine stand-in's frame loop (UnityEngine.Host.Frame), on
// scaled time, or unscaled time after SetUpdate(true), and really move their target's values. A tween
// reads its start value when it first runs. A tween whose target object was destroyed stops quietly.
// Tweens put into a Sequence are driven by it and are no longer found by DOKill on their targets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        OutBack
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal Ease ease;
        internal bool isIndependentUpdate;
        internal TweenCallback onComplete;
        internal bool isActive = true;
        internal bool isSequenced;
        private float _elapsed;

        /// <summary>Stops the tween; with complete, it first jumps to its end and runs OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!isActive || isSequenced) return;
            if (complete)
            {
                Complete();
                return;
            }

            isActive = false;
            TweenRunner.Remove(this);
        }

        /// <summary>Puts the tween at the given time (0..duration) from its start.</summary>
        internal abstract void Goto(float time);

        /// <summary>True when a target of this tween was destroyed before the tween finished.</summary>
        internal abstract bool TargetDestroyed();

        internal void Advance(float deltaTime)
        {
            _elapsed += deltaTime;
            // A tiny tolerance, so a duration of n fixed frame steps ends on the n-th frame.
            if (_elapsed >= duration - 1e-5f) Complete();
            else Goto(_elapsed);
        }

        internal void Complete()
        {
            Goto(duration);
            isActive = false;
            TweenRunner.Remove(this);
            onComplete?.Invoke();
        }

        /// <summary>The eased progress (0..1) at the given fraction of the duration.</summary>
        internal float Evaluate(float fraction)
        {
            float t = Mathf.Clamp01(fraction);
            switch (ease)
            {
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.OutBack:
                    const float overshoot = 1.70158f;
                    float u = t - 1f;
                    return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                default:
                    return t;
            }
        }

        internal static bool IsDestroyed(object target) => target is UnityEngine.Object o && o == null;
    }

    /// <summary>A tween of one value, moved from where it is when the tween first runs to its end value.</summary>
    public class Tweener : Tween
    {
        // Reads the start value and returns what applies the tween at a fraction (0..1) of its duration.
        private readonly Func<Tweener, Action<float>> _startup;
        private Action<float> _apply;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            ease = Ease.OutQuad;
            _startup = startup;
            TweenRunner.Add(this);
        }

        internal override void Goto(float time)
        {
            _apply ??= _startup(this);
            _apply(duration > 0f ? time / duration : 1f);
        }

        internal override bool TargetDestroyed() => IsDestroyed(target);
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float Start;
            public Tween Tween;
            public bool Done;
        }

        private readonly List<Item> _items = new();
        private float _lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
            TweenRunner.Add(this);
        }

        /// <summary>Adds the tween after everything already in the sequence.</summary>
        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Adds the tween to start with the one added last.</summary>
        public Sequence Join(Tween t) => Insert(_lastStart, t);

        public Sequence AppendInterval(float interval)
        {
            _lastStart = duration;
            duration += interval;
            return this;
        }

        private Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.isActive || t.isSequenced) return this;
            TweenRunner.Remove(t);
            t.isSequenced = true;
            _items.Add(new Item { Start = atPosition, Tween = t });
            _lastStart = atPosition;
            duration = Mathf.Max(duration, atPosition + t.duration);
            return this;
        }

        internal override void Goto(float time)
        {
            float at = duration > 0f ? Evaluate(time / duration) * duration : 0f;
            foreach (var item in _items)
            {
                if (item.Done || at < item.Start) continue;
                float local = at - item.Start;
                if (local >= item.Tween.duration - 1e-5f || time >= duration)
                {
                    item.Tween.Goto(item.Tween.duration);
                    item.Done = true;
                    item.Tween.isActive = false;
                    item.Tween.onComplete?.Invoke();
                }
                else
                {
                    item.Tween.Goto(local);
                }
            }
        }

        internal override bool TargetDestroyed()
        {
            foreach (var item in _items)
            {
                if (!item.Done && item.Tween.TargetDestroyed()) return true;
            }

            return false;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after the delay; unscaled time unless ignoreTimeScale is false.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var sequence = new Sequence().AppendInterval(delay);
            sequence.isIndependentUpdate = ignoreTimeScale;
            sequence.onComplete = callback;
            return sequence;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>True: the tween runs on unscaled time, so it goes on while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                Vector3 from = target.localScale;
                Vector3 to = Vector3.one * endValue;
                return p => target.localScale = Vector3.LerpUnclamped(from, to, tw.Evaluate(p));
            });

        /// <summary>Turns each axis the short way round to the end angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                Vector3 from = target.localEulerAngles;
                Vector3 change = new Vector3(ShortAngle(from.x, endValue.x), ShortAngle(from.y, endValue.y), ShortAngle(from.z, endValue.z));
                return p => target.localEulerAngles = from + change * tw.Evaluate(p);
            });

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                Vector2 from = target.anchoredPosition;
                return p => target.anchoredPosition = from + (endValue - from) * tw.Evaluate(p);
            });

        /// <summary>Moves only the Y of anchoredPosition; X stays whatever it is.</summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                float from = target.anchoredPosition.y;
                return p =>
                {
                    Vector2 position = target.anchoredPosition;
                    position.y = Mathf.LerpUnclamped(from, endValue, tw.Evaluate(p));
                    target.anchoredPosition = position;
                };
            });

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                float from = target.alpha;
                return p => target.alpha = Mathf.LerpUnclamped(from, endValue, tw.Evaluate(p));
            });

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            new Tweener(target, duration, tw =>
            {
                float from = target.volume;
                return p => target.volume = Mathf.LerpUnclamped(from, endValue, tw.Evaluate(p));
            });

        /// <summary>
        /// Shakes localPosition around where it starts: the offsets alternate in direction, are spread
        /// by randomness (0..180) and shrink towards the end when fadeOut; the last point is the start.
        /// A float strength shakes X and Y.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            float spread = Mathf.Clamp01(randomness / 180f);
            var offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                float sign = i % 2 == 0 ? 1f : -1f;
                float size = fadeOut ? (float)(count - 1 - i) / (count - 1) : 1f;
                offsets[i] = new Vector3(
                    strength.x * sign * (1f - 2f * spread * UnityEngine.Random.value),
                    strength.y * sign * (1f - 2f * spread * UnityEngine.Random.value),
                    strength.z * sign * (1f - 2f * spread * UnityEngine.Random.value)) * size;
            }

            offsets[count - 1] = Vector3.zero;
            return Path(target, duration, offsets, snapping, () => target.localPosition, v => target.localPosition = v);
        }

        /// <summary>
        /// Punches localScale towards start + punch, then swings back and forth with shrinking size
        /// (elasticity 0..1 sets how far it swings past the start) and ends at the start scale.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                float size = (float)(count - 1 - i) / (count - 1);
                offsets[i] = punch * size * (i % 2 == 0 ? 1f : -Mathf.Clamp01(elasticity));
            }

            offsets[count - 1] = Vector3.zero;
            return Path(target, duration, offsets, false, () => target.localScale, v => target.localScale = v);
        }

        /// <summary>Kills the tweens that target this component; with complete, they jump to their end first.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);

        /// <summary>
        /// Goes through start + offsets[i], one equal segment each, the tween's ease applied within each
        /// segment.
        /// </summary>
        private static Tweener Path(object target, float duration, Vector3[] offsets, bool snapping, Func<Vector3> get, Action<Vector3> set) =>
            new Tweener(target, duration, tw =>
            {
                Vector3 origin = get();
                return p =>
                {
                    float scaled = Mathf.Clamp01(p) * offsets.Length;
                    int index = Math.Min((int)scaled, offsets.Length - 1);
                    Vector3 previous = index == 0 ? Vector3.zero : offsets[index - 1];
                    Vector3 value = origin + Vector3.LerpUnclamped(previous, offsets[index], tw.Evaluate(scaled - index));
                    if (snapping) value = new Vector3(MathF.Round(value.x), MathF.Round(value.y), MathF.Round(value.z));
                    set(value);
                };
            });

        private static float ShortAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f) delta -= 360f;
            if (delta < -180f) delta += 360f;
            return delta;
        }
    }

    /// <summary>The running tweens, advanced once per frame from Host.Frame.</summary>
    internal static class TweenRunner
    {
        private static readonly List<Tween> _tweens = new();

        internal static void Add(Tween tween)
        {
            // Re-subscribing keeps exactly one handler, even if the host cleared its subscribers.
            Host.Frame -= OnFrame;
            Host.Frame += OnFrame;
            _tweens.Add(tween);
        }

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        /// <summary>Drops every tween without finishing it (Host.Reset, between tests).</summary>
        internal static void Clear() => _tweens.Clear();

        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.isActive && ReferenceEquals(tween.target, target))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }

            return killed;
        }

        private static void OnFrame()
        {
            // Tweens made while these run (by OnComplete callbacks) start moving next frame.
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.isActive) continue;
                try
                {
                    if (tween.TargetDestroyed())
                    {
                        tween.isActive = false;
                        Remove(tween);
                        continue;
                    }

                    tween.Advance(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    tween.isActive = false;
                    Remove(tween);
                    Debug.LogException(e);
                }
            }
        }
    }
}
