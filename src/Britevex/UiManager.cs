/*
 * Keeps the modal dialogs of one scene. ShowModalPrefabByName instantiates the dialog prefab
 * Prefab/Ui/Dialog/<name> under the dialog root ("GUICanvas/Dialog" under the scene's "GUI"
 * object), calls its OnShow with the parameter and returns its handle; while a dialog of that name
 * is open, a second one is refused (null) unless MultiDialog is given. A dialog shown with
 * Minimize stays inactive, and counts as minimised, until ShowMinimizeModal brings it back.
 * HideModal closes one dialog: OnHide, the return value, Visible = false, the Hidden callback, and
 * then the dialog object is destroyed. BlackCurtain is art only (a dimmed backdrop). The roots are
 * looked up when first used, so the scene's objects may be created in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    public class UiManager
    {
        [Flags]
        public enum ModalOption
        {
            BlackCurtain = 1,
            Minimize = 2,
            MultiDialog = 4,
        }

        private class Modal
        {
            public string Name;
            public UiDialogHandle Handle;
            public bool IsMinimized;
        }

        private const string DialogPrefabPath = "Prefab/Ui/Dialog/";

        private static readonly ILog logger = LogManager.GetLogger("UiManager");

        /// <summary>
        /// Open dialogs in the order they were shown; the last one is the top.
        /// </summary>
        private readonly List<Modal> modalList = new List<Modal>();

        private GameObject guiRoot;
        private GameObject guiDialogRoot;

        public GameObject GuiRoot
        {
            get
            {
                if (guiRoot == null)
                {
                    guiRoot = GameObject.Find("GUI");
                }
                return guiRoot;
            }
        }

        public GameObject GuiDialogRoot
        {
            get
            {
                if (guiDialogRoot == null)
                {
                    guiDialogRoot = GuiRoot.transform.Find("GUICanvas/Dialog").gameObject;
                }
                return guiDialogRoot;
            }
        }

        public UiDialogHandle ShowModalPrefabByName(string prefabName, ModalOption option = 0, object param = null)
        {
            if ((option & ModalOption.MultiDialog) == 0 && modalList.Exists(m => m.Name == prefabName))
            {
                return null;
            }

            var go = G.ResourceManager.Instantiate(DialogPrefabPath + prefabName, GuiDialogRoot.transform);
            var dialog = go != null ? go.GetComponent<UiDialog>() : null;
            if (dialog == null)
            {
                logger.ErrorFormat("ShowModalPrefabByName no dialog in {0}", prefabName);
                if (go != null)
                {
                    UnityEngine.Object.Destroy(go);
                }
                return null;
            }

            var modal = new Modal
            {
                Name = prefabName,
                Handle = new UiDialogHandle { Dialog = dialog, Visible = true },
                IsMinimized = (option & ModalOption.Minimize) != 0,
            };
            modalList.Add(modal);

            dialog.OnShow(param);
            if (modal.IsMinimized)
            {
                go.SetActive(false);
            }
            return modal.Handle;
        }

        public void HideModal(UiDialog dialog, object returnValue)
        {
            // A dialog that is no longer open (hidden twice, or by HideModalAll first) is ignored.
            var modal = modalList.Find(m => m.Handle.Dialog == dialog);
            if (modal == null)
            {
                return;
            }
            modalList.Remove(modal);

            dialog.OnHide();
            modal.Handle.ReturnValue = returnValue;
            modal.Handle.Visible = false;
            if (modal.Handle.Hidden != null)
            {
                modal.Handle.Hidden(dialog, returnValue);
            }
            UnityEngine.Object.Destroy(dialog.gameObject);
        }

        public void HideModalAll(UiDialog except = null)
        {
            foreach (var modal in modalList.ToArray())
            {
                if (modal.Handle.Dialog != except)
                {
                    HideModal(modal.Handle.Dialog, null);
                }
            }
        }

        /// <summary>
        /// Hides the top dialog that is not minimised.
        /// </summary>
        public void HideLastModal()
        {
            var modal = modalList.LastOrDefault(m => !m.IsMinimized);
            if (modal != null)
            {
                HideModal(modal.Handle.Dialog, null);
            }
        }

        /// <summary>
        /// Counts the minimised dialogs when isMinimized is true, else the ones on screen.
        /// </summary>
        public int GetModalCount(bool isMinimized = false)
        {
            return modalList.Count(m => m.IsMinimized == isMinimized);
        }

        public UiDialogHandle GetModalHandle<T>() where T : UiDialog
        {
            var modal = modalList.Find(m => m.Handle.Dialog is T);
            return modal != null ? modal.Handle : null;
        }

        public T FindFromDialogRoot<T>() where T : UiDialog
        {
            var handle = GetModalHandle<T>();
            return handle != null ? (T)handle.Dialog : null;
        }

        public void ShowMinimizeModal()
        {
            foreach (var modal in modalList.Where(m => m.IsMinimized).ToArray())
            {
                modal.IsMinimized = false;
                modal.Handle.Dialog.gameObject.SetActive(true);
            }
        }
    }
}
