/*
 * Announces the player's current league with a matching icon and localized name. Move closes it
 * and opens the ranking dialog on tab page 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfLeaguePromotionDialog : UiDialog
    {
        protected override void Awake()
        {
            base.Awake();

            var buttonClose = this.transform.Find("CloseButton").GetComponent<Button>();
            buttonClose.onClick.AddListener(this.OnClickCloseButton);

            var buttonMove = this.transform.Find("MoveButton").GetComponent<Button>();
            buttonMove.onClick.AddListener(this.OnClickMoveButton);
        }

        public override void OnShow(object param)
        {
            // The league enum name drives both lookups: the sprite path is "Ui/Dialog/Rank"
            // followed by the name, and the text key wraps the same name in "#sb(...)", the form
            // also passed to G.StringBag.Translate elsewhere.
            League.T league = G.MainContext.GetLeauge();
            var leagueIcon = this.transform.Find("LeagueIcon").GetComponent<Image>();
            leagueIcon.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/Rank{0}", league.ToString()));

            var leagueName = this.transform.Find("LeagueNameText").GetComponent<TextLocalizer>();
            leagueName.Text = string.Format("#sb({0})", league.ToString());
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickMoveButton()
        {
            // This dialog is hidden before the ranking dialog opens so the two modals do not
            // stack.
            Hide();

            var handle = G.UiManager.ShowModalPrefabByName("RankingDialog", UiManager.ModalOption.BlackCurtain);
            if (handle != null)
            {
                // If the returned dialog is not an IfRankingDialog, the cast gives null.
                var dialog = handle.Dialog as IfRankingDialog;
                dialog.ActiveTabPage(2);
            }
        }
    }
}
