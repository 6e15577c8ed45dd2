/*
 * Logo scene: plays the first Animation found under the GUI root along with the logo sound, polls
 * each frame until the animation stops, then fades to PatchScene.
 */
using Prime31.TransitionKit;
using UnityEngine;
using System.Collections;

namespace Britevex
{
    public class LogoSceneObject : SceneObject
    {
        private void Awake()
        {
            this.OnActive();
        }

        private IEnumerator Start()
        {
            OnStart();
            Animation ciAnimation = G.UiManager.GuiRoot.GetComponentInChildren<Animation>();
            ciAnimation.Play();
            G.SoundManager.Play("logo", false);
            // Checked once per frame, so a looping animation would keep the scene here.
            while (ciAnimation.isPlaying)
            {
                yield return null;
            }
            TransitionKit.instance.transitionToNextScene("PatchScene", new FadeTransition());
        }

        private void Update()
        {
            OnUpdate();
        }
    }
}
