/*
 * Shows a two-mode unlock dialog. Setup shows exactly one of the FarmlandUnlock and
 * EmptyFarmlandUnlock panels, fills both message texts and stores an optional callback. The move
 * button runs that callback and then hides the dialog; the close button only hides it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfUnlockDialog : UiDialog
    {
        Action clickMoveButton;

        protected override void Awake()
        {
            base.Awake();

            Button closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            Button moveButton = transform.Find("MoveButton").GetComponent<Button>();
            moveButton.onClick.AddListener(OnClickMoveButton);
        }

        void OnClickCloseButton()
        {
            Hide();
        }

        void OnClickMoveButton()
        {
            // The callback stays null if Setup was never called, so the move button then just
            // hides the dialog.
            if (clickMoveButton != null) clickMoveButton();
            Hide();
        }

        public void Setup(Type type, string spritePath, string mainMsg, string subMsg, Action clickMoveButton)
        {
            // Both panels are toggled on every call, so reusing the dialog with a different Type
            // never leaves the previous panel visible.
            GameObject farmlandUnlock = transform.Find("FarmlandUnlock").gameObject;
            GameObject emptyFarmlandUnlock = transform.Find("EmptyFarmlandUnlock").gameObject;
            farmlandUnlock.SetActive(type == Type.FarmlandUnlock);
            emptyFarmlandUnlock.SetActive(type == Type.EmptyFarmlandUnlock);

            if (type == Type.FarmlandUnlock)
            {
                Image image = farmlandUnlock.transform.Find("FarmlandImage").GetComponent<Image>();
                image.sprite = G.ResourceManager.LoadSprite(spritePath);
                image.SetNativeSize();
                // SetNativeSize first sizes the image to the sprite's pixel size, and the fixed
                // 0.47 scale then shrinks it uniformly, whatever size the sprite is.
                image.rectTransform.localScale = Vector3.one * 0.47f;
            }

            TextLocalizer mainMessageText = transform.Find("MainMessageText").GetComponent<TextLocalizer>();
            TextLocalizer subMessageText = transform.Find("SubMessageText").GetComponent<TextLocalizer>();
            mainMessageText.Text = mainMsg;
            subMessageText.Text = subMsg;

            this.clickMoveButton = clickMoveButton;
        }

        public enum Type
        {
            FarmlandUnlock,
            EmptyFarmlandUnlock,
        }
    }
}
