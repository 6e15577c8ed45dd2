// Stand-in for Prime31 TransitionKit (the game's fork): a transition covers the screen with the
// current frame, runs its delegate's onScreenObscured, then changes the scene through
// SceneManager.LoadScene (reporting progress) or runs the caller's action, and uncovers over the
// transition's duration. Headless there is nothing to draw, so the shaders are null.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Prime31.TransitionKit
{
    public class TransitionKit : MonoBehaviour
    {
        static TransitionKit _instance;
        int running;

        public static TransitionKit instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("TransitionKit");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<TransitionKit>();
                }
                return _instance;
            }
        }

        public static IEnumerator WaitForTransitionDone()
        {
            while (_instance != null && _instance.running > 0) yield return null;
        }

        public void transitionToNextScene(string sceneName, TransitionKitDelegate transition, Action<float> onProgress = null)
        {
            StartCoroutine(Run(transition, sceneName, onProgress, null));
        }

        public void transitionToNextFrame(TransitionKitDelegate transition, Action onScreenObscured)
        {
            StartCoroutine(Run(transition, null, null, onScreenObscured));
        }

        IEnumerator Run(TransitionKitDelegate transition, string sceneName, Action<float> onProgress, Action onScreenObscured)
        {
            running++;
            yield return null; // the current frame is taken as the cover
            if (transition != null) yield return StartCoroutine(transition.onScreenObscured(this));
            if (onScreenObscured != null) onScreenObscured();
            if (sceneName != null)
            {
                if (onProgress != null) onProgress(0f);
                SceneManager.LoadScene(sceneName);
                yield return null; // the new scene is built
                if (onProgress != null) onProgress(1f);
            }
            float duration = transition is FadeTransition f ? f.duration : transition is DiamondsTransition d ? d.duration : 0f;
            if (duration > 0f) yield return new WaitForSeconds(duration);
            running--;
        }
    }

    public class FadeTransition : TransitionKitDelegate
    {
        public float duration = 0.5f;

        public Shader shaderForTransition() { return null; }

        public IEnumerator onScreenObscured(TransitionKit transitionKit) { yield break; }
    }

    public class DiamondsTransition : TransitionKitDelegate
    {
        public Color diamondColor;
        public float duration = 0.5f;

        public Shader shaderForTransition() { return null; }

        public IEnumerator onScreenObscured(TransitionKit transitionKit) { yield break; }
    }
}
