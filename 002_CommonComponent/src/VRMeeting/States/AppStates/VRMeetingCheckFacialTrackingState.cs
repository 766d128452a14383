/*
 * Decides, on entry, whether to offer eye and lip facial tracking before moving the app on to the
 * VRMeeting_JoinRole state. A prompt appears only on a VivePro or VivePro2 headset whose saved
 * facialTracking setting is true; every other path advances at once. Confirming the prompt starts
 * SRanipal, destroys the prompt and starts a coroutine that polls the eye and lip status each
 * frame until neither is STOP. It then shows a continue-only result dialog if both are WORKING, or
 * a continue-or-quit dialog otherwise. Cancelling the prompt saves facialTracking as false and
 * advances. Each dialog is shown both as an instantiated menu object and through an
 * OpenCommonMessageMenuEvent on the EventBus, and each close path raises a matching
 * CloseCommonMessageMenuEvent before it destroys the object.
 */
using System;
using UnityEngine;
using CommonComponent;
using System.Collections;
using VRMeeting.Menu;
using VRMeeting.UI;
using VRMeeting.Events.AppEvents;
using VRMeeting.Events.UI;
using VRMeeting.Dialog;

using ViveSR.anipal.Lip;
using ViveSR.anipal.Eye;
using VRMeeting.NewLobby;
using VRMeeting.NoneVR.UICanvas;

namespace VRMeeting.States.AppStates
{
    public class VRMeetingCheckFacialTrackingState : IState
    {
        /// <summary>
        /// Prompt board, created from the commonMsgBoard prefab in ShowDialog and destroyed in
        /// OnConfirmed or OnCanceled. Unity's overloaded == treats a destroyed object as null, so a
        /// later ShowDialog call builds a fresh board.
        /// </summary>
        private NewLobbyCommonDailogController commonDialogController;
        /// <summary>
        /// Shared by both result dialogs. Each one instantiates its own prefab only while this
        /// field is null or destroyed; otherwise it reconfigures whatever object is already stored
        /// here.
        /// </summary>
        private SRanipalConfirmMessageMenuController sranipalResultConfirmMenuController;

        /// <summary>
        /// The checks run in a fixed order: PC or non-VR mobile first, then VRSystem's non-VR mode,
        /// then the headset model. Every branch except VivePro or VivePro2 with the setting on
        /// calls GotoNextState synchronously, so the state change is requested from inside
        /// EnterState.
        /// </summary>
        public override void EnterState()
        {
            if (NoneVRPlayerUtils.IsPcMode() || NoneVRPlayerUtils.IsNonVrMobileMode())
            {
                Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] IsPcMode or IsNonVrMobileMode. Skip enabling facial tracking.");
                GotoNextState();
                return;
            }

            if (VRSystem.instance.IsNonVRMode)
            {
                Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] IsNonVRMode. Skip enabling facial tracking.");
                GotoNextState();
                return;
            }

            // Facial tracking is only enabled for VivePro and VivePro2 devices.
            if (
                VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.VivePro ||
                VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.VivePro2)
            {
                Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] Using VivePro or VivePro2. Check flag in personal saved data.");

