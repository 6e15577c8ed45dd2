/*
 * Runs an in-app purchase offer dialog. Awake wires the close and buy buttons and starts three
 * tween sequences: a looping outline color cycle, a bonus text that blinks three times, and a
 * repeating pulse on the buy button. Setup must run before a purchase, since it stores the item
 * that OnClickBuyButton passes to the purchase call, and it also writes the price into the button
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Britevex
{
    public class IfNoAdChanceDialog : UiDialog
    {
        private Outline chanceText2Outline;
        private GameObject bonusTextGo;
        private ItemData itemData;

        protected override void Awake()
        {
            base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            chanceText2Outline = transform.Find("Content/ChanceText2").GetComponent<Outline>();
            // The outline moves through three colors at 0.2 s each, starting from its current
            // color; Yoyo loops then play them back in reverse, forever.
            DOTween.Sequence()
                .Append(
                    DOTween.To(() => chanceText2Outline.effectColor, c => chanceText2Outline.effectColor = c, new Color(1f, 0.25f, 0.25f), 0.2f)
                    .SetEase(Ease.Linear)
                )
                .Append(
                    DOTween.To(() => chanceText2Outline.effectColor, c => chanceText2Outline.effectColor = c, new Color(0.5f, 1f, 0f), 0.2f)
                    .SetEase(Ease.Linear)
                )
                .Append(
                    DOTween.To(() => chanceText2Outline.effectColor, c => chanceText2Outline.effectColor = c, new Color(0f, 1f, 1f), 0.2f)
                    .SetEase(Ease.Linear)
                )
                .SetLoops(-1, LoopType.Yoyo);

            bonusTextGo = transform.Find("Content/BonusText").gameObject;
            // Visibility is driven by tweening an integer between 1 and 0 over 0.5 s, and only 1
            // keeps the text active. Three Restart loops give three hide-and-show cycles, about 3
            // s in all, after which the text stays visible.
            DOTween.Sequence()
                .Append(
                    DOTween.To(() => bonusTextGo.activeSelf ? 1 : 0, v => bonusTextGo.SetActive(v == 1 ? true : false), 0, 0.5f)
                    .SetEase(Ease.Linear)
                )
                .Append(
                    DOTween.To(() => bonusTextGo.activeSelf ? 1 : 0, v => bonusTextGo.SetActive(v == 1 ? true : false), 1, 0.5f)
                    .SetEase(Ease.Linear)
                )
                .SetLoops(3); // 보너스 텍스트가 3번 깜빡이면 액션 끝

            var buyButton = transform.Find("Content/BuyButton").GetComponent<Button>();
            buyButton.onClick.AddListener(OnClickBuyButton);
            // The button waits 1 s, then grows to 1.03 times its size and back over 0.4 s; with
            // Yoyo the reverse play also includes the interval, so pulses come in back-to-back
            // pairs between pauses.
            DOTween.Sequence()
                .AppendInterval(1f)
                .Append(
                    DOTween.To(() => buyButton.transform.localScale, v => buyButton.transform.localScale = v, Vector3.one * 1.03f, 0.2f)
                )
                .Append(
                    DOTween.To(() => buyButton.transform.localScale, v => buyButton.transform.localScale = v, Vector3.one, 0.2f)
                )
                .SetLoops(-1, LoopType.Yoyo);
        }

        private void OnClickCloseButton()
        {
            this.Hide();
        }

        private void OnClickBuyButton()
        {
            // The dialog hides whether or not BuyProduct succeeds; on failure the message dialog
            // is opened first.
            var result = G.IapManager.BuyProduct(itemData);
            if (!result)
            {
                IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedBuyIapProduct)", "#sb(OK)");
            }

            this.Hide();
        }

        public void Setup(ItemData itemData, string iapProductIsoCurrencyCode, string iapProductLocalizedPriceString)
        {
            this.itemData = itemData;

            var buyButtonText = transform.Find("Content/BuyButton/Text").GetComponent<TextLocalizer>();
            // The label reads currency code, localized price and the localized suffix, e.g. "USD
            // 0.99" followed by the NoAdChanceBuy text.
            buyButtonText.Text = string.Format("{0} {1} #sb(NoAdChanceBuy)", iapProductIsoCurrencyCode, iapProductLocalizedPriceString);

            // SetNoAdChanceAvailableTime is called on every Setup, whether or not a purchase
            // follows.
            G.MainContext.SetNoAdChanceAvailableTime();
        }
    }
}
