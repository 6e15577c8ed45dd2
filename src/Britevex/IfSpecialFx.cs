/*
 * Plays full-screen special effects in response to play-effect game events. It can show a blind
 * overlay for the event's duration, and for the jackpot type it adds a dropping banner effect,
 * three fireworks and a sound. Every spawned effect is tracked in fxList, and its tweens target
 * that effect. This lets ClearFxList complete and despawn them when a new jackpot starts or the
 * player taps the blind to cancel.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
	public class IfSpecialFx : Windler
	{
		//==============================================================================
		// Private Variables
		//==============================================================================

		GameObject blindGo;

		List<ParticleSystem> fxList = new List<ParticleSystem>();

		//==============================================================================
		// Overrides/Overloads
		//==============================================================================

		protected override void Awake()
		{
			base.Awake();

			blindGo = transform.Find("Blind").gameObject;

			Button button = blindGo.GetComponent<Button>();
			button.onClick.AddListener(OnClickCancelButton);
		}

		void OnEnable()
		{
			G.GameEventSystem.RegisterHandler(typeof(GePlaySpecialFx), OnGePlaySpecialFx);
		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GePlaySpecialFx), OnGePlaySpecialFx);
		}

		//==============================================================================
		// Event Handling
		//==============================================================================

		void OnGePlaySpecialFx(GameEvent arg)
		{
			GePlaySpecialFx ev = arg as GePlaySpecialFx;

			if (ev.ShowBlind)
			{
				// Stopping first ensures an earlier blind timer cannot hide the blind before this
				// event's duration ends.
				StopAllCoroutines();
				StartCoroutine(PlayBlindShowAndHide(ev.Duration));
			}

			switch (ev.FxType)
			{
				case SpecialFxType.Jackpot:
					PlayJackpotFx(ev.Duration);

					G.SoundManager.Play("jackpot");
					break;
			}
		}

		//==============================================================================
		// Private Member Functions
		//==============================================================================

		void ClearFxList()
		{
			foreach (ParticleSystem fx in fxList)
			{
				// DOKill with complete set to true finishes each sequence, so its OnComplete
				// despawns the effect before the list is cleared.
				fx.DOKill(true);
			}

			fxList.Clear();
		}

		void OnClickCancelButton()
		{
			ClearFxList();

			blindGo.SetActive(false);
			StopAllCoroutines();

			G.SoundManager.Stop("jackpot");
		}

		IEnumerator PlayBlindShowAndHide(float duration)
		{
			blindGo.SetActive(true);

			yield return new WaitForSeconds(duration);

			blindGo.SetActive(false);
		}

		void PlayJackpotFx(float duration)
		{
			ClearFxList();

			ParticleSystem jackpotFx = ParticleUtil.Spawn("Jackpot_A", blindGo.transform);
			fxList.Add(jackpotFx);
			jackpotFx.transform.localPosition += new Vector3(0f, 1000f);

			// The effect drops for 1 s, holds for the duration minus 2 s, then rises for 1 s. A
			// 5-second event holds for 3 seconds, so the sequence lasts exactly the duration.
			DOTween.Sequence()
			.Append(jackpotFx.transform.DOLocalMoveY(0f, 1f).SetEase(Ease.OutBounce))
			.AppendInterval(duration - 2f)
			.Append(jackpotFx.transform.DOLocalMoveY(1000f, 1f).SetEase(Ease.OutQuad))
			.OnComplete(() => ParticleUtil.Despawn(jackpotFx))
			.SetTarget(jackpotFx);

			// Firework
			Vector3[] pAry = new Vector3[] { new Vector3(-200f, 400f), new Vector3(200f, 400f), new Vector3(0f, -200f) };
			for (int i = 0; i < pAry.Length; ++i)
			{
				ParticleSystem fireworkFx = ParticleUtil.Spawn("Firework_A", blindGo.transform);
				fxList.Add(fireworkFx);
				fireworkFx.transform.localPosition += pAry[i];

				// Each firework starts 0.2 s after the previous one and then waits out the rest of
				// the duration, so all three end together. For example, the third starts at 0.4 s.
				DOTween.Sequence()
				.AppendInterval(i * 0.2f)
				.AppendCallback(() => fireworkFx.Play(true))
				.AppendInterval(duration - (i * 0.2f))
				.OnComplete(() => ParticleUtil.Despawn(fireworkFx))
				.SetTarget(fireworkFx);
			}
		}
	}
} // namespace Britevex
