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
            Debug.Log("[VRMeetingDialogManager::OpenDialog] " + dialogName + " " + priority + " " + messageKey);
            VRMeetingDialog dialog = UiManager.Instance.ShowUiOnGenericLocation<VRMeetingDialog>(dialogName);
            if (null != dialog)
            {
                dialog.Init(dialogName, priority, type, titleKey, messageKey, confirmKey, cancelKey, onConfirm);
            }
        }
    }

    /// <summary>
    /// A dialog on screen: its texts by localization key and its confirm and cancel buttons.
    /// </summary>
    public class VRMeetingDialog : MonoBehaviour
    {
        public string DialogName { get; private set; }
        public VRMeetingDialogManager.DialogPriority Priority { get; private set; }
        public VRMeetingDialogManager.DialogType Type { get; private set; }
        public string TitleKey { get; private set; }
        public string MessageKey { get; private set; }
        public string ConfirmKey { get; private set; }
        public string CancelKey { get; private set; }

        private Action m_onConfirm;

        public void Init(string dialogName, VRMeetingDialogManager.DialogPriority priority, VRMeetingDialogManager.DialogType type, string titleKey, string messageKey, string confirmKey, string cancelKey, Action onConfirm)
        {
            DialogName = dialogName;
            Priority = priority;
            Type = type;
            TitleKey = titleKey;
            MessageKey = messageKey;
            ConfirmKey = confirmKey;
            CancelKey = cancelKey;
            m_onConfirm = onConfirm;
        }

        /// <summary>
        /// The confirm button: closes the dialog and calls back.
        /// </summary>
        public void OnConfirmButton()
        {
            UiManager.Instance.CloseUi(DialogName);
            m_onConfirm?.Invoke();
        }

        public void OnCancelButton()
        {
            UiManager.Instance.CloseUi(DialogName);
        }
    }
}
