/*
 * Awake reads OpenVR.System once and picks every manager from that single check: SteamVR2
 * controller and input managers with a headset, PC ones without. The HMD manager is
 * SteamVR2HmdManager in both modes. The controller managers sit on child objects, and the input
 * manager is handed both before BuildCameraRig runs, so the rig's objects always reach managers
 * that already exist. BuildCameraRig can be called again later; each call makes a new builder,
 * destroys the previous rig root and raises CameraRigBuiltEvent once all managers hold the new
 * objects. Other scripts reach the component through instance.
 */
using UnityEngine;
using Valve.VR;

namespace CommonComponent
{
    /// <summary>
    /// Starts the VR side of the scene: the HMD manager, one controller manager per hand, the input
    /// manager, the camera rig and the controllers' touch interactors. With no OpenVR runtime
    /// headset it runs in non-VR mode, where the mouse acts as the right controller.
    /// </summary>
    public class VRSystem : MonoBehaviour
    {
        public const string LeftControllerManagerObjectName = "LeftControllerManager";
        public const string RightControllerManagerObjectName = "RightControllerManager";

        /// <summary>
        /// Filled on first access to instance and reused afterwards.
        /// </summary>
        private static VRSystem vrSystem = null;
        public static VRSystem instance
        {
            get
            {
                // Unity's boolean test on UnityEngine.Object treats a destroyed component as
                // missing, so after the cached VRSystem is destroyed the scene is searched again.
                if (!vrSystem)
                {
                    vrSystem = FindObjectOfType(typeof(VRSystem)) as VRSystem;
                    if (!vrSystem)
                    {
                        // The error is logged, and null is returned to the caller.
                        Debug.LogError("There need to be one active VRSystem script on a GameObject in your scene.");
                    }
                }
                return vrSystem;
            }
        }

        /// <summary>
        /// Stays null until the first BuildCameraRig, so CameraRigRoot returns null before the rig
        /// is built.
        /// </summary>
        private ICameraRigBuilder cameraRigBuilder;
        private IControllerManager leftControllerManager;
        private IControllerManager rightControllerManager;
        private IInputManager inputManager;

        public IHMDManager HmdManager { get; private set; }
        public VRPlatform CurrentPlatform { get; private set; }
        public bool HasVRDevice { get; private set; }

        public bool IsNonVRMode
        {
            get { return !HasVRDevice; }
        }

        public GameObject CameraRigRoot
        {
            get { return cameraRigBuilder != null ? cameraRigBuilder.CameraRigSpawnerObj : null; }
        }

        /// <summary>
        /// NotDefined in non-VR mode.
        /// </summary>
        public VRHeadSetDevice CurrentHeadSetDevice
        {
            // The headset type is only asked of the HMD manager when a device exists.
            get { return HasVRDevice && HmdManager != null ? HmdManager.HeadsetDeviceType() : VRHeadSetDevice.NotDefined; }
        }

        /// <summary>
        /// HasVRDevice is set only here, so a headset that starts after Awake does not switch the
        /// scene out of non-VR mode.
        /// </summary>
        void Awake()
        {
            // OpenVR.System is null when no runtime with a headset is running.
            HasVRDevice = OpenVR.System != null;
            CurrentPlatform = HasVRDevice ? VRPlatform.SteamVR : VRPlatform.PC;
            Debug.Log("[VRSystem::Awake] platform: " + CurrentPlatform);
            // The actionSets check keeps PreInitialize from running when the action sets are
            // already set up.
            if (HasVRDevice && SteamVR_Input.actionSets == null)
            {
                // As the SteamVR plugin does once on start.
                SteamVR_Actions.PreInitialize();
            }

            // Unlike the controller and input managers, the HMD manager type does not depend on
            // HasVRDevice.
            HmdManager = gameObject.AddComponent<SteamVR2HmdManager>();
            // Both controller managers are created before the input manager, so
            // SetControllerManagers below receives two non-null managers.
            leftControllerManager = AddControllerManager(LeftControllerManagerObjectName);
            rightControllerManager = AddControllerManager(RightControllerManagerObjectName);
            if (HasVRDevice)
            {
                inputManager = gameObject.AddComponent<SteamVR2InputManager>();
            }
            else
            {
                inputManager = gameObject.AddComponent<PCInputManager>();
            }
            inputManager.SetControllerManagers(leftControllerManager, rightControllerManager);

            // Runs last, because it calls into the HMD manager and both controller managers.
            BuildCameraRig();
        }

        private IControllerManager AddControllerManager(string objectName)
        {
            // Passing false to SetParent makes the child's transform local to this object rather
            // than keeping its world pose.
            GameObject managerObj = new GameObject(objectName);
            managerObj.transform.SetParent(transform, false);
            if (HasVRDevice)
            {
                return managerObj.AddComponent<SteamVR2ControllerManager>();
            }
            return managerObj.AddComponent<PCControllerManager>();
        }

        /// <summary>
        /// Builds the camera rig, replacing the current one, hands its objects to the managers and
        /// raises CameraRigBuiltEvent.
        /// </summary>
        public void BuildCameraRig()
        {
            // On the first call the builder is still null, so there is nothing to destroy.
            if (CameraRigRoot != null)
            {
                Destroy(CameraRigRoot);
            }
            // Each call makes a fresh builder, which supplies the head, the eye objects and both
            // controller objects through FindVRObjects.
            cameraRigBuilder = new SteamVR2CameraRigBuilder();
            cameraRigBuilder.FindVRObjects(out GameObject head, out GameObject[] eyes, out GameObject leftController, out GameObject rightController);
            HmdManager.SetCameraObjects(head, eyes);
            leftControllerManager.SetControllerObj(leftController);
            rightControllerManager.SetControllerObj(rightController);
            // Each hand gets its interactor from its own manager's render model type, so the two
            // hands can differ.
            AddTouchInteractor(leftControllerManager, leftController);
            AddTouchInteractor(rightControllerManager, rightController);

            Debug.Log("[VRSystem::BuildCameraRig] " + CameraRigRoot.name + " built");
            // Raised only after every manager holds the new objects, so listeners see the rebuilt
            // rig.
            EventBus.TriggerEvent(new CameraRigBuiltEvent());
        }

        private void AddTouchInteractor(IControllerManager controllerManager, GameObject controller)
        {
            // Only Horus gets HorusTouchInteractor; every other type, Unknown included, gets
            // DefaultTouchInteractor.
            if (controllerManager.GetRenderModelType() == VRControllerRenderModelType.Horus)
            {
                controller.AddComponent<HorusTouchInteractor>();
            }
            else
            {
                controller.AddComponent<DefaultTouchInteractor>();
            }
        }
    }
}
