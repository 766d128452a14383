/*
 * Abstract base for one platform's headset component. SetCameraObjects stores the rig's head and
 * eye objects, and the properties read them back. Each Unity Update passes the stored head object
 * to UpdateHmdData and then calls UpdateHmdIndex, so a subclass refreshes its data before its
 * index every frame.
 */
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Headset access of one platform. VRSystem hands it the rig's head and eye objects; each
    /// frame it refreshes the HMD data and index.
    /// </summary>
    public abstract class IHMDManager : MonoBehaviour
    {
        protected GameObject cameraHeadObj;
        /// <summary>
        /// Starts as an empty array rather than null, so CameraEyeObj can test Length before
        /// SetCameraObjects has run.
        /// </summary>
        protected GameObject[] cameraEyeObjs = new GameObject[0];
        protected VRHeadSetDevice headsetDevice = VRHeadSetDevice.NotDefined;

        public GameObject CameraHeadObj
        {
            get { return cameraHeadObj; }
        }

        public GameObject CameraEyeObj
        {
            // Gives null instead of failing when the eye array is empty. With two eyes it gives
            // element 0.
            get { return cameraEyeObjs.Length > 0 ? cameraEyeObjs[0] : null; }
        }

        public GameObject[] CameraEyeObjs
        {
            get { return cameraEyeObjs; }
        }

        public bool IsSpectatorViewActive { get; set; }
        public bool IsDesktopMenuDeactive { get; set; }

        public void SetCameraObjects(GameObject head, GameObject[] eyes)
        {
            cameraHeadObj = head;
            cameraEyeObjs = eyes;
        }

        public abstract bool IsWearingHeadset();
        public abstract void EnableFrontCamera();
        public abstract void DisableFrontCamera();
        public abstract void FadeoutFrontCameraRenderer(CallbackDefs.VoidDelegate inCb = null);
        public abstract Texture GetFrontCamRenderTexture();
        public abstract VRHeadSetDevice HeadsetDeviceType();
        protected abstract bool IsAllowEnableCamera();
        protected abstract void SetHeadCameraEnabled(bool value);
        protected abstract void UpdateHmdData(GameObject cameraHeadObj);
        protected abstract void UpdateHmdIndex();

        protected virtual void Update()
        {
            UpdateHmdData(cameraHeadObj);
            UpdateHmdIndex();
        }
    }
}
