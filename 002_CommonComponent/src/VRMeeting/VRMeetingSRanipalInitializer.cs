/*
 * Adds the SRanipal eye and lip framework components to this object on the first StartSRanipal and
 * starts both. Later calls reuse the same components and start them again. Each status getter
 * reports STOP until its framework exists, then passes through that framework's own status.
 */
using UnityEngine;
using CommonComponent;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Lip;

namespace VRMeeting
{
    /// <summary>
    /// Starts the SRanipal eye and lip tracking frameworks and reports their status (STOP until
    /// started and decided).
    /// </summary>
    public class VRMeetingSRanipalInitializer : ManagerComponent<VRMeetingSRanipalInitializer>
    {
        public static VRMeetingSRanipalInitializer instance
        {
            get { return Instance; }
        }

        private SRanipal_Eye_Framework eyeFramework;
        private SRanipal_Lip_Framework lipFramework;

        public void StartSRanipal()
        {
            Debug.Log("[VRMeetingSRanipalInitializer::StartSRanipal]");
            // Unity's == treats a destroyed component as null, so a framework that was destroyed
            // is added again.
            if (eyeFramework == null)
            {
                eyeFramework = gameObject.AddComponent<SRanipal_Eye_Framework>();
            }
            if (lipFramework == null)
            {
                lipFramework = gameObject.AddComponent<SRanipal_Lip_Framework>();
            }
            // Both frameworks are started on every call, not just when they are first added.
            eyeFramework.StartFramework();
            lipFramework.StartFramework();
        }

        public SRanipal_Eye_Framework.FrameworkStatus GetEyeTrackingStatus()
        {
            // Before StartSRanipal has run this reports STOP.
            return eyeFramework == null ? SRanipal_Eye_Framework.FrameworkStatus.STOP : eyeFramework.Status;
        }

        public SRanipal_Lip_Framework.FrameworkStatus GetLipTrackingStatus()
        {
            return lipFramework == null ? SRanipal_Lip_Framework.FrameworkStatus.STOP : lipFramework.Status;
        }
    }
}
