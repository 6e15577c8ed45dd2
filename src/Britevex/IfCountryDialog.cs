/*
 * Lists every country as a toggle in one group, preselects the current country code and scrolls
 * toward it. Apply stores the chosen toggle's object name as the new country code.
 */
namespace Britevex
{
    using DG.Tweening;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class IfCountryDialog : UiDialog
    {
        public GameObject CountryItemPrefab;

        private ScrollRect scrollRect;

        private ToggleGroup toggleGroup;

        protected override void Awake()
        {
            base.Awake();
            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);
            scrollRect = transform.Find("CountryList").GetComponent<ScrollRect>();
            toggleGroup = scrollRect.content.GetComponent<ToggleGroup>();
            var applyButton = transform.Find("ApplyButton").GetComponent<Button>();
            applyButton.onClick.AddListener(OnClickApplyButton);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickApplyButton()
        {
            var activeToggles = toggleGroup.ActiveToggles();
            // With no toggle active, the country code is left unchanged.
            if (activeToggles.Count() > 0)
            {
                // OnShow names each item after its country code, so the toggle's name is the code.
                G.MainContext.CountryCode = activeToggles.First().name;
            }

            Hide();
        }

        /// <summary>
        /// Builds one item per code, reading CodeList and NameList at the same index.
        /// </summary>
        public override void OnShow(object param)
        {
            float curOffsetY = 0f;
            var size = scrollRect.GetComponent<RectTransform>().sizeDelta;
            var spacing = scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing;

            for (int i = 0; i < Country.CodeList.Count; i++)
            {
                var code = Country.CodeList[i];
                var item = G.ResourceManager.Instantiate(CountryItemPrefab, scrollRect.content);
                item.name = code;
                var toggle = item.GetComponent<Toggle>();
                toggle.group = toggleGroup;
                if (code == G.MainContext.CountryCode)
                {
                    toggle.isOn = true;
                    var minHeight = item.GetComponent<LayoutElement>().minHeight;
                    // This is the selected item's offset down the list. For example, i = 3,
                    // spacing 10 and minHeight 100 give 10*2 + 100*3 = 320.
                    curOffsetY = spacing * (i - 1) + minHeight * i;
                }
                var flagImage = item.transform.Find("NationalFlagImage").GetComponent<Image>();
                flagImage.sprite = G.ResourceManager.LoadSprite(GetNationalFlagImageName(code));
                var countryName = item.transform.Find("CountryNameText").GetComponent<TextLocalizer>();
                countryName.Text = Country.NameList[i];
            }
            // Scrolls only when the offset passes half the view height, then leaves the item about
            // 40% down. With height 600 and offset 320, 320 > 300, so the content moves to 320 -
            // 240 = 80 over 0.5 s.
            if (curOffsetY > size.y * 0.5f)
            {
                var contentRt = scrollRect.content.GetComponent<RectTransform>();
                contentRt.DOAnchorPosY(curOffsetY - size.y * 0.4f, 0.5f);
            }
        }

        public static string GetNationalFlagImageName(string countryCode)
        {
            // An unknown code falls back to the last entry's flag.
            int index = Country.CodeList.FindIndex(s => s == countryCode);
            if (index == -1)
            {
                index = Country.CodeList.Count - 1;
            }
            // The index is made 1-based and padded to two digits, so index 4 gives
            // "Ui/Dialog/IconFlag05".
            return string.Format("{0}{1:D2}", "Ui/Dialog/IconFlag", index + 1);
        }
    }
}
