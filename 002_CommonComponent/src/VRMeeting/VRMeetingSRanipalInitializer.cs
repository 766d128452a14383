using UnityEngine;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Lip;

namespace VRMeeting
{
    /// <summary>Starts the SRanipal eye and lip tracking frameworks and reports their status (STOP until started and decided).</summary>
    public class VRMeetingSRanipalInitializer : MonoBehaviour
    {
        public static VRMeetingSRanipalInitializer instance
        {
            get
            {
                if (!sranipalInitializer)
                {
                    sranipalInitializer = FindObjectOfType(typeof(VRMeetingSRanipalInitializer)) as VRMeetingSRanipalInitializer;

                    if (!sranipalInitializer)
                    {
                        Debug.LogError("There need to be one active VRMeetingSRanipalInitializer script on a GameObject in your scene.");
                    }
                }
                return sranipalInitializer;
            }
        }

        private static VRMeetingSRanipalInitializer sranipalInitializer;

        private SRanipal_Eye_Framework eyeFramework;
        private SRanipal_Lip_Framework lipFramework;

        public void StartSRanipal()
        {
            Debug.Log("[VRMeetingSRanipalInitializer::StartSRanipal]");
            if (eyeFramework == null)
            {
                eyeFramework = gameObject.AddComponent<SRanipal_Eye_Framework>();
            }
            if (lipFramework == null)
            {
                lipFramework = gameObject.AddComponent<SRanipal_Lip_Framework>();
            }
            eyeFramework.StartFramework();
            lipFramework.StartFramework();
        }

        public SRanipal_Eye_Framework.FrameworkStatus GetEyeTrackingStatus()
        {
            return eyeFramework == null ? SRanipal_Eye_Framework.FrameworkStatus.STOP : eyeFramework.Status;
        }

        public SRanipal_Lip_Framework.FrameworkStatus GetLipTrackingStatus()
        {
            return lipFramework == null ? SRanipal_Lip_Framework.FrameworkStatus.STOP : lipFramework.Status;
        }
    }
}
