// Stand-in for DOTween's extension methods (DG.Tweening): the settings chained on a tween, and the
// DO* shortcuts on Transform and RectTransform that the game calls. A shortcut's tween targets the
// component, so DOKill on that component kills it.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }

        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration).SetTarget(target);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.x, x => { Vector3 s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration).SetTarget(target);
        }

        // UI rotation: only the z angle (degrees) is tweened, read from and written to localRotation.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To(() => (float)(Math.Atan2(target.localRotation.z, target.localRotation.w) * 360 / Math.PI),
                z => target.localRotation = Quaternion.AngleAxis(z, Vector3.forward), endValue.z, duration).SetTarget(target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.y, y => { Vector2 p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration).SetTarget(target);
        }

        // Swings the scale by punch and back: vibrato half-waves that die out, the backswings scaled by elasticity.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new ValueTween<Vector3>(() => target.localScale, v => target.localScale = v, punch, duration, (s, p, t) =>
            {
                float w = (float)Math.Sin(t * vibrato * Math.PI) * (1f - t);
                return s + p * (w < 0f ? w * elasticity : w);
            }).SetTarget(target);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
        {
            return target.DOShakeScale(duration, new Vector3(strength, strength, strength), vibrato, randomness);
        }

        // Shakes each axis by up to its strength, vibrato times a second, fading out; randomness is not
        // used (the shake is a fixed wave per axis).
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
        {
            return new ValueTween<Vector3>(() => target.localScale, v => target.localScale = v, strength, duration, (s, k, t) =>
            {
                double a = 2 * Math.PI * vibrato * duration * t, f = 1 - t;
                return s + new Vector3((float)(k.x * Math.Sin(a) * f), (float)(k.y * Math.Sin(a + 2.1) * f), (float)(k.z * Math.Sin(a + 4.2) * f));
            }).SetTarget(target);
        }
    }
}
