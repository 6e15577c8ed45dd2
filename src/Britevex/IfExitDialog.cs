/*
 * Dialog with two buttons wired in Awake: the close button only hides it, while the OK button
 * hides it and then asks the application to quit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
	public class IfExitDialog : UiDialog
	{
		protected override void Awake()
		{
			base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(this.OnClickCloseButton);

            var okButton = transform.Find("OkButton").GetComponent<Button>();
			okButton.onClick.AddListener(this.OnClickOkButton);
		}

		private void OnClickCloseButton()
		{
			Hide();
		}

		private void OnClickOkButton()
		{
            Hide();
			Application.Quit();
		}

	}
}
