#if UNITY_STANDALONE
using UnityEngine;

namespace CommonComponent
{
    public class SteamVR2CameraRigBuilder : ICameraRigBuilder
    {
        readonly string steamVRCameraRigPrefabPath = "VRSystem/CameraRigs/[CameraRig]";

        protected override string CameraRigPrefabPath
        {
            get
            {
                return steamVRCameraRigPrefabPath;
            }
        }

        readonly string CameraObjectName = "Camera";
        readonly string LeftControllerObjectName = "Controller (left)";
        readonly string RightControllerObjectName = "Controller (right)";

        public override void FindVRObjects(out GameObject mainCameraHead, out GameObject[] mainCameraEyes, out GameObject leftController, out GameObject rightController)
        {
            if (cameraRigSpawnerObj == null)
            {
                SetCameraRigSpawnerObj();
            }
            if (cameraRigSpawnerObj == null)
            {
                Debug.LogError($"[SteamVRCameraRigBuilder] Camera rig is null, can't get VR objects.");
                mainCameraHead = null;
                mainCameraEyes = null;
                leftController = null;
                rightController = null;
                return;
            }
            mainCameraHead = heightAdjusterObj.transform.Find(CameraObjectName).gameObject;
            mainCameraEyes = new GameObject[] { mainCameraHead };
            leftController = heightAdjusterObj.transform.Find(LeftControllerObjectName).gameObject;
            rightController = heightAdjusterObj.transform.Find(RightControllerObjectName).gameObject;
        }

    }
}
#endif // UNITY_STANDALONE
