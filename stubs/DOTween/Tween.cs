// Working replacement for DOTween (DG.Tweening): tween types, sequences and eases, written from the game's calls.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween's Ease, this enum has no Elastic, Bounce or Flash eases, so the numeric
    /// values from InBack onward differ from the library's.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InBack, OutBack, InOutBack
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum PathType { Linear, CatmullRom }

    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public delegate void TweenCallback();

    /// <summary>
    /// Base of tweens and sequences. The timeline is "full position": time after the delay over all
    /// loops; Goto renders it (start values are read on the first render).
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayLeft, fullPos;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete, onUpdate;
        internal Sequence parent;
        internal bool active = true, playing = true, started, completed;

        internal Tween()
        {
        }

        /// <summary>Time within the current loop, delay excluded.</summary>
        public float position { get; internal set; }

        internal float Total => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal float NestedLength => delay + duration * Math.Max(loops, 1);

        internal bool Dead => target is UnityEngine.Object o && o == null;

        internal abstract void Begin();

        /// <summary>Shows loop k at normalized time t (yoyo already applied, not eased).</summary>
        internal abstract void Render(int k, float t);

        internal virtual void Rewind()
        {
            if (!Dead)
            {
                Render(0, 0f);
            }
        }

        internal void Goto(float pos)
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            fullPos = pos;
            bool done = loops >= 0 && pos >= Total;
            int k;
            float p;
            if (done)
            {
                k = Math.Max(loops, 1) - 1;
                p = duration;
            }
            else if (duration <= 0f)
            {
                k = 0;
                p = 0f;
            }
            else
            {
                k = (int)(pos / duration);
                p = pos - k * duration;
            }
            position = p;
            float t = duration > 0f ? p / duration : 1f;
            if (loopType == LoopType.Yoyo && (k & 1) == 1)
            {
                t = 1f - t;
            }
            if (!Dead)
            {
                Render(k, t);
            }
            Call(onUpdate);
            if (done && !completed)
            {
                completed = true;
                Call(onComplete);
            }
            else if (!done)
            {
                completed = false;
            }
        }

        internal void DoRestart(bool includeDelay)
        {
            if (!active || parent != null)
            {
                return;
            }
            if (started)
            {
                Rewind();
            }
            fullPos = 0f;
            position = 0f;
            completed = false;
            delayLeft = includeDelay ? delay : 0f;
            playing = true;
        }

        internal void DoKill(bool complete)
        {
            if (!active)
            {
                return;
            }
            if (complete && loops >= 0)
            {
                delayLeft = 0f;
                Goto(Total);
            }
            active = false;
            (this as Sequence)?.KillChildren();
        }

        /// <summary>
        /// A callback that throws does not stop the tweens (as in DOTween's safe mode); the first error of a frame
        /// is rethrown by the runner at the end of its update, so the engine reports it.
        /// </summary>
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        internal static Exception pending;

        internal static void Fail(Exception e)
        {
            if (pending == null)
            {
                pending = e;
            }
            else
            {
                UnityEngine.Debug.LogWarning("DOTween: " + e);
            }
        }
    }

    /// <summary>A tween of one value; the shortcut that makes it fills in how to read, show and reverse it.</summary>
    public class Tweener : Tween
    {
        internal Action begin, from;
        internal Action<float, int> apply;

        internal Tweener()
        {
        }

        internal override void Begin()
        {
            begin?.Invoke();
        }

        internal override void Render(int k, float t)
        {
            apply?.Invoke(Eases.Evaluate(ease, t), loopType == LoopType.Incremental ? k : 0);
        }
    }

    /// <summary>Runs tweens and callbacks at set times on one timeline; its items are driven by it alone.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastTime;
        private int lastLoop;
        internal float lastInsert;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal Sequence InsertAt(float at, Tween t, bool prepend = false)
        {
            if (t == null || !t.active || t.parent != null || t == this)
            {
                return this;
            }
            t.parent = this;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            float length = t.NestedLength;
            if (prepend)
            {
                foreach (Item it in items)
                {
                    it.at += length;
                }
                items.Insert(0, new Item { at = 0f, tween = t });
                duration += length;
            }
            else
            {
                items.Add(new Item { at = at, tween = t });
                duration = Math.Max(duration, at + length);
            }
            lastInsert = at;
            return this;
        }

        internal Sequence AddCallback(float at, TweenCallback callback)
        {
            items.Add(new Item { at = at, callback = callback });
            duration = Math.Max(duration, at);
            lastInsert = at;
            return this;
        }

        internal void KillChildren()
        {
            foreach (Item it in items)
            {
                it.tween?.DoKill(false);
            }
        }

        internal override void Begin()
        {
        }

        internal override void Rewind()
        {
            Move(lastTime, 0f);
            lastTime = 0f;
            lastLoop = 0;
        }

        internal override void Render(int k, float t)
        {
            float time = Eases.Evaluate(ease, t) * duration;
            if (k != lastLoop)
            {
                float end = loopType == LoopType.Yoyo && (lastLoop & 1) == 1 ? 0f : duration;
                Move(lastTime, end);
                lastTime = end;
                if (loopType != LoopType.Yoyo)
                {
                    Move(duration, 0f);
                    lastTime = 0f;
                }
                lastLoop = k;
            }
            Move(lastTime, time);
            lastTime = time;
        }

        /// <summary>Brings every item from sequence time a to b: forward in insertion order, backward in reverse.</summary>
        private void Move(float a, float b)
        {
            bool forward = b >= a;
            int n = items.Count;
            for (int j = 0; j < n && active; j++)
            {
                Item it = items[forward ? j : n - 1 - j];
                if (it.tween == null)
                {
                    if (forward && !it.fired && it.at <= b)
                    {
                        it.fired = true;
                        Call(it.callback);
                    }
                    else if (!forward && (it.at > b || b <= 0f))
                    {
                        it.fired = false;
                    }
                    continue;
                }
                Tween t = it.tween;
                float ct = b - it.at - t.delay;
                if (!t.active || (ct < 0f && !t.started))
                {
                    continue;
                }
                ct = Math.Clamp(ct, 0f, t.Total);
                if (!t.started || ct != t.fullPos)
                {
                    t.Goto(ct);
                }
            }
        }
    }

    internal static class Eases
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease <= Ease.Linear)
            {
                return t;
            }
            int family = (ease - Ease.InSine) / 3, variant = (ease - Ease.InSine) % 3;
            if (variant == 0)
            {
                return In(family, t);
            }
            if (variant == 1)
            {
                return 1f - In(family, 1f - t);
            }
            // InOutBack here mirrors the In curve with the same overshoot, while DOTween
            // multiplies the overshoot by 1.525 for InOutBack, so this version overshoots less
            // than the library does.
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        /// <summary>The "In" curve of each family (Sine, Quad, Cubic, Quart, Quint, Expo, Circ, Back).</summary>
        private static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case 6: return 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t));
                // The Back overshoot is fixed at 1.70158, which is DOTween's default; DOTween's
                // SetEase can take a different overshoot, but nothing here can change it.
                default: return t * t * (2.70158f * t - 1.70158f);
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A typed tweener as DOTween's shortcuts return it; the type arguments only name what is tweened.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        /// <summary>
        /// Unlike DOTween's TweenerCore, this class holds no getter, setter, start, end or options
        /// values; what it tweens lives only in the begin, from and apply delegates it inherits
        /// from Tweener.
        /// </summary>
        internal TweenerCore()
        {
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs are empty, unlike DOTween's, which hold settings such as snapping.
    /// </summary>
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct QuaternionOptions { }
    public struct ColorOptions { }
    public struct PathOptions { }
    public struct NoOptions { }
}
