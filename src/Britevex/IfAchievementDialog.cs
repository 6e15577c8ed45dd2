/*
 * Shows an achievement's name, description and gem reward, with a close button and a Facebook
 * share button. After a share, the dialog hides only if the share reports success.
 */
namespace Britevex
{
    using UnityEngine;
    using UnityEngine.UI;

    public class IfAchievementDialog : UiDialog
    {
        protected override void Awake()
        {
            base.Awake();
            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);
            // 페북 공유 
            var shareButton = transform.Find("ShareButton").GetComponent<Button>();
            shareButton.onClick.AddListener(OnClickShareButton);
        }

        public void Setup(AchievementData data)
        {
            var mainMessage = transform.Find("MainMessageText").GetComponent<TextLocalizer>();
            // The #sb(...) wrapper is handed to TextLocalizer as a string bag key.
            mainMessage.Text = string.Format("#sb({0})", data.Name);
            var subMessage = transform.Find("SubMessageText").GetComponent<TextLocalizer>();
            // The description is translated here so the value can be formatted in with thousands
            // separators, for example 12345 becomes "12,345".
            subMessage.Text = G.StringBag.TranslateFormat(string.Format("#sb({0})", data.Desc), data.ValueDec.ToString("#,0"));
            var rewardGemText = transform.Find("Background/Reward/Gem").GetComponent<TextLocalizer>();
            rewardGemText.Text = string.Format("+{0}", data.Gem);

            // 공유 보상 
            var shareRewardGemText = transform.Find("ShareButton/Gem").GetComponent<TextLocalizer>();
            // The share reward label is always "+1", whatever the achievement data holds.
            shareRewardGemText.Text = string.Format("+{0}", 1);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickShareButton()
        {
            // The callback is bound to this dialog through UiDialogAction, and if the share fails
            // the dialog stays open.
            var action = UiDialogAction<bool>.Create(this, null, isSuccess =>
            {
                if (isSuccess)
                {
                    Hide();
                }
            });
            FacebookHelper.TryShare(SNSShareType.Achievement, (isSuccess) =>
            {
                // 실패 시 보상 지급을 할 수 없으니 건너 뛰기
                action.Call(isSuccess);
            });
        }
    }
}
