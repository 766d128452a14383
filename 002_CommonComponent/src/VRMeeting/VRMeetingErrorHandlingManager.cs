using UnityEngine;

namespace VRMeeting
{
    /// <summary>Handles errors the app cannot go on from.</summary>
    public class VRMeetingErrorHandlingManager : MonoBehaviour
    {
        public static VRMeetingErrorHandlingManager instance
        {
            get
            {
                if (!errorHandlingManager)
                {
                    errorHandlingManager = FindObjectOfType(typeof(VRMeetingErrorHandlingManager)) as VRMeetingErrorHandlingManager;

                    if (!errorHandlingManager)
                    {
                        Debug.LogError("There need to be one active VRMeetingErrorHandlingManager script on a GameObject in your scene.");
                    }
                }
                return errorHandlingManager;
            }
        }

        private static VRMeetingErrorHandlingManager errorHandlingManager;

        public void StopApplication()
        {
            Debug.Log("[VRMeetingErrorHandlingManager::StopApplication]");
            Application.Quit();
        }
    }
}
