// Stand-in for the OpenVR runtime as SteamVR's C# binding (openvr_api) exposes it: the headset,
// controllers, their properties, activity levels and events, held as state that the host sets
// through OpenVRRuntime. No headset started = no runtime: OpenVR.System is null.
using System;
using UnityEngine;

namespace Valve.VR
{
    public enum ETrackedControllerRole { Invalid, LeftHand, RightHand }

    public enum EDeviceActivityLevel
    {
        k_EDeviceActivityLevel_Unknown = -1,
        k_EDeviceActivityLevel_Idle = 0,
        k_EDeviceActivityLevel_UserInteraction = 1,
        k_EDeviceActivityLevel_Standby = 3
    }

    public enum ETrackedDeviceProperty { Prop_DeviceBatteryPercentage_Float }

    public enum ETrackedPropertyError { TrackedProp_Success, TrackedProp_UnknownProperty, TrackedProp_InvalidDevice }

    public enum EVREventType { VREvent_EnterStandbyMode, VREvent_LeaveStandbyMode }

    public struct VREvent_t
    {
        public uint trackedDeviceIndex;
    }

    public partial class OpenVR
    {
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;
        public const uint k_unMaxTrackedDeviceCount = 64;

        private static readonly CVRSystem system = new CVRSystem();

        /// <summary>Null while no runtime with a headset runs.</summary>
        public static CVRSystem System
        {
            get { return OpenVRRuntime.IsRunning ? system : null; }
        }
    }

    public partial class CVRSystem
    {
        public uint GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole role)
        {
            for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
            {
                if (OpenVRRuntime.Devices[i] != null && OpenVRRuntime.Devices[i].Role == role && role != ETrackedControllerRole.Invalid) return i;
            }
            return OpenVR.k_unTrackedDeviceIndexInvalid;
        }

        public EDeviceActivityLevel GetTrackedDeviceActivityLevel(uint index)
        {
            TrackedDevice device = OpenVRRuntime.Device(index);
            return device != null ? device.ActivityLevel : EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown;
        }

        public float GetFloatTrackedDeviceProperty(uint index, ETrackedDeviceProperty prop, ref ETrackedPropertyError error)
        {
            TrackedDevice device = OpenVRRuntime.Device(index);
            if (device == null)
            {
                error = ETrackedPropertyError.TrackedProp_InvalidDevice;
                return 0f;
            }
            if (float.IsNaN(device.BatteryPercentage))
            {
                error = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0f;
            }
            error = ETrackedPropertyError.TrackedProp_Success;
            return device.BatteryPercentage;
        }
    }

    /// <summary>One tracked device of the runtime, as the host sets it.</summary>
    public class TrackedDevice
    {
        public ETrackedControllerRole Role = ETrackedControllerRole.Invalid;
        public EDeviceActivityLevel ActivityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
        public string ModelNumber = "";
        public string TrackingSystemName = "";
        public string RenderModelName = "";
        /// <summary>0..1; NaN for a device without a battery.</summary>
        public float BatteryPercentage = float.NaN;
    }

    /// <summary>The headset's front camera, as the host sets it.</summary>
    public class TrackedCameraState
    {
        public Texture2D Frame;
        public bool HasTracking = true;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public VRTextureBounds_t FrameBounds = new VRTextureBounds_t { uMin = 0f, vMin = 0f, uMax = 1f, vMax = 1f };
    }

    /// <summary>
    /// The host side of the runtime stand-in: start a headset, connect controllers, set device
    /// state and the front camera, send events. EngineHost.Reset shuts it down.
    /// </summary>
    public static class OpenVRRuntime
    {
        public static readonly TrackedDevice[] Devices = new TrackedDevice[OpenVR.k_unMaxTrackedDeviceCount];

        /// <summary>The headset's front camera; null when it has none.</summary>
        public static TrackedCameraState Camera;

        static OpenVRRuntime()
        {
            EngineHost.OnReset += Shutdown;
        }

        public static bool IsRunning
        {
            get { return Devices[OpenVR.k_unTrackedDeviceIndex_Hmd] != null; }
        }

        internal static TrackedDevice Device(uint index)
        {
            return index < OpenVR.k_unMaxTrackedDeviceCount ? Devices[index] : null;
        }

        /// <summary>Starts the runtime with a headset (device 0) of this model and tracking system.</summary>
        public static void StartHeadset(string modelNumber, string trackingSystemName)
        {
            Shutdown();
            Devices[OpenVR.k_unTrackedDeviceIndex_Hmd] = new TrackedDevice { ModelNumber = modelNumber, TrackingSystemName = trackingSystemName };
        }

        /// <summary>Connects a controller in the first free device slot.</summary>
        public static void ConnectController(ETrackedControllerRole role, string renderModelName, float batteryPercentage)
        {
            Devices[Array.FindIndex(Devices, 1, d => d == null)] = new TrackedDevice { Role = role, RenderModelName = renderModelName, BatteryPercentage = batteryPercentage };
        }

        /// <summary>Delivers a system event of the runtime to its SteamVR_Events listeners.</summary>
        public static void SendEvent(EVREventType type, uint trackedDeviceIndex)
        {
            SteamVR_Events.System(type).Send(new VREvent_t { trackedDeviceIndex = trackedDeviceIndex });
        }

        private static void Shutdown()
        {
            Array.Clear(Devices, 0, Devices.Length);
            Camera = null;
        }
    }
}
