/*
 * Shows a confirmation dialog for selling one farmland. Setup must run before the sell button is
 * pressed, because it stores the farmland that OnClickSellButton later hands to the main context.
 * Setup also fills the image and message from that farmland's data and current level. A failed
 * sale keeps the dialog open and shows an error dialog, while a successful one hides it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
	public class IfSellFarmlandDialog : UiDialog
	{
		Farmland farmland;

		Image currentFarmlandImage;
		TextLocalizer messageText;

		//=================================================================================
		// Overrides/Overloads
		//=================================================================================

		protected override void Awake()
		{
			base.Awake();

			Button button = transform.Find("CloseButton").GetComponent<Button>();
			button.onClick.AddListener(OnClickCloseButton);

			currentFarmlandImage = transform.Find("Farmland/CurrentFarmland/Image").GetComponent<Image>();
			messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();

			Button sellButton = transform.Find("SellButton").GetComponent<Button>();
			sellButton.onClick.AddListener(OnClickSellButton);
		}

		//=================================================================================
		// Public Member Functions
		//=================================================================================

		public void Setup(Farmland farmland)
		{
			this.farmland = farmland;

			FarmlandData farmlandData = farmland.FarmlandData;

			currentFarmlandImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}", farmlandData.Id));
			currentFarmlandImage.SetNativeSize();
			// Native size is applied first and then scaled by 0.47, so a sprite 200 pixels wide
			// shows at 94 pixels.
			currentFarmlandImage.rectTransform.localScale = Vector3.one * 0.47f;

			string businessName = G.StringBag.TranslateFormat("#sb(Level_ds)", farmland.CurrentLevel, string.Format("#sb({0})", farmlandData.Name));
			// N0 adds group separators with no decimals, so a price of 1234567 is shown as
			// 1,234,567 in the current culture's format.
			string value = string.Format("{0:N0}", GameCalculator.CalcFarmlandSellPrice(farmlandData, farmland.CurrentLevel));
			messageText.Text = G.StringBag.TranslateFormat("#sb(SellBusinessMsg_ss)", businessName, value);
		}

		//=================================================================================
		// Private Member Functions
		//=================================================================================

		void OnClickCloseButton()
		{
			Hide();
		}

		void OnClickSellButton()
		{
			// On failure the dialog stays open behind the error dialog, and Hide(true) is reached
			// only when SellFarmland returns true.
			if (G.MainContext.SellFarmland(farmland) == false)
			{
				IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedFarmlandSell)", "#sb(OK)");
				return;
			}

			Hide(true);
		}
	}
} // namespace Britevex
