using UnityEngine;
using CommonComponent;

namespace VRMeeting
{
    /// <summary>
    /// Handles errors the app cannot go on from.
    /// </summary>
    public class VRMeetingErrorHandlingManager : ManagerComponent<VRMeetingErrorHandlingManager>
    {
        public static VRMeetingErrorHandlingManager instance
        {
            get { return Instance; }
        }

        public void StopApplication()
        {
            Debug.Log("[VRMeetingErrorHandlingManager::StopApplication]");
            Application.Quit();
        }
    }
}
