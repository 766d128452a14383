using System;
using UnityEngine;

namespace VRMeeting.NewLobby
{
    /// <summary>
    /// The lobby's common dialog board: a title, a message and Confirm and Cancel buttons that call
    /// back.
    /// </summary>
    public class NewLobbyCommonDailogController : MonoBehaviour
    {
        private string title;
        private string message;
        private string confirmText;
        private string cancelText;
        private Action confirmedCallback;
        private Action canceledCallback;

        /// <summary>
        /// Shows the board, then runs onOpened.
        /// </summary>
        public void Open(Action onOpened)
        {
            gameObject.SetActive(true);
            onOpened?.Invoke();
        }

        /// <summary>
        /// Sets each text from its localization key (the default when the key has none) and the
        /// button callbacks.
        /// </summary>
        public void InitCommonDialog(string titleKey, string titleDefault, string messageKey, string messageDefault,
            string confirmKey, string confirmDefault, string cancelKey, string cancelDefault, Action onConfirmed, Action onCanceled)
        {
            title = Localize(titleKey, titleDefault);
            message = Localize(messageKey, messageDefault);
            confirmText = Localize(confirmKey, confirmDefault);
            cancelText = Localize(cancelKey, cancelDefault);
            confirmedCallback = onConfirmed;
            canceledCallback = onCanceled;
            Debug.Log($"[NewLobbyCommonDailogController::InitCommonDialog] {title}: {message} [{confirmText} | {cancelText}]");
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The Confirm button.
        /// </summary>
        public void OnConfirmButtonClicked()
        {
            confirmedCallback?.Invoke();
        }

        /// <summary>
        /// The Cancel button.
        /// </summary>
        public void OnCancelButtonClicked()
        {
            canceledCallback?.Invoke();
        }

        private static string Localize(string key, string defaultText)
        {
            string text = SmartLocalization.LanguageManager.Instance.GetTextValue(key);
            return string.IsNullOrEmpty(text) ? defaultText : text;
        }
    }
}
