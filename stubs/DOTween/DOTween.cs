// Working replacement for DOTween (DG.Tweening): the DOTween entry points, the per-frame runner and the
// settings and control extensions.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> live = new List<Tween>();
        private static bool hooked;

        public static Sequence Sequence()
            => Add(new Sequence(), null, 0f);

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => ShortcutExtensions.Value(new TweenerCore<float, float, FloatOptions>(), null, () => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => ShortcutExtensions.Value(new TweenerCore<int, int, NoOptions>(), null, () => getter(), v => setter(v), endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));

        /// <summary>Kills the running tweens made on target (not those nested in sequences); returns how many.</summary>
        public static int Kill(object target, bool complete = false)
            => target == null ? 0 : KillWhere(t => ReferenceEquals(t.target, target), complete);

        public static int KillAll(bool complete = false)
            => KillWhere(t => true, complete);

        private static int KillWhere(Predicate<Tween> match, bool complete)
        {
            int count = 0;
            foreach (Tween t in live.ToArray())
            {
                if (t.active && t.parent == null && match(t))
                {
                    t.DoKill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T t, object target, float duration) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                UnityEngine.Engine.afterUpdate += Update;
            }
            t.target = target;
            t.duration = duration;
            live.Add(t);
            return t;
        }

        /// <summary>Once a frame, after the scripts' Updates: every playing top-level tween moves on by scaled time.</summary>
        private static void Update()
        {
            float dt = UnityEngine.Time.deltaTime;
            int n = live.Count;
            for (int i = 0; i < n; i++)
            {
                Tween t = live[i];
                if (!t.active || t.parent != null || !t.playing)
                {
                    continue;
                }
                if (t.Dead)
                {
                    t.DoKill(false);
                    continue;
                }
                float step = dt;
                if (t.delayLeft > 0f)
                {
                    t.delayLeft -= step;
                    if (t.delayLeft > 0f)
                    {
                        continue;
                    }
                    step = -t.delayLeft;
                    t.delayLeft = 0f;
                }
                try
                {
                    t.Goto(t.fullPos + step);
                }
                catch (Exception e)
                {
                    Tween.Fail(e);
                    t.DoKill(false);
                }
                if (t.completed && t.loops >= 0)
                {
                    t.DoKill(false);
                }
            }
            live.RemoveAll(t => !t.active || t.parent != null);
            Exception error = Tween.pending;
            Tween.pending = null;
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// SetEase, SetLoops, SetDelay, OnComplete and OnUpdate in this stub skip DOTween's check
        /// for a null or killed tween. DOTween then returns the tween unchanged, while here a null
        /// tween throws.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>
        /// DOTween turns a loop count below -1 into -1. This stub stores such a count, for example
        /// -3, as given. In both, 0 becomes 1.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = t.delayLeft = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        /// <summary>Turns the tween around now: the target jumps to the given value and tweens back to where it was.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            if (!t.started)
            {
                t.from?.Invoke();
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
            => s.InsertAt(s.duration, t);

        public static Sequence Prepend(this Sequence s, Tween t)
            => s.InsertAt(0f, t, true);

        public static Sequence Join(this Sequence s, Tween t)
            => s.InsertAt(s.lastInsert, t);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
            => s.InsertAt(atPosition, t);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
            => s.AddCallback(s.duration, callback);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
            => s.AddCallback(atPosition, callback);

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.lastInsert = s.duration;
            s.duration += interval;
            return s;
        }
    }

    /// <summary>Control calls; like DOTween's they do nothing on a null or killed tween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.parent == null)
            {
                t.DoKill(complete);
            }
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.playing = false;
            }
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null)
            {
                return;
            }
            if (changeDelayTo >= 0f)
            {
                t.delay = changeDelayTo;
            }
            t.DoRestart(includeDelay);
        }
    }
}
