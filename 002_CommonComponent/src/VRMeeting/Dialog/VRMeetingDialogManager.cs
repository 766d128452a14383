using System;
using CommonComponent;
using UnityEngine;

namespace VRMeeting.Dialog
{
    /// <summary>
    /// Opens dialog prefabs of the UI asset bundle by name and calls back on their confirm button.
    /// </summary>
    public class VRMeetingDialogManager : MonoBehaviour
    {
        public enum DialogPriority
        {
            Normal,
            Error
        }

        public enum DialogType
        {
            Confirm,
            ConfirmCancel,
            AltatroConfirm
        }

        static VRMeetingDialogManager m_instance;
        public static VRMeetingDialogManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingDialogManager>();
                }
                return m_instance;
            }
        }

        public void OpenDialog(string dialogName, DialogPriority priority, DialogType type, string titleKey, string messageKey, string confirmKey, string cancelKey, Action onConfirm)
        {
            Debug.Log("[VRMeetingDialogManager::OpenDialog] " + dialogName + " " + priority + " " + type);
            VRMeetingDialog dialog = UiManager.Instance.ShowUiOnGenericLocation<VRMeetingDialog>(dialogName);
            if (null != dialog)
            {
                dialog.Init(dialogName, titleKey, messageKey, confirmKey, onConfirm);
            }
        }
    }

    /// <summary>
    /// A dialog on screen: its texts by localization key and its confirm button.
    /// </summary>
    public class VRMeetingDialog : MonoBehaviour
    {
        private string dialogName;
        private Action onConfirm;

        /// <summary>
        /// Shows the texts of the keys (a key with no text shows as itself).
        /// </summary>
        public void Init(string dialogName, string titleKey, string messageKey, string confirmKey, Action onConfirm)
        {
            this.dialogName = dialogName;
            this.onConfirm = onConfirm;
            Debug.Log($"[VRMeetingDialog::Init] {Localize(titleKey)}: {Localize(messageKey)} [{Localize(confirmKey)}]");
        }

        /// <summary>
        /// The confirm button: closes the dialog and calls back.
        /// </summary>
        public void OnConfirmButton()
        {
            UiManager.Instance.CloseUi(dialogName);
            onConfirm?.Invoke();
        }

        private static string Localize(string key)
        {
            return SmartLocalization.LanguageManager.Instance.GetTextValue(key) ?? key;
        }
    }
}
