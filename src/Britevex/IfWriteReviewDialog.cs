/*
 * Asks the player to rate the game. Close only hides the dialog, while the move button opens the
 * review page and then hides it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfWriteReviewDialog : UiDialog
    {
        protected override void Awake()
        {
            base.Awake();

            {
                Button closeButton = transform.Find("CloseButton").GetComponent<Button>();
                closeButton.onClick.AddListener(OnClickCloseButton);
            }

            {
                Button moveButton = transform.Find("MoveButton").GetComponent<Button>();
                moveButton.onClick.AddListener(OnClickMoveButton);
            }
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickMoveButton()
        {
            {
                // A true result from the network check ends the click here, so the review page
                // does not open and this dialog stays shown.
                if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
                {
                    return;
                }
            }
            G.SocialManager.TryOpenReviewPage();
            Hide();
        }
    }
}
