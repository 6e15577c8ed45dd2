/*
 * UI scale effects as Transform and Button extensions. Each one kills the transform's running
 * tweens and resets its scale first, so repeated calls restart from the same state instead of
 * stacking.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public static class TweenHelper
    {
        public static Tweener PlayShow(this Transform t)
        {
            t.DOKill();
            t.localScale = Vector3.zero;
            return t.DOScale(1.0f, 0.3f)
                 .SetEase(Ease.OutBack);
        }
        public static Tweener PlayHide(this Transform t)
        {
            t.DOKill();
            t.localScale = Vector3.one;
            return t.DOScale(0.0f, 0.3f)
                  .SetEase(Ease.InBack);
        }
        public static Tweener PlayMagPunch(this Transform t)
        {
            t.DOKill();
            t.localScale = Vector3.one;
            // Punches 15% larger over 0.5 s with 6 vibrations and 0.5 elasticity, then returns to
            // scale one.
            return t.DOPunchScale(0.15f * Vector3.one, 0.5f, 6, 0.5f);
        }
        public static Tweener PlayMinPunch(this Transform t)
        {
            t.DOKill();
            t.localScale = Vector3.one;
            // The same punch, but shrinking instead of growing.
            return t.DOPunchScale(-0.15f * Vector3.one, 0.5f, 6, 0.5f);
        }
        public static Tweener PlayClick(this Button btn)
        {
            return btn.transform.PlayMinPunch();
        }
    }
}
