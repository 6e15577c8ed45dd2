/*
 * A reusable confirm modal with a title, a message, an OK button label and an optional callback.
 * ShowConfirmDialog opens the modal, or reuses one that is already open, and fills it in. OK runs
 * the callback and then hides, while close only hides.
 */
namespace Britevex
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class IfConfirmDialog : UiDialog
    {
        private TextLocalizer titleText;

        private TextLocalizer messageText;

        private TextLocalizer buttonText;

        private Action okCallback;

        protected override void Awake()
        {
            base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            titleText = transform.Find("TitleText").GetComponent<TextLocalizer>();
            messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();

            var okButton = transform.Find("OkButton").GetComponent<Button>();
            okButton.onClick.AddListener(OnClickOkButton);

            buttonText = okButton.transform.Find("Text").GetComponent<TextLocalizer>();
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickOkButton()
        {
            // The callback runs before Hide, so it still sees the dialog shown.
            if (okCallback != null)
            {
                okCallback();
            }
            Hide();
        }

        public void SetTitle(string title)
        {
            titleText.Text = title;
        }

        public void SetMessage(string message)
        {
            messageText.Text = message;
        }

        public void SetButtonText(string text)
        {
            buttonText.Text = text;
        }

        public void SetCallback(Action okCallback)
        {
            this.okCallback = okCallback;
        }

        public static void ShowConfirmDialog(string title, string message, string buttonText, Action okCallback = null)
        {
            var handle = G.UiManager.ShowModalPrefabByName("ConfirmDialog", UiManager.ModalOption.BlackCurtain);
            // A null handle is taken to mean the dialog is already open. The open modal is reused
            // and its texts and callback are overwritten.
            if (handle == null)
            {
                handle = G.UiManager.GetModalHandle<IfConfirmDialog>();
            }
            var dialog = handle.Dialog as IfConfirmDialog;
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetButtonText(buttonText);
            // Passing null clears any earlier callback, so OK then only hides the dialog.
            dialog.SetCallback(okCallback);
        }
    }
}
