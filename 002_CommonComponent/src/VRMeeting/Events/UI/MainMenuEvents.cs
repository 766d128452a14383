using UnityEngine;

namespace VRMeeting.Events.UI
{
    public enum BtnState
    {
        Clicked,
        Up
    }

    public class CloseMainMenuEvent
    {
    }

    public class RetrieveMainMenuEvent
    {
        public Transform mainMenuTrans;
    }

    /// <summary>
    /// A button of the genie main menu pressed (Clicked) or released (Up).
    /// </summary>
    public class GeneiButtonPressEvent
    {
        public string buttonId;
        public BtnState btnState;

        public GeneiButtonPressEvent(string buttonId, BtnState btnState)
        {
            this.buttonId = buttonId;
            this.btnState = btnState;
        }
    }
}
