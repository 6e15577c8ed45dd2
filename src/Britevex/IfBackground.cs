/*
 * Shows a normal or a debuff background to match the current buff, and keeps a particle overlay
 * for the jackpot or regular buff. Buff state is 1 for an active buff, -1 for an active debuff and
 * 0 for none. Once loaded, a change into or out of debuff runs a one-second wind mask wipe before
 * the final switch. Other changes switch at once. While the normal background is active, a
 * coroutine flies a bird across it at intervals.
 */
namespace Britevex
{
    using DG.Tweening;
    using System.Collections;
    using UnityEngine;

    public class IfBackground : Windler
    {
        public GameObject NormalGo;

        public GameObject DebuffGo;

        private GameObject birdAnimationGo;

        private Coroutine birdCoroutine;

        private Transform birdTr;

        private Vector3 startPoint;

        private Vector3 endPoint;

        private ParticleSystem buffOverlay;

        private Tweener bgTransitionTween;

        /// <summary>
        /// This is the state last applied by ChangeBackground, and it is compared with the live
        /// state to decide whether a wipe is needed.
        /// </summary>
        private int curBuffState;

        protected override void Awake()
        {
            base.Awake();
            birdAnimationGo = transform.Find("BirdAnimation").gameObject;
            birdTr = transform.Find("BirdAnimation/Bird");
            endPoint = transform.Find("BirdAnimation/EndPoint").localPosition;
            // The bird's position as placed in the scene is saved here and reused as the start of
            // every flight.
            startPoint = birdTr.localPosition;
        }

        private void Start()
        {
            foreach (var item in NormalGo.transform.Find("Farmland/GrassField"))
            {
                var anim = (item as Transform).GetComponent<Animation>();
                foreach (AnimationState state in anim)
                {
                    // Each grass animation gets a random speed so the clips do not move in
                    // lockstep.
                    state.speed = Random.Range(0.8f, 1.0f);
                }
            }
            ChangeBackground();
        }

        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeJackpotBuffChanged), OnGeJackpotBuffChanged);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeJackpotBuffChanged), OnGeJackpotBuffChanged);
            // Unity stops the coroutine on disable, so the handle is cleared to let
            // ChangeBackground start a new bird loop.
            birdCoroutine = null;
        }

        private void OnGeBuffChanged(GameEvent arg)
        {
            // The wipe runs only when the debuff side changes. For example, stored 1 with live -1
            // wipes, while 0 to 1 switches at once.
            if (G.MainContext.IsLoaded && ((GetBuffState() == -1 && curBuffState != -1) || (GetBuffState() != -1 && curBuffState == -1)))
            {
                ChangeBackgroundWithTransition();
            }
            else
            {
                ChangeBackground();
            }
        }

        private void OnGeJackpotBuffChanged(GameEvent arg)
        {
            ApplyBuffOverlay();
        }

        private int GetBuffState()
        {
            var buff = G.MainContext.GetBuff();
            // An inactive buff gives 0 whatever its debuff flag says.
            return buff.IsActive ? (buff.IsDebuff ? -1 : 1) : 0;
        }

        private void ApplyBuffOverlay()
        {
            string buffEffect = null;
            var jackpotBuff = G.MainContext.GetJackpotBuff();
            var buffState = GetBuffState();
            // The jackpot overlay takes precedence over the buff or debuff overlay.
            if (jackpotBuff.IsActive)
            {
                buffEffect = "BuffJackpot";
            }
            else if (buffState != 0)
            {
                buffEffect = buffState == 1 ? "BuffOverlay" : "DebuffOverlay";
            }
            if (buffOverlay != null)
            {
                // The existing overlay is kept when its object name starts with the wanted effect
                // name, and is despawned otherwise or when no effect is wanted.
                if (string.IsNullOrEmpty(buffEffect) || !buffOverlay.gameObject.name.StartsWith(buffEffect))
                {
                    ParticleUtil.Despawn(buffOverlay);
                    buffOverlay = null;
                }
            }
            if (buffOverlay == null && !string.IsNullOrEmpty(buffEffect))
            {
                buffOverlay = ParticleUtil.Spawn(buffEffect, this.transform);
            }
        }

        private void ChangeBackground()
        {
            ClearBackgroundTransition();
            curBuffState = GetBuffState();
            // The buff state and the no-buff state both use the normal background.
            NormalGo.SetActive(curBuffState == 0 || curBuffState == 1);
            DebuffGo.SetActive(curBuffState == -1);
            ApplyBuffOverlay();

            // The bird loop starts only when none is running, so repeated calls do not stack
            // coroutines.
            if (curBuffState == 0 || curBuffState == 1)
            {
                if (birdCoroutine == null)
                {
                    birdCoroutine = StartCoroutine(PlayBirdAnimation());
                }
            }
            else
            {
                if (birdCoroutine != null)
                {
                    StopCoroutine(birdCoroutine);
                    birdCoroutine = null;
                }
            }
        }

        private void ClearBackgroundTransition()
        {
            // When a wipe is in flight, masks are removed from both farmlands and the tween is
            // killed, so the next change starts from a clean state.
            if (bgTransitionTween != null)
            {
                WindMask.DetachFrom(NormalGo.transform.Find("Farmland").gameObject);
                WindMask.DetachFrom(DebuffGo.transform.Find("Farmland").gameObject);
                bgTransitionTween.Kill();
                bgTransitionTween = null;
            }
        }

        private void ChangeBackgroundWithTransition()
        {
            ClearBackgroundTransition();
            // The mask goes on the outgoing background's farmland, the normal one when entering
            // debuff. The incoming background is moved to first sibling so it draws behind.
            Transform targetTr = GetBuffState() == -1 ? NormalGo.transform : DebuffGo.transform;
            Transform beTargetTr = GetBuffState() == -1 ? DebuffGo.transform : NormalGo.transform;
            targetTr.gameObject.SetActive(true);
            beTargetTr.gameObject.SetActive(true);
            beTargetTr.SetAsFirstSibling();
            WindMask.DetachFrom(beTargetTr.Find("Farmland").gameObject);
            var mask0 = WindMask.AttachTo(targetTr.Find("Farmland").gameObject, 0f);
            // Progress goes from 0 to 1 over one second after a 0.15 s delay. On completion the
            // tween reference is cleared before ChangeBackground, so it is not detached or killed
            // again, and the final switch hides the outgoing background.
            bgTransitionTween = DOTween.To(() => mask0.Progress,
                v => mask0.Progress = v,
                1f,
                1f).SetDelay(0.15f)
                .OnComplete(() =>
                {
                    bgTransitionTween = null;
                    ChangeBackground();
                });
        }

        private IEnumerator PlayBirdAnimation()
        {
            // The first flight comes 10 seconds after the loop starts.
            yield return new WaitForSeconds(10f);
            // The loop ends once the normal background is no longer active.
            while (NormalGo.activeSelf)
            {
                // With no current farmland, the bird waits another 10 seconds before checking
                // again.
                if (G.MainContext.CurrentFarmland == null)
                {
                    yield return new WaitForSeconds(10f);
                }
                else
                {
                    G.SoundManager.Play("bird");
                    birdAnimationGo.SetActive(true);
                    birdTr.localPosition = startPoint;
                    birdTr.DOLocalMove(endPoint, 2f).SetEase(Ease.Linear);
                    yield return new WaitForSeconds(2f);
                    birdAnimationGo.SetActive(false);
                    // The gap between flights is 10 to 15 seconds.
                    yield return new WaitForSeconds(10f + Random.Range(0f, 5f));
                }
            }
        }
    }
}
