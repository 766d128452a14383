namespace VRMeeting.Events.AppEvents
{
    /// <summary>
    /// The app states; the state machine holds a state object for some of them.
    /// </summary>
    public enum eAppState
    {
        VRMeeting_CheckFacialTracking,
        VRMeeting_JoinRole,
        VRMeeting_DetermineNextRoom,
        RedirectSceneToUserLogin,
        ChangePlace,
        FromPersonalOfficeToNormalMeetingRoom,
        FromPersonalOfficeToPersonalOffice
    }

    /// <summary>
    /// Asks the app state machine to change to nextState.
    /// </summary>
    public class StateToChangeEvent
    {
        public eAppState nextState;

        public StateToChangeEvent(eAppState nextState)
        {
            this.nextState = nextState;
        }
    }
}
