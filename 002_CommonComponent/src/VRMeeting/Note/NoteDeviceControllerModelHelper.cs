using CommonComponent;
using VRMeeting.Events.UI;
using VRMeeting.Events.Annotation;
using VRMeeting.Menu;
using UnityEngine;

namespace VRMeeting.Note {
    /// <summary>
    /// Tracks note-button selection and per-hand hover counts so that the controller model stays in
    /// note mode while any note button is held, and shows hover only while note mode is active.
    /// </summary>
    public class NoteDeviceControllerModelHelper : MonoBehaviour {

        private int rightHoverCount = 0;

        private int leftHoverCount = 0;

        /// <summary>
        /// Counts Clicked minus Up presses across both note buttons; mode switches off only when
        /// this returns to zero.
        /// </summary>
        private int noteModeCount = 0;

        void OnEnable() {
            EventBus.StartListeningEvent<GeneiButtonPressEvent>(OnGeneiButtonPress);
            EventBus.StartListeningEvent<AnnotationHoverEvent>(OnAnnotationHover);
        }

        private void OnDisable() {
            EventBus.StopListeningEvent<GeneiButtonPressEvent>(OnGeneiButtonPress);
            EventBus.StopListeningEvent<AnnotationHoverEvent>(OnAnnotationHover);
        }

        private void OnGeneiButtonPress(GeneiButtonPressEvent geneiButtonPressEvent) {
            string btnId = geneiButtonPressEvent.buttonId;
            if (btnId == "BtnPersonalNote" || btnId == "BtnTeamNote") {
                if (geneiButtonPressEvent.btnState == BtnState.Clicked) {
                    noteModeCount++;
                } else if (geneiButtonPressEvent.btnState == BtnState.Up) {
                    noteModeCount--;
                    if (noteModeCount == 0) {
                        // no note button being selected anymore
                        // update both as to update collider
                        VRMeetingControllerModelManager.instance.SwitchModelMode(ControllerModel.Mode.Note, false);
                    }
                }
            }
        }

        private void OnAnnotationHover(AnnotationHoverEvent evt) {
            // switch device model based on being hovered or not
            // update the controller on selected hand only
            Hand hand = evt.hand;
            bool rightHand = (hand == Hand.RIGHT);
            // counted outside note mode too, so an exit after the note button is released is not missed
            if (evt.enter) {
                if (rightHand) rightHoverCount++; else leftHoverCount++;
            } else {
                if (rightHand) rightHoverCount--; else leftHoverCount--;
            }
            if (noteModeCount > 0) {
                // A hand counts as hovered while its enter count exceeds its exit count, but a
                // published annotation never shows as hovered.
                bool isHovered = (rightHand ? rightHoverCount : leftHoverCount) > 0 && !evt.isPublished;
                VRMeetingControllerModelManager.instance.SwitchModelModeStatus(rightHand, ControllerModel.Mode.Note, isHovered);
            }
        }
    }
}
