// Working replacement for DOTween (DG.Tweening): the DO* shortcuts the game calls on transforms, rigidbodies,
// materials and UI.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using MoveTween = DG.Tweening.Core.TweenerCore<UnityEngine.Vector3, UnityEngine.Vector3, DG.Tweening.Plugins.Options.VectorOptions>;
using RotateTween = DG.Tweening.Core.TweenerCore<UnityEngine.Quaternion, UnityEngine.Vector3, DG.Tweening.Plugins.Options.QuaternionOptions>;
using FloatTween = DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>;
using ColorTween = DG.Tweening.Core.TweenerCore<UnityEngine.Color, UnityEngine.Color, DG.Tweening.Plugins.Options.ColorOptions>;
using PathTween = DG.Tweening.Core.TweenerCore<UnityEngine.Vector3, UnityEngine.Vector3[], DG.Tweening.Plugins.Options.PathOptions>;
using AnchorTween = DG.Tweening.Core.TweenerCore<UnityEngine.Vector2, UnityEngine.Vector2, DG.Tweening.Plugins.Options.VectorOptions>;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- Transform ----

        public static MoveTween DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.position, v => target.position = v, endValue, duration);

        /// <summary>
        /// This stub ignores the snapping argument here and in every other shortcut that takes one.
        /// DOTween rounds the tweened values to whole numbers when snapping is true.
        /// </summary>
        public static MoveTween DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(target, () => target.position, v => target.position = v, 0, endValue, duration);

        public static MoveTween DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(target, () => target.position, v => target.position = v, 1, endValue, duration);

        public static MoveTween DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static MoveTween DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);

        public static RotateTween DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        public static RotateTween DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Value(new TweenerCore<Quaternion, Quaternion, NoOptions>(), target, () => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.SlerpUnclamped);

        public static MoveTween DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static MoveTween DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static MoveTween DOScaleX(this Transform target, float endValue, float duration)
            => Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);

        public static MoveTween DOScaleY(this Transform target, float endValue, float duration)
            => Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration, vibrato, elasticity);

        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
            => Blend(target, (was, now) => target.position += now - was, byValue, duration);

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
            => Blend(target, (was, now) => target.localPosition += now - was, byValue, duration);

        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
            => Blend(target, (was, now) => target.rotation = Turn(was, now) * target.rotation, byValue, duration);

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
            => Blend(target, (was, now) => target.localRotation = Turn(was, now) * target.localRotation, byValue, duration);

        public static PathTween DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => Path(target, () => target.position, v => target.position = v, path, duration, pathType, resolution);

        public static PathTween DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => Path(target, () => target.localPosition, v => target.localPosition = v, path, duration, pathType, resolution);

        public static int DOKill(this Component target, bool complete = false)
            => DOTween.Kill(target, complete);

        // ---- RectTransform, UI ----

        public static AnchorTween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Value(new AnchorTween(), target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static AnchorTween DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Value(new AnchorTween(), target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, Lerp);

        public static FloatTween DOFillAmount(this Image target, float endValue, float duration)
            => Value(new FloatTween(), target, () => target.fillAmount, f => target.fillAmount = f, Math.Clamp(endValue, 0f, 1f), duration, Lerp);

        public static FloatTween DOValue(this Slider target, float endValue, float duration, bool snapping = false)
            => Value(new FloatTween(), target, () => target.value, f => target.value = f, endValue, duration, Lerp);

        // ---- Rigidbody ----

        public static MoveTween DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.position, v => target.position = v, endValue, duration);

        /// <summary>
        /// This method and the Rigidbody DOMove above write the body's position and rotation
        /// directly. DOTween moves a rigidbody through Rigidbody.MovePosition and MoveRotation
        /// instead.
        /// </summary>
        public static RotateTween DORotate(this Rigidbody target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        // ---- Material ----

        public static ColorTween DOColor(this Material target, Color endValue, float duration)
            => Value(new ColorTween(), target, () => target.color, c => target.color = c, endValue, duration, LerpColor);

        public static ColorTween DOColor(this Material target, Color endValue, string property, float duration)
            => Value(new ColorTween(), target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, LerpColor);

        public static FloatTween DOFloat(this Material target, float endValue, string property, float duration)
            => Value(new FloatTween(), target, () => target.GetFloat(property), f => target.SetFloat(property, f), endValue, duration, Lerp);

        // ---- Builders ----

        /// <summary>
        /// A tween of one value from its start (read when the tween starts) to end; lerp takes loop + eased
        /// time so incremental loops carry on. From() swaps the ends at once.
        /// </summary>
        internal static R Value<R, T>(R t, object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp) where R : Tweener
        {
            DOTween.Add(t, target, duration);
            T a = default, b = end;
            bool isFrom = false;
            t.begin = () =>
            {
                if (!isFrom)
                {
                    a = get();
                }
            };
            t.apply = (e, k) => set(lerp(a, b, e + k));
            t.from = () =>
            {
                isFrom = true;
                a = end;
                b = get();
                set(end);
            };
            return t;
        }

        private static MoveTween V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
            => Value(new MoveTween(), target, get, set, end, duration, (a, b, t) => a + (b - a) * t);

        /// <summary>Tweens one axis (0 = x, 1 = y) only, so tweens of the other axes can run alongside.</summary>
        private static MoveTween Axis(object target, Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration)
            => Value(new MoveTween(), target, () => axis == 0 ? get().x : get().y, f =>
            {
                Vector3 v = get();
                set(axis == 0 ? new Vector3(f, v.y, v.z) : new Vector3(v.x, f, v.z));
            }, end, duration, Lerp);

        private static RotateTween Rotate(object target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
        {
            var t = DOTween.Add(new RotateTween(), target, duration);
            Quaternion q0 = Quaternion.identity;
            Vector3 e0 = Vector3.zero, change = end;
            t.begin = () =>
            {
                q0 = get();
                e0 = q0.eulerAngles;
                if (mode == RotateMode.Fast)
                {
                    change = new Vector3(Wrap(end.x - e0.x), Wrap(end.y - e0.y), Wrap(end.z - e0.z));
                }
                else if (mode == RotateMode.FastBeyond360)
                {
                    change = end - e0;
                }
            };
            t.apply = (e, k) =>
            {
                Vector3 d = change * (e + k);
                set(mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(d) * q0
                    : mode == RotateMode.LocalAxisAdd ? q0 * Quaternion.Euler(d)
                    : Quaternion.Euler(e0 + d));
            };
            return t;
        }

        /// <summary>An oscillation around the start value that dies out and ends where it began.</summary>
        private static Tweener Punch(object target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var t = DOTween.Add(new Tweener(), target, duration);
            Vector3 a = Vector3.zero;
            t.begin = () => a = get();
            t.apply = (e, k) =>
            {
                float s = e >= 1f ? 0f : MathF.Sin(e * MathF.PI * (Math.Max(vibrato, 1) + 1)) * (1f - e);
                set(a + punch * (s < 0f ? s * elasticity : s));
            };
            return t;
        }

        /// <summary>Applies only the change since the last frame, so several blendable tweens add up.</summary>
        private static Tweener Blend(object target, Action<Vector3, Vector3> move, Vector3 by, float duration)
        {
            var t = DOTween.Add(new Tweener(), target, duration);
            Vector3 last = Vector3.zero, change = by;
            t.apply = (e, k) =>
            {
                Vector3 now = change * (e + k);
                move(last, now);
                last = now;
            };
            t.from = () =>
            {
                move(Vector3.zero, by);
                change = -by;
            };
            return t;
        }

        private static PathTween Path(object target, Func<Vector3> get, Action<Vector3> set, Vector3[] path, float duration, PathType type, int resolution)
        {
            var t = DOTween.Add(new PathTween(), target, duration);
            List<Vector3> points = null;
            float[] lengths = null;
            t.begin = () =>
            {
                var way = new List<Vector3> { get() };
                way.AddRange(path);
                points = type == PathType.CatmullRom ? CatmullRom(way, Math.Max(resolution, 2)) : way;
                lengths = new float[points.Count];
                for (int i = 1; i < points.Count; i++)
                {
                    lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
                }
            };
            t.apply = (e, k) =>
            {
                float d = Math.Clamp(e, 0f, 1f) * lengths[lengths.Length - 1];
                int i = 1;
                while (i < points.Count - 1 && lengths[i] < d)
                {
                    i++;
                }
                if (points.Count < 2)
                {
                    set(points[0]);
                    return;
                }
                float span = lengths[i] - lengths[i - 1];
                set(span <= 0f ? points[i] : points[i - 1] + (points[i] - points[i - 1]) * ((d - lengths[i - 1]) / span));
            };
            return t;
        }

        /// <summary>Samples a Catmull-Rom spline through the waypoints (ends doubled as control points).</summary>
        private static List<Vector3> CatmullRom(List<Vector3> w, int steps)
        {
            var result = new List<Vector3> { w[0] };
            for (int i = 0; i < w.Count - 1; i++)
            {
                Vector3 p0 = w[Math.Max(i - 1, 0)], p1 = w[i], p2 = w[i + 1], p3 = w[Math.Min(i + 2, w.Count - 1)];
                for (int s = 1; s <= steps; s++)
                {
                    float u = (float)s / steps, u2 = u * u, u3 = u2 * u;
                    result.Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3));
                }
            }
            return result;
        }

        private static float Lerp(float a, float b, float t)
            => a + (b - a) * t;

        private static Color LerpColor(Color a, Color b, float t)
            => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        private static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees > 180f ? degrees - 360f : degrees < -180f ? degrees + 360f : degrees;
        }

        private static Quaternion Turn(Vector3 was, Vector3 now)
            => Quaternion.Euler(now) * Quaternion.Inverse(Quaternion.Euler(was));
    }
}
