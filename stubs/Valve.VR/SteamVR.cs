// Stand-in for SteamVR's Unity plugin classes over the OpenVR runtime stand-in: SteamVR.instance
// (headset strings), SteamVR_Events (system events), SteamVR_RenderModel (the render model of a
// controller) and SteamVR_TrackedCamera (the headset's front camera feed).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR
{
    public partial class SteamVR
    {
        private static readonly SteamVR current = new SteamVR();

        /// <summary>Null while no runtime with a headset runs.</summary>
        public static SteamVR instance
        {
            get { return OpenVR.System != null ? current : null; }
        }

        public string hmd_ModelNumber
        {
            get { return OpenVRRuntime.Devices[OpenVR.k_unTrackedDeviceIndex_Hmd]?.ModelNumber ?? ""; }
        }

        public string hmd_TrackingSystemName
        {
            get { return OpenVRRuntime.Devices[OpenVR.k_unTrackedDeviceIndex_Hmd]?.TrackingSystemName ?? ""; }
        }
    }

    public static partial class SteamVR_Events
    {
        public class Event<T>
        {
            private UnityAction<T> action;

            public void Listen(UnityAction<T> listener) { action += listener; }

            public void Remove(UnityAction<T> listener) { action -= listener; }

            public void Send(T arg) { action?.Invoke(arg); }
        }

        private static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

        /// <summary>The channel of one runtime event type (OpenVRRuntime.SendEvent sends on it).</summary>
        public static Event<VREvent_t> System(EVREventType eventType)
        {
            if (!systemEvents.TryGetValue(eventType, out Event<VREvent_t> e))
            {
                e = systemEvents[eventType] = new Event<VREvent_t>();
            }
            return e;
        }
    }

    /// <summary>Shows the render model of the controller in a hand role.</summary>
    public class SteamVR_RenderModel : MonoBehaviour
    {
        public ETrackedControllerRole role;

        /// <summary>Render model names of the device's components; empty while no device is there.</summary>
        public List<string> GetComponentRenderModelNameList()
        {
            var names = new List<string>();
            if (OpenVR.System == null)
            {
                return names;
            }
            TrackedDevice device = OpenVRRuntime.Device(OpenVR.System.GetTrackedDeviceIndexForControllerRole(role));
            if (device != null && !string.IsNullOrEmpty(device.RenderModelName))
            {
                names.Add(device.RenderModelName);
            }
            return names;
        }
    }

    public struct VRTextureBounds_t
    {
        public float uMin, vMin, uMax, vMax;
    }

    public partial class SteamVR_Utils
    {
        public struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;
        }
    }

    public class SteamVR_TrackedCamera
    {
        private static VideoStreamTexture[] sources;

        static SteamVR_TrackedCamera()
        {
            EngineHost.OnReset += () => sources = null;
        }

        public static VideoStreamTexture Source(bool undistorted)
        {
            if (sources == null)
            {
                sources = new[] { new VideoStreamTexture(), new VideoStreamTexture() };
            }
            return sources[undistorted ? 1 : 0];
        }

        /// <summary>The front camera's frames while acquired.</summary>
        public class VideoStreamTexture
        {
            private ulong acquired;

            private static TrackedCameraState Camera
            {
                get { return OpenVR.System != null ? OpenVRRuntime.Camera : null; }
            }

            public bool hasCamera
            {
                get { return Camera != null; }
            }

            public ulong Acquire()
            {
                // Acquire only counts callers in this stub, while the SteamVR plugin also opens
                // the runtime's video streaming service when it first acquires; texture reads that
                // count, so it stays null until at least one Acquire has not been released.
                return ++acquired;
            }

            public ulong Release()
            {
                return acquired > 0 ? --acquired : 0;
            }

            public Texture2D texture
            {
                // Gives back the frame the host set, unchanged, on every read, whereas the
                // plugin's texture property fetches the latest frame from the runtime's camera
                // service each time it is read.
                get { return acquired > 0 && Camera != null ? Camera.Frame : null; }
            }

            public bool hasTracking
            {
                get { return texture != null && Camera.HasTracking; }
            }

            public VRTextureBounds_t frameBounds
            {
                get { return Camera != null ? Camera.FrameBounds : default(VRTextureBounds_t); }
            }

            public SteamVR_Utils.RigidTransform transform
            {
                get { return Camera != null ? new SteamVR_Utils.RigidTransform { pos = Camera.Position, rot = Camera.Rotation } : new SteamVR_Utils.RigidTransform { rot = Quaternion.identity }; }
            }
        }
    }
}
