/*
 * Tracks one shown dialog: the dialog itself, a callback for when it hides, its return value and
 * whether it is still visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    /// <summary>
    /// ui 핸들.
    /// </summary>
    public class UiDialogHandle
    {
        /// <summary>
        /// 대화상자.
        /// </summary>
        public UiDialog Dialog;

        /// <summary>
        /// 대화상자가 닫혔을때.
        /// </summary>
        public System.Action<UiDialog, object> Hidden;
        
        /// <summary>
        /// 반환값.
        /// </summary>
        public object ReturnValue;
        
        /// <summary>
        /// 표시 유무.
        /// </summary>
        public bool Visible;

        /// <summary>
        /// 기다린다.
        /// </summary>
        public IEnumerator WaitForHide()
        {
            // Yields once per frame until Visible turns false. If Visible is already false, it
            // ends at once.
            while (Visible)
            {
                yield return null;
            }
        }
    }
}
