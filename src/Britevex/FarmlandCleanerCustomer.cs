/*
 * Plain holder of references to one cleaner entry's UI: root object, icon image, localized name,
 * message, description and button texts, and a video button.
 */
namespace Britevex
{
    using UnityEngine;
    using UnityEngine.UI;

    public class FarmlandCleanerCustomer
    {
        public GameObject    CleanerGo;
        public Image         CleanerIconImage;
        public TextLocalizer CleanerNameText;
        public TextLocalizer CleanerMessageText;
        public TextLocalizer CleanerDescText;
        public TextLocalizer CleanerMoneyButtonText;
        public TextLocalizer CleanerGemButtonText;
        public Button        CleanerVideoButton;
    }
}
