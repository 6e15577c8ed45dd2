/*
 * Shows an error overlay once G.IsForcedQuit is set and the game has started. Update reads
 * G.ForcedQuitMessage and asks GameConst.Data whether it maps to a known message. That answer
 * decides the text and which button panel is shown. Help mails the captured log through
 * IfHelpDialog.SendMail, and both Quit buttons exit the application.
 */
using UnityEngine.UI;

namespace Britevex
{
    public class IfForcedQuit : Windler
    {

        /// <summary>
        /// Kept on the instance so the Help button can mail the same log text that Update last
        /// displayed.
        /// </summary>
        private string logString { get; set; }

        protected override void Awake()
        {
            base.Awake();

            var helpButton = this.transform.Find("Frame/DefaultOption/HelpButton").GetComponent<Button>();
            helpButton.onClick.AddListener(this.OnClickHelpButton);

            var quitButton = this.transform.Find("Frame/DefaultOption/QuitButton").GetComponent<Button>();
            quitButton.onClick.AddListener(this.OnClickQuitButton);

            // Each option panel has its own Quit button, so both are wired to the same handler.
            var quitButton2 = this.transform.Find("Frame/HandledOption/QuitButton").GetComponent<Button>();
            quitButton2.onClick.AddListener(this.OnClickQuitButton);
        }

        private void Update()
        {
            // Until both flags hold, the overlay stays as it is; afterwards the text and panels
            // are rewritten every frame from the current message.
            if (!G.IsForcedQuit || !G.MainContext.IsGameStarted)
            {
                return;
            }

            this.logString = G.ForcedQuitMessage;
            string handledExceptionMessage = GameConst.Data.GetHandledExceptionMessage(this.logString);
            // A non-empty lookup result marks the exception as handled.
            bool isHandledException = handledExceptionMessage != string.Empty;
            string exceptionName = string.Empty;

            int exceptionIndex = this.logString.IndexOf("Exception");
            if (exceptionIndex >= 0)
            {
                // The 9 added to the index is the length of "Exception", so the cut keeps the type
                // name, e.g. "NullReferenceException: x" becomes "(NullReferenceException)".
                exceptionName = string.Format("({0})", this.logString.Substring(0, exceptionIndex + 9));
            }

            this.transform.Find("Frame/MessageText").GetComponent<TextLocalizer>().Text = isHandledException ? string.Format("#sb({0})", handledExceptionMessage) : "An unknown error occurred";
            this.transform.Find("Frame/ExceptionNameText").GetComponent<TextLocalizer>().Text = exceptionName;
            this.transform.Find("Frame").gameObject.SetActive(true);
            this.transform.Find("Curtain").gameObject.SetActive(true);
            // Unhandled errors show DefaultOption with Help and Quit, while handled ones show
            // HandledOption with only Quit.
            this.transform.Find("Frame/DefaultOption").gameObject.SetActive(!isHandledException);
            this.transform.Find("Frame/HandledOption").gameObject.SetActive(isHandledException);
        }

        private void OnClickHelpButton()
        {
            IfHelpDialog.SendMail(this.logString);
        }

        private void OnClickQuitButton()
        {
            UnityEngine.Application.Quit();
        }
    }
}
