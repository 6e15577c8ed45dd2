/*
 * Confirms a game reset. Reset closes every modal and this dialog, then reinitializes the main
 * context with the Reset reason, and then clears Game Center achievements. Close just hides the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    using Prime31;

    public class IfGameResetDialog : UiDialog
    {
        protected override void Awake()
        {
            base.Awake();

            var buttonClose = this.transform.Find("CloseButton").GetComponent<Button>();
            buttonClose.onClick.AddListener(this.OnClickCloseButton);

            var buttonReset = this.transform.Find("ResetButton").GetComponent<Button>();
            buttonReset.onClick.AddListener(this.OnClickResetButton);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickResetButton()
        {
            G.UiManager.HideModalAll();
            Hide();

            G.MainContext.Initialize(MainContext.InitializeReason.Reset);

            // Whether the achievement reset succeeds or fails is ignored, since the callback is
            // empty.
            UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ResetAllAchievements((isSuccess) =>
            {
            });
        }
    }
}
