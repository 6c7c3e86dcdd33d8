// Stand-in for DOTween (DG.Tweening): the Transform and Image shortcuts, tween settings and DOTween.Kill; tweens live in the World.
using System;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    /// <summary>
    /// Only four of DOTween's eases exist here, and Evaluate uses the OutQuad curve for any value
    /// it doesn't list.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutBack, OutBounce }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }
    public delegate void TweenCallback();

    /// <summary>
    /// Has no tween controls such as Kill, Pause or Complete, which DOTween provides as extension
    /// methods. Only DOTween.Kill stops a tween in this stub.
    /// </summary>
    public class Tween
    {
        internal Object target;
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool snapping, started, dead;
        internal object id;
        internal TweenCallback onComplete;
        internal Func<float[]> get;
        internal Action<float[]> set;
        internal float[] from, to;

        internal void Advance(float dt)
        {
            if (dead) return;
            if (!target) { dead = true; return; }
            elapsed += dt;
            if (elapsed < delay) return;
            if (!started) { started = true; from = get(); }
            float t = elapsed - delay;
            bool finished = loops >= 0 && t >= duration * loops;
            int loop;
            float frac;
            if (finished) { loop = loops - 1; frac = 1; }
            else if (duration <= 0) { loop = 0; frac = 1; }
            else { loop = (int)(t / duration); frac = (t - loop * duration) / duration; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) frac = 1 - frac;
            Apply(Evaluate(ease, frac));
            if (finished) Complete();
        }

        internal void Apply(float e)
        {
            var v = new float[to.Length];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = from[i] * (1 - e) + to[i] * e;
                if (snapping) v[i] = MathF.Round(v[i]);
            }
            set(v);
        }

        internal void Complete()
        {
            dead = true;
            if (onComplete != null) World.Run(() => onComplete());
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1; return 1 + u * u * ((s + 1) * u + s); }
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public sealed class Tweener : Tween { }

    public static class DOTween
    {
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in World.Require().Tweens.ToArray())
            {
                if (t.dead || !(Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) continue;
                n++;
                if (!complete) { t.dead = true; continue; }
                if (!t.started) { t.started = true; t.from = t.get(); }
                t.Apply(t.loops >= 0 && t.loopType == LoopType.Yoyo && t.loops % 2 == 0 ? 0 : 1);
                t.Complete();
            }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(Object target, float duration, float[] to, Func<float[]> get, Action<float[]> set, bool snapping = false)
        {
            var t = new Tweener { target = target, duration = duration, to = to, get = get, set = set, snapping = snapping };
            World.Require().Tweens.Add(t);
            return t;
        }

        static float[] V(Vector3 v) => new[] { v.x, v.y, v.z };
        static Vector3 V(float[] a) => new Vector3(a[0], a[1], a[2]);

        public static Tweener DOLocalMove(this Transform t, Vector3 to, float duration, bool snapping = false) =>
            To(t, duration, V(to), () => V(t.localPosition), v => t.localPosition = V(v), snapping);

        public static Tweener DOLocalMoveX(this Transform t, float to, float duration, bool snapping = false) =>
            To(t, duration, new[] { to }, () => new[] { t.localPosition.x }, v => { var p = t.localPosition; p.x = v[0]; t.localPosition = p; }, snapping);

        public static Tweener DOLocalMoveY(this Transform t, float to, float duration, bool snapping = false) =>
            To(t, duration, new[] { to }, () => new[] { t.localPosition.y }, v => { var p = t.localPosition; p.y = v[0]; t.localPosition = p; }, snapping);

        public static Tweener DOScale(this Transform t, Vector3 to, float duration) =>
            To(t, duration, V(to), () => V(t.localScale), v => t.localScale = V(v));

        public static Tweener DOScale(this Transform t, float to, float duration) => t.DOScale(new Vector3(to, to, to), duration);

        public static Tweener DOScaleX(this Transform t, float to, float duration) =>
            To(t, duration, new[] { to }, () => new[] { t.localScale.x }, v => { var s = t.localScale; s.x = v[0]; t.localScale = s; });

        // Euler angles are tweened as plain numbers, so FastBeyond360 turns by the full amount given.
        public static Tweener DORotate(this Transform t, Vector3 to, float duration, RotateMode mode = RotateMode.Fast) =>
            To(t, duration, V(to), () => V(t.localEulerAngles), v => t.localEulerAngles = V(v));

        public static Tweener DOFillAmount(this Image image, float to, float duration) =>
            To(image, duration, new[] { to }, () => new[] { image.fillAmount }, v => image.fillAmount = v[0]);

        public static Tweener DOColor(this Image image, Color to, float duration) =>
            To(image, duration, new[] { to.r, to.g, to.b, to.a }, () => { var c = image.color; return new[] { c.r, c.g, c.b, c.a }; },
                v => image.color = new Color(v[0], v[1], v[2], v[3]));
    }
}
