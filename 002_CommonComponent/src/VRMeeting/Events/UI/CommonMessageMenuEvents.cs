/*
 * Carries the common message menu's open and close requests over the event bus. The open event
 * holds both literal title and message text and a messageKey, plus a dialog type, goal and button
 * keys. The close event carries only a DlgGoal, the same kind of value the open event sets.
 */
using VRMeeting.Dialog;
using VRMeeting.NoneVR.UICanvas;

namespace VRMeeting.Events.UI
{
    /// <summary>
    /// Opens the common message menu (the view outside the headset) with texts already localized.
    /// </summary>
    public class OpenCommonMessageMenuEvent
    {
        public string title;
        public string message;
        /// <summary>
        /// Sent alongside message rather than in place of it.
        /// </summary>
        public string messageKey;
        public CommonMessageDlgCanvasController.DlgType dlgType;
        public CommonMessageDlgCanvasController.DlgGoal dlgGoal;
        /// <summary>
        /// A dialog type from VRMeetingDialogManager: Confirm, ConfirmCancel or AltatroConfirm.
        /// </summary>
        public VRMeetingDialogManager.DialogType dialogType;
        /// <summary>
        /// Unlike title and message, the button texts travel as localization keys.
        /// </summary>
        public string confirmButtonKey;
        public string cancelButtonKey;

        public OpenCommonMessageMenuEvent(string title, string message, string messageKey, CommonMessageDlgCanvasController.DlgType dlgType,
            CommonMessageDlgCanvasController.DlgGoal dlgGoal, VRMeetingDialogManager.DialogType dialogType, string confirmButtonKey, string cancelButtonKey)
        {
            this.title = title;
            this.message = message;
            this.messageKey = messageKey;
            this.dlgType = dlgType;
            this.dlgGoal = dlgGoal;
            this.dialogType = dialogType;
            this.confirmButtonKey = confirmButtonKey;
            this.cancelButtonKey = cancelButtonKey;
        }
    }

    /// <summary>
    /// Closes the common message menu opened for dlgGoal.
    /// </summary>
    public class CloseCommonMessageMenuEvent
    {
        public CommonMessageDlgCanvasController.DlgGoal dlgGoal;

        public CloseCommonMessageMenuEvent(CommonMessageDlgCanvasController.DlgGoal dlgGoal)
        {
            this.dlgGoal = dlgGoal;
        }
    }
}
