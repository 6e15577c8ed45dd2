/*
 * Base class for modal dialogs. Subclasses override the OnShow and OnHide hooks. Every hide path,
 * including the delayed one, ends in the UI manager's HideModal with an optional return value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public class UiDialog : Windler
    {
        /// <summary>
        /// Show 될때 매개변수 또는 URL 등으로 추가정보를 처리할때 override 해서 사용합니다.
        /// </summary>
        public virtual void OnShow(object param)
        {
        }

        /// <summary>
        /// Show 된 대화 상자가 hide 될때 처리할 일이 있을때 override 해서 사용합니다.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// 대화상자를 숨깁니다.
        /// </summary>
        public void Hide(object returnValue = null)
        {
            G.UiManager.HideModal(this, returnValue);
        }

        /// <summary>
        /// 대화상자를 숨깁니다.
        /// </summary>
        public void OnDialogCloseButtonClick()
        {
            Hide();
        }

        /// <summary>
        /// 지정한 시간만큼 기다린 뒤 대화상자를 숨깁니다.
        /// </summary>
        /// <param name='seconds'>
        /// 닫힐때까지 걸리는 시간 (초단위).
        /// </param>
        public void Hide(float seconds)
        {
            // The delayed hide always passes a null return value, and it stops if this object is
            // deactivated before the wait ends.
            StartCoroutine(HideCoroutine(seconds));
        }

        private IEnumerator HideCoroutine(float seconds)
        {
            // Waits in scaled game time, so a time scale of zero keeps the dialog open.
            yield return new WaitForSeconds(seconds);
            Hide();
        }
    }
}
