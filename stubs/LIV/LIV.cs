// Stand-in for the LIV SDK's capture component (LIV.SDK.Unity.LIV): mixed-reality capture of the
// HMD camera in the tracked space, active while the component is enabled with both set.
using UnityEngine;

namespace LIV.SDK.Unity
{
    public class LIV : MonoBehaviour
    {
        public Camera HMDCamera;
        public Transform TrackedSpaceOrigin;

        /// <summary>Whether the capture runs.</summary>
        public bool IsCapturing
        {
            get { return isActiveAndEnabled && HMDCamera != null && TrackedSpaceOrigin != null; }
        }

        void OnEnable()
        {
            Debug.Log("[LIV] capture " + (IsCapturing ? "started with " + HMDCamera.name : "waiting for a camera and origin"));
        }
    }
}
