#if UNITY_STANDALONE
using UnityEngine;
using Valve.VR;

namespace CommonComponent
{
    public class SteamVR2ControllerManager : IControllerManager
    {
        [SerializeField]
        private SteamVR_Input_Sources inputSource;

        //caching
        private Hand? hand;
        private Hand ControllerHand
        {
            get
            {
                if (hand == null)
                {
                    hand = this.gameObject.name == VRSystem.RightControllerManagerObjectName ? Hand.RIGHT : Hand.LEFT;
                }
                return hand.Value;
            }
        }

        readonly string COSMOS_MODEL_NUMBER = "vive_cosmos_controller";
        readonly string VIVE_MODEL_NUMBER = "vr_controller_vive";
        readonly string VALVE_INDEX_MODEL_NUMBER = "valve_controller_knu";
        readonly string OCULUS_RIFT_MODEL_NUMBER = "oculus_rifts_controller";
        readonly string SUNRISE_MODEL_NUMBER = "vive_focus3_controller";
        Valve.VR.ETrackedPropertyError trackedPropErr;

        public override bool IsReady()
        {
            return SteamVR_Actions._default.Pose.GetActive(inputSource)
                && SteamVR_Actions._default.Pose.GetDeviceIsConnected(inputSource);
        }

        public override bool IsControllerMoving()
        {
            ETrackedControllerRole controllerRole = (ControllerHand == Hand.LEFT ? ETrackedControllerRole.LeftHand : ETrackedControllerRole.RightHand);

            uint devIndex = OpenVR.System.GetTrackedDeviceIndexForControllerRole(controllerRole);
            EDeviceActivityLevel devLevel = OpenVR.System.GetTrackedDeviceActivityLevel(devIndex);
            return devLevel == EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
        }

        public override ControllerTrackingType TrackingType()
        {
            return ControllerTrackingType.Tracking6Dof;
        }

        public override float GetBatteryStatus()
        {
            if (IsReady() == false)
            {
                return -1.0f;
            }
            float batteryLevel = OpenVR.System.GetFloatTrackedDeviceProperty((uint)controllerIndex, ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float, ref trackedPropErr);
            if (trackedPropErr != ETrackedPropertyError.TrackedProp_Success)
            {
                Debug.LogError("[SteamVR2ControllerManager][GetBatteryStatus] Cannot read batterylevel: " + trackedPropErr.ToString());
                return -1.0f;
            }
            return batteryLevel;
        }

        protected override void UpdateControllerData(GameObject controllerObj)
        {
            inputSource = (ControllerHand == Hand.LEFT ? SteamVR_Input_Sources.LeftHand : SteamVR_Input_Sources.RightHand);
        }

        protected override void UpdateControllerIndex()
        {
            controllerIndex = (int)SteamVR_Actions._default.Pose.GetDeviceIndex(inputSource);
        }

        public override void HapticPulse(float secs)
        {
            SteamVR_Actions._default.Haptic.Execute(0, secs, 60, 1.0f, inputSource);
        }

        public override void HapticPulse(float secs, float amplitude)
        {
            SteamVR_Actions._default.Haptic.Execute(0, secs, 60, amplitude, inputSource);
        }

        public override VRControllerRenderModelType GetRenderModelType()
        {
            if (null == controllerObj)
            {
                Debug.LogError("[SteamVR2ControllerManager][GetRenderModelType] controllerObj is null, renderModelType : " + renderModelType.ToString());
                return renderModelType;
            }

            var steamVRRenderModel = controllerObj.GetComponentInChildren<SteamVR_RenderModel>(true);
            if (null == steamVRRenderModel)
            {
                Debug.LogError("[SteamVR2ControllerManager][GetRenderModelType] steamVRRenderModel is null, renderModelType : " + renderModelType.ToString());
                return renderModelType;
            }

            var renderModelNameList = steamVRRenderModel.GetComponentRenderModelNameList();
            for (int idx = 0; idx < renderModelNameList.Count; ++idx)
            {
                if (renderModelNameList[idx].ToLower().Contains(COSMOS_MODEL_NUMBER))
                {
                    renderModelType = VRControllerRenderModelType.Horus;
                    break;
                }
                else if (renderModelNameList[idx].ToLower().Contains(VIVE_MODEL_NUMBER))
                {
                    renderModelType = VRControllerRenderModelType.Vive;
                    break;
                }
                else if (renderModelNameList[idx].ToLower().Contains(VALVE_INDEX_MODEL_NUMBER))
                {
                    renderModelType = VRControllerRenderModelType.Index;
                    break;
                }
                else if (renderModelNameList[idx].ToLower().Contains(OCULUS_RIFT_MODEL_NUMBER))
                {
                    renderModelType = VRControllerRenderModelType.Oculus;
                    break;
                }
                else if (renderModelNameList[idx].ToLower().Contains(SUNRISE_MODEL_NUMBER))
                {
                    renderModelType = VRControllerRenderModelType.Horus;
                    break;
                }
            }
            return renderModelType;
        }

        protected override bool SetControllerModelVisible(bool visible)
        {
            if (controllerObj != null)
            {
                var modelRenderers = controllerObj.transform.Find("Model").GetComponentsInChildren<MeshRenderer>(true);
                for (int i = 0; i < modelRenderers.Length; ++i)
                {
                    modelRenderers[i].enabled = visible;
                }
                return true;
            }

            return false;
        }
    }
}
#endif // UNITY_STANDALONE
