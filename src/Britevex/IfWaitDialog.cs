/*
 * Shows a busy indicator. While the dialog is shown, an image spins endlessly. ShowPopup can
 * reveal a message popup on top with a quick scale-up. Hiding stops the spin and hides the popup
 * again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfWaitDialog : UiDialog
    {
        private Image waitImage;
        private GameObject popup;
        private TextLocalizer messageText;

        protected override void Awake()
        {
            base.Awake();

            popup = transform.Find("Popup").gameObject;
            popup.SetActive(false);
            waitImage = transform.Find("Popup/Image").GetComponent<Image>();
            messageText = transform.Find("Popup/Text").GetComponent<TextLocalizer>();
        }

        /// <summary>
        /// Turns the image -360 degrees relative to its current angle every second, looping forever
        /// with linear ease so the speed stays even.
        /// </summary>
        public override void OnShow(object param)
        {
            // 무한 회전.
            waitImage.transform
                .DOLocalRotate(new Vector3(0.0f, 0.0f, -360), 1.0f, RotateMode.Fast)
                .SetRelative(true)
                .SetLoops(-1)
                .SetEase(Ease.Linear);
        }

        public override void OnHide()
        {
            // 회전 중지.
            waitImage.transform.DOKill();
            popup.SetActive(false);
        }

        public void ShowPopup(string message)
        {
            messageText.Text = message;
            popup.SetActive(true);

            Transform t = popup.transform;
            // Kills any running scale tween first, so a repeated call restarts cleanly from 0.6.
            t.DOKill();
            t.localScale = 0.6f * Vector3.one;
            t.DOScale(1.0f, 0.2f).SetEase(Ease.OutCubic);
        }

        public void SetMessage(string message)
        {
            messageText.Text = message;
        }
    }
}
