/*
 * Runs a modal that waits for internet access. On show and on retry it spins a wait image for 2
 * seconds, checks connectivity, and closes itself when the connection is back.
 * ShowNetworkCheckDialog opens it when offline and returns true so callers can abort their action.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Britevex
{
	using D = ItemData;
	
	
	//=========================================================================
	//
	//  IfNetworkCheckDialog
	//
	//=========================================================================
	public class IfNetworkCheckDialog : UiDialog
	{
		// Member reference
		private TextLocalizer messageText;
		private GameObject waitGo;
		private Image waitImage;
		private Button retryButton;
		
		
		// MonoBehaviour function
		protected override void Awake()
		{
			base.Awake();
			
			Button closeButton = transform.Find("CloseButton").GetComponent<Button>();
			closeButton.onClick.AddListener(OnClickCloseButton);
			
			messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();
			// Keeps the prefab's message so OnHide can restore it after SetMessage changed it.
			originalMessage = messageText.Text;

			waitGo      = transform.Find("Wait").gameObject;
			waitImage   = transform.Find("Wait/Image").GetComponent<Image>();
			retryButton = transform.Find("RetryButton").GetComponent<Button>();
			
			retryButton.onClick.AddListener(OnClickRetryButton);
		}
		
		
		// Event handler
		private void OnClickCloseButton()
		{
			StopWaitImage();
			
			Hide(null);
		}
		
		private void OnClickRetryButton()
		{
			StartCoroutine(StartCheck());
		}
		
		
		// Member function
		private string originalMessage;
		
		public override void OnShow(object param)
		{
			StartCoroutine(StartCheck());
		}
		
		public override void OnHide()
		{
			messageText.Text = originalMessage;
		}
		
		private IEnumerator StartCheck()
		{
			PlayWaitImage();
			
			yield return new WaitForSeconds(2.0f);
			
			// When still offline, the dialog stays open with the spinner stopped so the user can
			// retry or close.
			if(G.Ac.AvailableInternet()) {
				Hide(null);
			}
			
			StopWaitImage();
		}
		
		private void PlayWaitImage()
		{
			waitGo.SetActive(true);
			
			// Relative -360° per second, looped without end and with linear easing, gives a steady
			// spin until StopWaitImage kills it.
			waitImage.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, -360.0f), 1.0f).SetRelative().SetLoops(-1).SetEase(Ease.Linear);
		}
		
		private void StopWaitImage()
		{
			waitImage.transform.DOKill();
			waitGo.SetActive(false);
		}
		
		public void SetMessage(string message)
		{
			messageText.Text = message;
		}
		
		public static bool ShowNetworkCheckDialog()
		{
			if(!G.Ac.AvailableInternet()) {
				G.UiManager.ShowModalPrefabByName("NetworkCheckDialog", UiManager.ModalOption.BlackCurtain);
				return true;
			}
			
			return false;
		}
	}
}