                // Check the flag to enable or disable facial tracking.
                if (VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.facialTracking == true)
                {
                    // Nothing advances here; the state waits for OnConfirmed or OnCanceled, which
                    // the prompt calls back.
                    ShowDialog();

                }
                else
                {
                    Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] Settings of facial tracking is false. Skip enabling facial tracking.");
                    GotoNextState();
                }
            }
            else if (VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Sunrise ||
                     VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Sunrise15 ||
                     VRSystem.instance.CurrentHeadSetDevice == VRHeadSetDevice.Eyra)
            {
                Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] Not WaveXR platform. Skip enabling facial tracking.");
                GotoNextState();
            }
            else
            {
                Debug.Log("[VRMeetingCheckFacialTrackingState::EnterState] Not VivePro nor Vivepro2. Skip enabling facial tracking.");
                GotoNextState();
            }
        }

        public override void ExitState()
        {
        }

        public override void UpdateState()
        {
        }

        /// <summary>
        /// Reached from every skip path, from OnCanceled and from OnResultConfirmed.
        /// OnResultRejected does not reach it; it stops the application instead.
        /// </summary>
        private void GotoNextState()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::GotoNextState]");
            EventBus.TriggerEvent(new StateToChangeEvent(eAppState.VRMeeting_JoinRole));
        }

        /// <summary>
        /// Coroutine started by OnConfirmed after SRanipal has been asked to start. It only decides
        /// which result dialog to show; both dialogs read the statuses again themselves.
        /// </summary>
        private IEnumerator ShowSRanipalResultDialog()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::ShowSRanipalResultDialog]");

            // Read once before the loop, so if neither status is STOP the loop is skipped and the
            // dialog opens in the same frame.
            SRanipal_Eye_Framework.FrameworkStatus enableEyeStatus = VRMeetingSRanipalInitializer.instance.GetEyeTrackingStatus();
            SRanipal_Lip_Framework.FrameworkStatus enableLipStatus = VRMeetingSRanipalInitializer.instance.GetLipTrackingStatus();

            // Wait until the (initialized) tracking status is decided.
            while (enableEyeStatus == SRanipal_Eye_Framework.FrameworkStatus.STOP ||
                   enableLipStatus == SRanipal_Lip_Framework.FrameworkStatus.STOP)
            {
                enableEyeStatus = VRMeetingSRanipalInitializer.instance.GetEyeTrackingStatus();
                enableLipStatus = VRMeetingSRanipalInitializer.instance.GetLipTrackingStatus();

                // Resumes on the next frame, so the statuses are re-read once per frame.
                yield return null;
            }

            Debug.Log($"[VRMeetingCheckFacialTrackingState::ShowSRanipalResultDialog] Eye tracking status: {enableEyeStatus.ToString()}");
            Debug.Log($"[VRMeetingCheckFacialTrackingState::ShowSRanipalResultDialog] Lip tracking status: {enableLipStatus.ToString()}");

            // Both must be WORKING. For example, eye WORKING with lip ERROR, or eye NOT_SUPPORT
            // with lip WORKING, both lead to ShowFailedDialog.
            if (enableEyeStatus == SRanipal_Eye_Framework.FrameworkStatus.WORKING &&
                enableLipStatus == SRanipal_Lip_Framework.FrameworkStatus.WORKING)
            {
                ShowSucceedDialog();
            }
            else
            {
                ShowFailedDialog();
            }
        }

        /// <summary>
        /// Builds the continue-only result dialog. Its single button leads through
        /// OnResultConfirmed to the next state.
        /// </summary>
        private void ShowSucceedDialog()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::ShowSucceedDialog]");

            // Instantiates the confirm-only prefab unless a result menu is already held.
            if (sranipalResultConfirmMenuController == null)
            {
                GameObject sranipalConfirmMessageMenu = UnityEngine.Object.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.MenuPrefabsCategory.sranipalConfirmMessageMenuPrefab);
                sranipalResultConfirmMenuController = sranipalConfirmMessageMenu.GetComponent<SRanipalConfirmMessageMenuController>();
            }

            string titleKey = "STRING_MessageMenu_Title_SRanipalStatus";
            string messageKey = "STRING_MessageMenu_Message_SRanipalStatus_Succeed";
            string confirmButtonKey = "STRING_MessageMenu_Btn_Continue";
            string eyeLabelKey = "STRING_MessageMenu_SRanipalStatue_EyeTracking";
            string lipLabelKey = "STRING_MessageMenu_SRanipalStatue_LipTracking";
            string workingKey = "STRING_MessageMenu_SRanipalStatus_Working";
            string failedKey = "STRING_MessageMenu_SRanipalStatus_Failed";
            string notSupportKey = "STRING_MessageMenu_SRanipalStatus_NotDetected";

            // These are localization keys, not display text; the menu controller resolves them
            // itself.
            sranipalResultConfirmMenuController.SetTitle(titleKey);
            sranipalResultConfirmMenuController.SetMessage(messageKey, "");
            sranipalResultConfirmMenuController.SetConfirmButtonText(confirmButtonKey);
            sranipalResultConfirmMenuController.SetEyeLabelText(eyeLabelKey);
            sranipalResultConfirmMenuController.SetLipLabelText(lipLabelKey);
            // Gives the menu the keys for its three possible per-tracker result labels.
            sranipalResultConfirmMenuController.SetTrackingResultText(workingKey, failedKey, notSupportKey);

            // These strings feed the event-based dialog. Each reads as the label, " - ", then a
            // coloured status word; with no translation for the key it becomes "Eye tracking - "
            // followed by the colour tag.
            string eyeTrackingText = UpdateText(eyeLabelKey, "Eye tracking") + " - ";
            string lipTrackingText = UpdateText(lipLabelKey, "Lip tracking") + " - ";
            string msgContent = "";

            // Queried again rather than passed in from the coroutine, so the menu reflects the
            // status at the moment the dialog is built.
            SRanipal_Eye_Framework.FrameworkStatus enableEyeStatus = VRMeetingSRanipalInitializer.instance.GetEyeTrackingStatus();
            switch (enableEyeStatus)
            {
                case SRanipal_Eye_Framework.FrameworkStatus.WORKING:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Succeed);
                    eyeTrackingText += "<color=#00B4E1>" + UpdateText(workingKey, "Working") + "</color>";
                    break;
                case SRanipal_Eye_Framework.FrameworkStatus.ERROR:
                // ERROR and STOP both map to Failed and the same failure colour and text.
                case SRanipal_Eye_Framework.FrameworkStatus.STOP:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Failed);
                    eyeTrackingText += "<color=#E84F61>" + UpdateText(failedKey, "Fail") + "</color>";
                    break;
                case SRanipal_Eye_Framework.FrameworkStatus.NOT_SUPPORT:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.NotSupport);
                    eyeTrackingText += "<color=#61656B>" + UpdateText(notSupportKey, "Not support") + "</color>";
                    break;
            }

            SRanipal_Lip_Framework.FrameworkStatus enableLipStatus = VRMeetingSRanipalInitializer.instance.GetLipTrackingStatus();
            switch (enableLipStatus)
            {
                case SRanipal_Lip_Framework.FrameworkStatus.WORKING:
                    sranipalResultConfirmMenuController.SetLipTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Succeed);
                    lipTrackingText += "<color=#00B4E1>" + UpdateText(workingKey, "Working") + "</color>";
                    break;
                case SRanipal_Lip_Framework.FrameworkStatus.ERROR:
                case SRanipal_Lip_Framework.FrameworkStatus.STOP:
                    sranipalResultConfirmMenuController.SetLipTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Failed);
                    lipTrackingText += "<color=#E84F61>" + UpdateText(failedKey, "Fail") + "</color>";
                    break;
            }

            // Only a confirm callback is set; this prefab offers no cancel path.
            sranipalResultConfirmMenuController.SetConfirmedCallback(OnResultConfirmed);
            sranipalResultConfirmMenuController.SetAlwaysMoveInFrontOfPlayer(true);
            sranipalResultConfirmMenuController.AlwaysFollowUser(false, Vector3.zero);
            // Positions the menu in front of the player after a 2.5 second delay, while the
            // previous two calls set the menu to move in front of the player rather than follow
            // the user.
            VRMeetingFrontMenuManager.instance.MoveInFrontOfPlayerWithDelay(sranipalResultConfirmMenuController.transform, 2.5f);

            sranipalResultConfirmMenuController.Open();

            // "<br>" puts the eye line and the lip line on separate rows of the message.
            msgContent = eyeTrackingText + "<br>" + lipTrackingText;
            // Mirrors the result through the common message menu. The built text is passed as the
            // fallback to UpdateText with an empty key, and the last argument is the cancel key
            // even though the dialog type is OnlyConfirm.
            EventBus.TriggerEvent(
                new OpenCommonMessageMenuEvent(
                    UpdateText(titleKey, "Title"),
                    UpdateText("", msgContent),
                    "STRING_MessageMenu_Message_InitSRanipal",
                    CommonMessageDlgCanvasController.DlgType.OnlyConfirm,
                    CommonMessageDlgCanvasController.DlgGoal.None,
                    VRMeetingDialogManager.DialogType.Confirm,
                    confirmButtonKey,
                    "STRING_Viewer_MessageMenu_UploadLog_Btn_Cancel"
            ));
        }

        /// <summary>
        /// Confirm handler for both result dialogs. It closes the event dialog and the menu object,
        /// then advances even when no menu was held.
        /// </summary>
        private void OnResultConfirmed()
        {
            Debug.LogError("[VRMeetingCheckFacialTrackingState::ShowSucceedDialog]");

            if (sranipalResultConfirmMenuController != null)
            {
                EventBus.TriggerEvent(new CloseCommonMessageMenuEvent(CommonMessageDlgCanvasController.DlgGoal.None));

                sranipalResultConfirmMenuController.Close();
                UnityEngine.Object.Destroy(sranipalResultConfirmMenuController.gameObject); // Destroy this menu directly for now
            }

            GotoNextState();
        }

        /// <summary>
        /// Cancel handler, wired only by ShowFailedDialog. It tears the dialogs down the same way
        /// as OnResultConfirmed but then calls StopApplication and never requests a state change.
        /// </summary>
        private void OnResultRejected()
        {
            if (sranipalResultConfirmMenuController != null)
            {
                EventBus.TriggerEvent(new CloseCommonMessageMenuEvent(CommonMessageDlgCanvasController.DlgGoal.None));

                sranipalResultConfirmMenuController.Close();
                UnityEngine.Object.Destroy(sranipalResultConfirmMenuController.gameObject); // Destroy this menu directly for now
            }

            VRMeetingErrorHandlingManager.instance.StopApplication();
        }

        /// <summary>
        /// Mirrors ShowSucceedDialog, but uses the confirm-or-cancel prefab, adds a quit button
        /// text and a cancel callback, and uses the ConfirmCancel dialog types.
        /// </summary>
        private void ShowFailedDialog()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::ShowFailedDialog]");

            // If a result menu is already held, it is reused even if it came from the other
            // prefab.
            if (sranipalResultConfirmMenuController == null)
            {
                GameObject sranipalConfirmOrCancelMessageMenu = UnityEngine.Object.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.MenuPrefabsCategory.sranipalConfirmOrCancelMessageMenuPrefab);
                sranipalResultConfirmMenuController = sranipalConfirmOrCancelMessageMenu.GetComponent<SRanipalConfirmMessageMenuController>();
            }

            string titleKey = "STRING_MessageMenu_Title_SRanipalStatus";
            string messageKey = "STRING_MessageMenu_Message_SRanipalStatus_Failed";
            string confirmButtonKey = "STRING_MessageMenu_Btn_Continue";
            string cancelButtonKey = "STRING_MessageMenu_Button_Quit";
            string eyeLabelKey = "STRING_MessageMenu_SRanipalStatue_EyeTracking";
            string lipLabelKey = "STRING_MessageMenu_SRanipalStatue_LipTracking";
            string workingKey = "STRING_MessageMenu_SRanipalStatus_Working";
            string failedKey = "STRING_MessageMenu_SRanipalStatus_Failed";
            string notSupportKey = "STRING_MessageMenu_SRanipalStatus_NotDetected";

            sranipalResultConfirmMenuController.SetTitle(titleKey);
            sranipalResultConfirmMenuController.SetMessage(messageKey, "");
            sranipalResultConfirmMenuController.SetConfirmButtonText(confirmButtonKey);
            // The cancel button key resolves to the quit label; pressing it triggers
            // OnResultRejected.
            sranipalResultConfirmMenuController.SetCancelButtonText(cancelButtonKey);
            sranipalResultConfirmMenuController.SetEyeLabelText(eyeLabelKey);
            sranipalResultConfirmMenuController.SetLipLabelText(lipLabelKey);
            sranipalResultConfirmMenuController.SetTrackingResultText(workingKey, failedKey, notSupportKey);

            string eyeTrackingText = UpdateText(eyeLabelKey, "Eye tracking") + " - ";
            string lipTrackingText = UpdateText(lipLabelKey, "Lip tracking") + " - ";
            string msgContent = "";

            SRanipal_Eye_Framework.FrameworkStatus enableEyeStatus = VRMeetingSRanipalInitializer.instance.GetEyeTrackingStatus();
            switch (enableEyeStatus)
            {
                case SRanipal_Eye_Framework.FrameworkStatus.WORKING:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Succeed);
                    eyeTrackingText += "<color=#00B4E1>" + UpdateText(workingKey, "Working") + "</color>";
                    break;
                case SRanipal_Eye_Framework.FrameworkStatus.ERROR:
                case SRanipal_Eye_Framework.FrameworkStatus.STOP:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Failed);
                    eyeTrackingText += "<color=#E84F61>" + UpdateText(failedKey, "Fail") + "</color>";
                    break;
                case SRanipal_Eye_Framework.FrameworkStatus.NOT_SUPPORT:
                    sranipalResultConfirmMenuController.SetEyeTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.NotSupport);
                    eyeTrackingText += "<color=#61656B>" + UpdateText(notSupportKey, "Not support") + "</color>";
                    break;
            }

            SRanipal_Lip_Framework.FrameworkStatus enableLipStatus = VRMeetingSRanipalInitializer.instance.GetLipTrackingStatus();

            switch (enableLipStatus)
            {
                case SRanipal_Lip_Framework.FrameworkStatus.WORKING:
                    sranipalResultConfirmMenuController.SetLipTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Succeed);
                    lipTrackingText += "<color=#00B4E1>" + UpdateText(workingKey, "Working") + "</color>";
                    break;
                case SRanipal_Lip_Framework.FrameworkStatus.ERROR:
                case SRanipal_Lip_Framework.FrameworkStatus.STOP:
                    sranipalResultConfirmMenuController.SetLipTrackingResult(SRanipalConfirmMessageMenuController.SRanipalInitResult.Failed);
                    lipTrackingText += "<color=#E84F61>" + UpdateText(failedKey, "Fail") + "</color>";
                    break;
            }

            // Continue takes the same path as on success, so the user can proceed with tracking
            // not working.
            sranipalResultConfirmMenuController.SetConfirmedCallback(OnResultConfirmed);
            // Quit ends the application through OnResultRejected.
            sranipalResultConfirmMenuController.SetCanceledCallback(OnResultRejected);
            sranipalResultConfirmMenuController.SetAlwaysMoveInFrontOfPlayer(true);
            sranipalResultConfirmMenuController.AlwaysFollowUser(false, Vector3.zero);
            VRMeetingFrontMenuManager.instance.MoveInFrontOfPlayerWithDelay(sranipalResultConfirmMenuController.transform, 2.5f);

            sranipalResultConfirmMenuController.Open();

            msgContent = eyeTrackingText + "<br>" + lipTrackingText;
            // Raises the same event as the success dialog but with ConfirmCancel types and the
            // quit key, so both buttons are present.
            EventBus.TriggerEvent(
                new OpenCommonMessageMenuEvent(
                    UpdateText(titleKey, "Title"),
                    UpdateText("", msgContent),
                    "STRING_MessageMenu_Message_InitSRanipal",
                    CommonMessageDlgCanvasController.DlgType.ConfirmCancel,
                    CommonMessageDlgCanvasController.DlgGoal.None,
                    VRMeetingDialogManager.DialogType.ConfirmCancel,
                    confirmButtonKey,
                    cancelButtonKey
            ));
        }

        /// <summary>
        /// Shows the prompt asking whether to start facial tracking, both as a board object and as
        /// a common message event.
        /// </summary>
        private void ShowDialog()
        {
            if (commonDialogController == null)
            {
                // Instantiate new common dialog
                var commonDialog = UnityEngine.Object.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.DynamicBoardCategory.commonMsgBoard);
                // Uses the shared lobby menu position and angles from UiGlobal, set as local
                // values on the new object.
                commonDialog.transform.localPosition = UiGlobal.LobbyCommonMenuPos;
                commonDialog.transform.localEulerAngles = UiGlobal.LobbyCommonMenuEulerAngle;
                // Uniform scale of 5 on each axis, giving (5, 5, 5).
                commonDialog.transform.localScale = Vector3.one * 5f;
                commonDialogController = commonDialog.GetComponent<NewLobbyCommonDailogController>();
            }

            string dialogTitleLocalizationKey = "STRING_MessageMenu_Title_InitSRanipal";
            string dialogMessageLocalizationKey = "STRING_MessageMenu_Message_InitSRanipal";
            string dialogConfirmBtnKey = "STRING_MessageMenu_Btn_Continue";
            string dialogCancelBtnKey = "STRING_MessageMenu_Btn_Cancel";

            // Content and callbacks are set inside the callback passed to Open, so they are
            // applied whenever the controller runs that callback. The literal strings are the
            // fallbacks for each key.
            commonDialogController.Open(() => {
                commonDialogController.InitCommonDialog(dialogTitleLocalizationKey, "Title", dialogMessageLocalizationKey, "Content", dialogConfirmBtnKey, "Continue", dialogCancelBtnKey, "Cancel", OnConfirmed, OnCanceled);
            });
            // Mirrors the same prompt through the EventBus with identical keys and ConfirmCancel
            // types.
            EventBus.TriggerEvent(new OpenCommonMessageMenuEvent(UpdateText(dialogTitleLocalizationKey, "Title"), UpdateText(dialogMessageLocalizationKey, "Content"), dialogMessageLocalizationKey, CommonMessageDlgCanvasController.DlgType.ConfirmCancel, CommonMessageDlgCanvasController.DlgGoal.None,
                                                          VRMeetingDialogManager.DialogType.ConfirmCancel, dialogConfirmBtnKey, dialogCancelBtnKey));
        }

        /// <summary>
        /// Prompt confirm handler. It starts SRanipal first, so initialization is already under way
        /// when the polling coroutine begins.
        /// </summary>
        private void OnConfirmed()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::OnConfirmed]");
            Debug.Log("[VRMeetingCheckFacialTrackingState::OnConfirmed] Start SRanipal eye and lip tracking.");

            // Initial SRanipal
            VRMeetingSRanipalInitializer.instance.StartSRanipal();

            // Close dialog
            if (commonDialogController != null)
            {
                EventBus.TriggerEvent(new CloseCommonMessageMenuEvent(CommonMessageDlgCanvasController.DlgGoal.None));

                commonDialogController.Close();
                UnityEngine.Object.Destroy(commonDialogController.gameObject); // Destroy this dialog directly for now
            }

            // Hands control to ShowSRanipalResultDialog; nothing advances until a result dialog is
            // answered.
            StartCoroutine(ShowSRanipalResultDialog());
        }

        /// <summary>
        /// Prompt cancel handler. It turns the setting off and persists it, then tears down the
        /// prompt and advances.
        /// </summary>
        private void OnCanceled()
        {
            Debug.Log("[VRMeetingCheckFacialTrackingState::OnCanceled]");

            // Set facialTracking flag to false and save it to server.
            VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.facialTracking = false;
            // Saves the whole personal data to the server with the changed flag, so the prompt
            // stays off on later entries.
            VRMeetingDataManager.instance.PersonalSavedData.SaveDataToServer();

            // Close dialog
            if (commonDialogController != null)
            {
                EventBus.TriggerEvent(new CloseCommonMessageMenuEvent(CommonMessageDlgCanvasController.DlgGoal.None));

                commonDialogController.Close();
                UnityEngine.Object.Destroy(commonDialogController.gameObject); // Destroy this dialog directly for now
            }

            GotoNextState();
        }

        /// <summary>
        /// Returns the localized text for a key, or defaultText when the lookup gives null or an
        /// empty string. For example, a key with no translation and the fallback "Working" yields
        /// "Working".
        /// </summary>
        private string UpdateText(string key, string defaultText)
        {
            var text = SmartLocalization.LanguageManager.Instance.GetTextValue(key);
            if (string.IsNullOrEmpty(text))
            {
                return defaultText;
            }
            else
            {
                return text;
            }
        }
    }
}
