/*
 * Animates one collected coin: Play stores the endpoints and duration and randomizes the motion,
 * then each Update advances one clock that drives both a spin and a path. The path pops along
 * popVelocity, slowing to rest at popDuration, then eases in toward endPos. The spin cycles
 * through the frames of a sprite sheet shared by all coins.
 */
using DG.Tweening;
using UnityEngine;

namespace Britevex
{
    public class Coin : MonoBehaviour
    {
        /// <summary>
        /// Static so the frames load once for every coin; filled on the first DoRotate call.
        /// </summary>
        static Sprite[] sprites = null;
        SpriteRenderer spriteRenderer = null;

        float totalDuration = 0.0f;
        float popDuration = 0.0f;
        float elapsedTime = 0.0f;

        float initialAngle = 0.0f;
        float goalAngle = 0.0f;

        Vector3 popVelocity = Vector3.zero;

        Vector3 endPos = Vector3.zero;
        Vector3 startPos = Vector3.zero;

        void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        void Update()
        {
            elapsedTime += Time.deltaTime;

            DoRotate();
            DoMove();
        }

        void DoRotate()
        {
            if (sprites == null)
            {
                sprites = Resources.LoadAll<Sprite>("Texture/Sprite/Coin");
            }

            // The spin ends at 90% of the duration, so the final stretch of flight shows a settled
            // frame.
            float durationForRotate = totalDuration * 0.9f;

            float t = Mathf.Clamp01(elapsedTime / durationForRotate);
            t = DG.Tweening.Core.Easing.EaseManager.Evaluate(Ease.OutQuad, null, t, 1.0f, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
            
            float angle = Mathf.Repeat(Mathf.Lerp(initialAngle, goalAngle, t), 360.0f);
            // With 8 frames, 100° gives round(2.22)=2, and 350° gives round(7.78)=8, which the
            // modulo wraps to frame 0.
            int index = Mathf.RoundToInt(angle * sprites.Length / 360.0f) % sprites.Length;
            spriteRenderer.sprite = sprites[index];
        }

        void DoMove()
        {
            if(elapsedTime < popDuration)
            {
                float t = elapsedTime / popDuration;
                // Speed falls linearly to zero. At t=1 this equals startPos + v·T/2, which is the
                // popPos used below, so the two phases join without a jump.
                transform.position = startPos + popVelocity * popDuration * t * (1.0f - 0.5f * t);
            }
            else
            {
                float t = Mathf.Clamp01((elapsedTime - popDuration) / (totalDuration - popDuration));
                t = DG.Tweening.Core.Easing.EaseManager.Evaluate(Ease.InCubic, null, t, 1.0f, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);

                Vector3 popPos = startPos + popVelocity * popDuration * 0.5f;

                transform.position = Vector3.Lerp(popPos, endPos, t);
            }
        }

        public void Play(Vector3 startPos, Vector3 endPos, float duration)
        {
            this.startPos = startPos;
            this.endPos = endPos;

            totalDuration = duration;

            transform.position = startPos;

            // Reset so the same coin can be replayed.
            elapsedTime = 0.0f;

            initialAngle = Random.Range(-180.0f, 180.0f);
            // Two full turns in a randomly chosen direction.
            goalAngle = 360.0f * (Random.Range(0, 2) == 0 ? 2 : -2);

            popVelocity.x = Random.Range(-200.0f, 200.0f);
            popVelocity.y = Random.Range(400.0f, 500.0f);
            popVelocity.z = 0.0f;

            popDuration = duration * Random.Range(0.3f, 0.4f);
        }
    }
}
