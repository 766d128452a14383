using CommonComponent;
using UnityEngine;
using VRMeeting.Events.UI;

namespace VRMeeting
{
    /// <summary>
    /// The mode of one controller of the camera rig, and whether that mode shows as hovered.
    /// </summary>
    public class ControllerModel : MonoBehaviour
    {
        public enum Mode
        {
            Default,
            Note
        }

        public Mode CurrentMode { get; private set; }

        public bool IsHovered { get; private set; }

        public void SetMode(Mode mode, bool on)
        {
            if (on || CurrentMode == mode)
            {
                CurrentMode = on ? mode : Mode.Default;
                IsHovered = false;
            }
        }

        /// <summary>
        /// Hover shows only while the controller is in that mode.
        /// </summary>
        public void SetModeStatus(Mode mode, bool hovered)
        {
            IsHovered = hovered && CurrentMode == mode;
        }
    }

    /// <summary>
    /// Switches the modes of the camera rig's controller models. A note button pressed puts both
    /// in note mode; NoteDeviceControllerModelHelper switches it off once no note button is held.
    /// </summary>
    public class VRMeetingControllerModelManager : MonoBehaviour
    {
        static VRMeetingControllerModelManager m_instance;
        public static VRMeetingControllerModelManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingControllerModelManager>();
                }
                return m_instance;
            }
        }

        void OnEnable()
        {
            EventBus.StartListeningEvent<GeneiButtonPressEvent>(OnGeneiButtonPress);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<GeneiButtonPressEvent>(OnGeneiButtonPress);
        }

        private void OnGeneiButtonPress(GeneiButtonPressEvent geneiButtonPressEvent)
        {
            string btnId = geneiButtonPressEvent.buttonId;
            if ((btnId == "BtnPersonalNote" || btnId == "BtnTeamNote") && geneiButtonPressEvent.btnState == BtnState.Clicked)
            {
                SwitchModelMode(ControllerModel.Mode.Note, true);
            }
        }

        public void SwitchModelMode(ControllerModel.Mode mode, bool on)
        {
            Debug.Log("[VRMeetingControllerModelManager::SwitchModelMode] " + mode + " " + on);
            GetModel(false).SetMode(mode, on);
            GetModel(true).SetMode(mode, on);
        }

        public void SwitchModelModeStatus(bool rightHand, ControllerModel.Mode mode, bool hovered)
        {
            GetModel(rightHand).SetModeStatus(mode, hovered);
        }

        /// <summary>
        /// The model of a controller of the current rig, added to the controller on first use.
        /// </summary>
        private ControllerModel GetModel(bool rightHand)
        {
            string controllerName = rightHand ? "Controller (right)" : "Controller (left)";
            foreach (Transform t in VRSystem.instance.CameraRigRoot.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == controllerName)
                {
                    ControllerModel model = t.GetComponent<ControllerModel>();
                    return null != model ? model : t.gameObject.AddComponent<ControllerModel>();
                }
            }
            return null;
        }
    }
}
