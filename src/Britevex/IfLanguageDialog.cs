/*
 * Language picker built on a ToggleGroup whose toggles are named after Language enum members.
 * OnShow preselects the current language. Apply either closes the dialog, switches the language
 * and moves to the patch scene, or shows a network warning when there is no internet, since a
 * change needs a download.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfLanguageDialog : UiDialog
    {
        private Button closeButton;
        private Button applyButton;
        private ToggleGroup toggleGroup;

        protected override void Awake()
        {
            base.Awake();

            closeButton = this.transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(this.OnClickCloseButton);

            this.toggleGroup = this.transform.Find("CountryList").GetComponent<ToggleGroup>();

            this.applyButton = this.transform.Find("ApplyButton").GetComponent<Button>();
            this.applyButton.onClick.AddListener(this.OnClickApplyButton);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickApplyButton()
        {
            // ActiveToggles is a lazy sequence; Count and First each enumerate it again.
            var activeToggles = this.toggleGroup.ActiveToggles();

            if (activeToggles.Count() > 0)
            {
                var toggle = activeToggles.First();
                var toggleName = toggle.name;
                // The toggle's GameObject name must match a Language member exactly, because
                // Enum.Parse throws on any other name.
                var language = (Language)System.Enum.Parse(typeof(Language), toggleName);
                if (G.Ac.AvailableInternet())
                {
                    if (G.MainContext.Language != language)
                    {
                        // Both buttons are disabled before leaving for the patch scene, so no
                        // further clicks can be handled during the scene change.
                        this.closeButton.interactable = false;
                        this.applyButton.interactable = false;

                        // The choice is saved now but not broadcast, because the scene change that
                        // follows reloads with the new language.
                        G.MainContext.SetLanguage(language, isSave: true, isNotify: false);
                        GameObject.Find("GameSceneObject").GetComponent<GameSceneObject>().GoPatchScene();
                    }
                    else
                    {
                        Hide();
                    }
                }
                else
                {
                    // With no connection the language is left unchanged and a network dialog
                    // explains that the language data must be downloaded.
                    var handle = G.UiManager.ShowModalPrefabByName("NetworkCheckDialog", UiManager.ModalOption.BlackCurtain);
                    if (handle != null)
                    {
                        var dialog = handle.Dialog as IfNetworkCheckDialog;
                        dialog.SetMessage(G.StringBag.Translate("#sb(LanguageDownloadMsg)"));
                    }
                }
            }
            else
            {
                Hide();
            }
        }

        public override void OnShow(object param)
        {
            // Looks up the toggle whose name equals the current language; in a ToggleGroup,
            // turning it on turns the others off.
            var toggle = this.toggleGroup.transform.Find(G.MainContext.Language.ToString());
            if (toggle != null)
            {
                toggle.GetComponent<Toggle>().isOn = true;
            }
        }
    }
}
