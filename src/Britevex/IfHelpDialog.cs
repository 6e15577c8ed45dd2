/*
 * Dialog whose mail button opens the device's mail client with a prefilled issue report. SendMail
 * is static, which lets other screens such as the forced-quit overlay send a report with an
 * exception log attached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfHelpDialog : UiDialog
    {

        protected override void Awake()
        {
            base.Awake();

            var buttonClose = this.transform.Find("CloseButton").GetComponent<Button>();
            buttonClose.onClick.AddListener(this.OnClickCloseButton);

            var buttonMail = this.transform.Find("MailButton").GetComponent<Button>();
            buttonMail.onClick.AddListener(this.OnClickMailButton);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnClickMailButton()
        {
            SendMail();
        }

        /// <summary>
        /// The body starts with two empty lines, then a support notice in two languages, then
        /// version, device model and the user ID from ExternalServiceManager.GetSnuid. The
        /// exception line is added only when a non-empty log is given.
        /// </summary>
        public static void SendMail(string exceptionLog = null)
        {
            string addr = "support@helpdesk.example";
            string subject = "<Hello, Mr.Rich> Issue Report";

            System.Text.StringBuilder body = new System.Text.StringBuilder();
            body.AppendLine();
            body.AppendLine();
            body.AppendLine("Help Center supports English and Korean only.Thank you for understanding.");
            body.AppendLine("고객센터는 영어와 한국어를 지원합니다.양해를 부탁드립니다.");
            body.AppendLine("----------------------------------");
            body.AppendLine("Player Information");
            body.AppendLine(string.Format("- Version : {0}", G.Version));
            body.AppendLine(string.Format("- Device Model : {0}", SystemInfo.deviceModel));
            body.AppendLine(string.Format("- User ID : {0}", ExternalServiceManager.GetSnuid()));

            if (!string.IsNullOrEmpty(exceptionLog))
            {
                body.AppendLine(string.Format("- Exception : {0}", exceptionLog));
            }

            // Subject and body are placed into a mailto URI and the whole string is escaped with
            // Uri.EscapeUriString, so spaces and line breaks survive the hand-off to
            // Application.OpenURL.
            Application.OpenURL(Uri.EscapeUriString(string.Format("mailto:{0}?subject={1}&body={2}", addr, subject, body.ToString())));
        }
    }
}
