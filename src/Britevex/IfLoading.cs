/*
 * Loading screen with two modes: a full cover with a title image and progress bar, or a
 * spinner-only mode. Once the game has started it shows and hides itself on game-data load start
 * and finish events, and before that callers drive Show, SetProgressBar and Hide. Hiding can be
 * immediate or run through a transparent diamonds transition. A flag lets a Show made during that
 * transition cancel the pending hide. While enabled, it rebinds its canvas camera after every
 * scene load.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Britevex
{
    using Prime31.TransitionKit;
    using UnityEngine.SceneManagement;

    public class IfLoading : Windler
    {
        private GameObject cover;
        private Image titleImage;
        private Slider progressBar;
        private TextLocalizer progressText;
        private Transform waitImage;

        /// <summary>
        /// Set when a hide is requested and cleared by Show, so OnTransitionToHide only deactivates
        /// when no Show happened in between.
        /// </summary>
        private bool isTransitionToHide;

        protected override void Awake()
        {
            base.Awake();

            cover = transform.Find("Cover").gameObject;
            titleImage = transform.Find("Cover/TitleImage").GetComponent<Image>();
            progressBar = transform.Find("ProgressBar").GetComponent<Slider>();
            progressText = transform.Find("ProgressBar/Text").GetComponent<TextLocalizer>();
            waitImage = transform.Find("WaitImage");

            var versionText = transform.Find("VersionText").GetComponent<Text>();
            // Non-release builds append " Dev" after the version.
            versionText.text = string.Format("Ver. {0}{1}", G.Version, G.IsRelease ? string.Empty : " Dev");

            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart), this.OnGeGameDataLoadStart);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), this.OnGeGameDataLoadFinished);
        }

        protected override void OnDestroy()
        {
            // Handlers registered in Awake are removed here so the event system does not call back
            // into a destroyed object.
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart), this.OnGeGameDataLoadStart);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), this.OnGeGameDataLoadFinished);

            base.OnDestroy();
        }

        /// <summary>
        /// The sceneLoaded subscription only lasts while this object is active; Show reactivates
        /// it, which resubscribes.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += this.OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= this.OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Canvas canvas = GetComponent<Canvas>();
            GameObject guiCamera = GameObject.Find("GuiCamera");

            // Scenes without an object named GuiCamera fall back to Camera.main.
            canvas.worldCamera = guiCamera != null ? guiCamera.GetComponent<Camera>() : Camera.main;
        }

        private void OnGeGameDataLoadStart(GameEvent arg)
        {
            // Before the game has started these events are ignored, leaving the first load screen
            // to its explicit callers.
            if (G.MainContext.IsGameStarted == true)
            {
                this.Show(true);
            }
        }

        private void OnGeGameDataLoadFinished(GameEvent arg)
        {
            if (G.MainContext.IsGameStarted == true)
            {
                // Passing zero hides at once, with no transition.
                this.Hide(0f);
            }
        }

        public void Show(bool isLoadingIconMode)
        {
            // Always true, so the spinner is visible exactly when isLoadingIconMode is true.
            bool isLoadingMode = true;
            
            gameObject.SetActive(true);
            
            // Clearing the flag cancels any hide transition still in flight from an earlier Hide
            // call.
            isTransitionToHide = false;
            cover.SetActive(!isLoadingIconMode);

            Sprite titleSprite = G.ResourceManager.LoadSprite(
                string.Format("Ui/Etc/Title{0}", G.MainContext.Language.ToString()));
            if (titleSprite != null)
            {
                titleImage.sprite = titleSprite;
                titleImage.color = Color.white;
            }
            else
            {
                // When no title sprite exists for the current language, the image is made fully
                // transparent instead of showing a stale or empty sprite.
                titleImage.color = Color.clear;
            }
            
            progressBar.gameObject.SetActive(!isLoadingIconMode);
            waitImage.gameObject.SetActive(isLoadingIconMode == isLoadingMode);
            if (isLoadingIconMode == true)
            {
                // Old tweens are killed and the rotation reset so repeated Show calls do not stack
                // spins.
                waitImage.transform.DOKill();
                waitImage.localRotation = Quaternion.identity;
                // One full relative turn per second, looping forever with linear easing, gives a
                // steady spin until OnTransitionToHide kills it.
                waitImage.DOLocalRotate(-360 * Vector3.forward, 1f, RotateMode.Fast).SetRelative().SetLoops(-1)
                    .SetEase(Ease.Linear);
            }
        }

        public void SetProgressBar(float progress, string text)
        {
            // The value is assigned to the slider as given, and the text is passed through
            // TextLocalizer.
            progressBar.value = progress;
            progressText.Text = text;
        }

        public void Hide(float duration = 0f)
        {
            // Hiding an already inactive screen does nothing, so no stray transition starts.
            if (gameObject.activeSelf)
            {
                isTransitionToHide = true;

                if (duration <= 0f)
                {
                    OnTransitionToHide();
                }
                else
                {
                    // The diamond color is transparent, so the transition only delays the hide
                    // callback by the given duration without visibly covering the screen.
                    var transition = new DiamondsTransition()
                    {
                        diamondColor = Color.clear,
                        duration = duration,
                    };

                    TransitionKit.instance.transitionToNextFrame(transition, OnTransitionToHide);
                }
            }
        }

        private void OnTransitionToHide()
        {
            // If Show ran after Hide started, the flag is false and the screen stays visible.
            if (isTransitionToHide == true)
            {
                gameObject.SetActive(false);
                // The spinner's infinite tween is stopped along with the screen so it does not
                // keep running while hidden.
                waitImage.transform.DOKill();
                isTransitionToHide = false;
            }
        }
    }
}
