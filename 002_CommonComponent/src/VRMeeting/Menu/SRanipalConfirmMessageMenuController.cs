/*
 * Callers configure the menu through its setters, then call Open. Each setter localizes at the
 * moment it is called, so a later language change does not touch text already stored. The tracking
 * results are nullable: a result never set shows as an empty string. Open activates the object,
 * optionally moves it in front of the player with no delay, and logs the assembled texts. Close
 * only deactivates the object, so the stored texts and callbacks survive a reopen.
 */
using System;
using UnityEngine;

namespace VRMeeting.Menu
{
    /// <summary>
    /// In-headset menu telling whether SRanipal eye and lip tracking started. Texts are set as
    /// localization keys; its Continue button calls the confirmed callback and, on the
    /// confirm-or-cancel prefab, its Quit button calls the canceled callback.
    /// </summary>
    public class SRanipalConfirmMessageMenuController : MonoBehaviour
    {
        public enum SRanipalInitResult
        {
            Succeed,
            Failed,
            NotSupport
        }

        [SerializeField] private GameObject cancelButton;

        private string title;
        private string message;
        private string confirmText;
        private string cancelText;
        private string eyeLabel;
        private string lipLabel;
        /// <summary>
        /// Indexed by the SRanipalInitResult value: Succeed is 0, Failed is 1 and NotSupport is 2.
        /// It holds three nulls until SetTrackingResultText fills it.
        /// </summary>
        private string[] resultTexts = new string[3];
        /// <summary>
        /// Null until SetEyeTrackingResult is called; ResultText then yields an empty string.
        /// </summary>
        private SRanipalInitResult? eyeResult;
        private SRanipalInitResult? lipResult;
        private Action confirmedCallback;
        private Action canceledCallback;
        private bool alwaysMoveInFrontOfPlayer;

        public void SetTitle(string key)
        {
            title = Localize(key);
        }

        public void SetMessage(string key, string extraText)
        {
            // extraText is appended as it is, without localizing. For example, key "k" with no
            // text and extra text " x" gives "k x".
            message = Localize(key) + extraText;
        }

        public void SetConfirmButtonText(string key)
        {
            confirmText = Localize(key);
        }

        public void SetCancelButtonText(string key)
        {
            cancelText = Localize(key);
        }

        public void SetEyeLabelText(string key)
        {
            eyeLabel = Localize(key);
        }

        public void SetLipLabelText(string key)
        {
            lipLabel = Localize(key);
        }

        public void SetEyeTrackingResult(SRanipalInitResult result)
        {
            eyeResult = result;
        }

        public void SetLipTrackingResult(SRanipalInitResult result)
        {
            lipResult = result;
        }

        public void SetConfirmedCallback(Action callback)
        {
            confirmedCallback = callback;
        }

        public void SetCanceledCallback(Action callback)
        {
            canceledCallback = callback;
        }

        public void SetAlwaysMoveInFrontOfPlayer(bool enable)
        {
            alwaysMoveInFrontOfPlayer = enable;
        }

        public void SetTrackingResultText(string workingKey, string failedKey, string notSupportKey)
        {
            // The array order must follow the enum order, because ResultText indexes it by the
            // result's integer value.
            resultTexts = new[] { Localize(workingKey), Localize(failedKey), Localize(notSupportKey) };
        }

        /// <summary>
        /// The menu does not follow the head; its callers pass false.
        /// </summary>
        public void AlwaysFollowUser(bool follow, Vector3 offset)
        {
        }

        public void Open()
        {
            gameObject.SetActive(true);
            // The move runs only when SetAlwaysMoveInFrontOfPlayer(true) was called before Open.
            if (alwaysMoveInFrontOfPlayer)
            {
                VRMeetingFrontMenuManager.instance.MoveInFrontOfPlayerWithDelay(transform, 0f);
            }
            // A prefab with no cancel button assigned shows only the confirm text, even when
            // cancelText was set.
            string buttons = cancelButton != null ? confirmText + " | " + cancelText : confirmText;
            Debug.Log($"[SRanipalConfirmMessageMenuController::Open] {title}: {message} {eyeLabel} - {ResultText(eyeResult)}, {lipLabel} - {ResultText(lipResult)} [{buttons}]");
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The Continue button.
        /// </summary>
        public void OnConfirmButtonClicked()
        {
            confirmedCallback?.Invoke();
        }

        /// <summary>
        /// The Quit button of the confirm-or-cancel menu.
        /// </summary>
        public void OnCancelButtonClicked()
        {
            canceledCallback?.Invoke();
        }

        private string ResultText(SRanipalInitResult? result)
        {
            // A Failed result casts to index 1, so it shows the failedKey text.
            return result.HasValue ? resultTexts[(int)result.Value] : "";
        }

        private static string Localize(string key)
        {
            // Only a null lookup falls back to the key; an empty string from the language manager
            // is kept as empty.
            return SmartLocalization.LanguageManager.Instance.GetTextValue(key) ?? key;
        }
    }
}
