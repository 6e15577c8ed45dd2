// Stand-in for DOTween (DG.Tweening): the static entry points the game calls, the getter/setter
// delegates, the ease maths, and the hidden component on a DontDestroyOnLoad object, created on
// first use, whose Update advances every running tween by Time.deltaTime. A tween whose target was
// destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options { }

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (customEase != null) return customEase(time, duration, overshootOrAmplitude, period);
            float t = time / duration, s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutElastic: return OutElastic(t, duration, s, period);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                default: return 1f - (1f - t) * (1f - t); // OutQuad, the default ease
            }
        }

        // Amplitude a, period p in seconds (0: 0.3 of the duration).
        static float OutElastic(float t, float duration, float a, float p)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            p = p == 0f ? 0.3f : p / duration;
            float s = a < 1f ? p / 4f : p / (2f * (float)Math.PI) * (float)Math.Asin(1f / a);
            a = Math.Max(a, 1f);
            return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * 2 * Math.PI / p) + 1f;
        }

        static float OutBounce(float t)
        {
            const float k = 7.5625f, w = 2.75f;
            if (t < 1f / w) return k * t * t;
            if (t < 2f / w) { t -= 1.5f / w; return k * t * t + 0.75f; }
            if (t < 2.5f / w) { t -= 2.25f / w; return k * t * t + 0.9375f; }
            t -= 2.625f / w;
            return k * t * t + 0.984375f;
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    /// <summary>
    /// Eleven eases only, with no Unset first, so their integer values differ from those of
    /// DOTween's Ease enum.
    /// </summary>
    public enum Ease { Linear, InSine, OutQuad, InOutQuad, InCubic, OutCubic, InBack, OutBack, OutElastic, InBounce, OutBounce }
    /// <summary>
    /// No Incremental, which DOTween's LoopType has.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// Only Fast of DOTween's rotate modes.
    /// </summary>
    public enum RotateMode { Fast }

    public static class DOTween
    {
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;

        // Running tweens that no sequence holds.
        static readonly List<Tween> tweens = new List<Tween>();
        static Runner runner;

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTween<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTween<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTween<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTween<Color>(getter, setter, endValue, duration, (a, b, t) =>
                new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t));
        }

        public static Tweener To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration)
        {
            return new ValueTween<Rect>(getter, setter, endValue, duration, (a, b, t) => Rect.MinMaxRect(
                a.xMin + (b.xMin - a.xMin) * t, a.yMin + (b.yMin - a.yMin) * t, a.xMax + (b.xMax - a.xMax) * t, a.yMax + (b.yMax - a.yMax) * t));
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return To(() => getter().a, a => { Color c = getter(); c.a = a; setter(c); }, endValue, duration);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                // Matches by target only, since these tweens carry no id; DOTween's Kill also
                // matches an id set with SetId.
                if (!t.killed && t.target == targetOrId) { t.Kill(complete); n++; }
            }
            return n;
        }

        public static bool IsTweening(object targetOrId)
        {
            return tweens.Exists(t => !t.killed && t.target == targetOrId);
        }

        sealed class Runner : MonoBehaviour
        {
            void Update()
            {
                float dt = Time.deltaTime;
                foreach (Tween t in tweens.ToArray())
                {
                    if (t.killed) continue;
                    if (t.target is UnityEngine.Object o && o == null) t.killed = true;
                    else t.Update(dt);
                }
                tweens.RemoveAll(t => t.killed);
            }
        }
    }
}
