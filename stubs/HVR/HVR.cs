// Stand-in for the HVR runtime of Vive Cosmos ("Horus") headsets: its init and its tracked front
// camera, whose frames and pose the host sets.
using UnityEngine;

namespace HVR
{
    public enum EHVRErrorCode { None, InitFailed }

    public enum EHVRApplicationType { Scene }

    public class HVRClass
    {
        /// <summary>Host side: whether the HVR runtime is installed.</summary>
        public static bool RuntimeInstalled;

        internal static bool initialized;

        static HVRClass()
        {
            EngineHost.OnReset += () => RuntimeInstalled = initialized = false;
        }

        public static void Init(ref EHVRErrorCode error, EHVRApplicationType applicationType)
        {
            initialized = RuntimeInstalled;
            error = initialized ? EHVRErrorCode.None : EHVRErrorCode.InitFailed;
        }
    }

    public struct HVR_RigidTransform
    {
        public Vector3 pos;
        public Quaternion rot;
    }

    public class HVR_TrackedCamera
    {
        /// <summary>Host side: the camera's current frame (null: no camera), tracking and pose.</summary>
        public static Texture2D Frame;
        public static bool HasTracking;
        public static HVR_RigidTransform Pose = new HVR_RigidTransform { rot = Quaternion.identity };

        private static VideoStreamTexture[] sources;

        static HVR_TrackedCamera()
        {
            EngineHost.OnReset += () =>
            {
                sources = null;
                Frame = null;
                HasTracking = false;
                Pose = new HVR_RigidTransform { rot = Quaternion.identity };
            };
        }

        public static VideoStreamTexture Source(bool undistorted)
        {
            if (sources == null)
            {
                sources = new[] { new VideoStreamTexture(), new VideoStreamTexture() };
            }
            return sources[undistorted ? 1 : 0];
        }

        public class VideoStreamTexture
        {
            private int acquired;

            public bool hasCamera { get { return HVRClass.initialized && Frame != null; } }
            public void Acquire() { acquired++; }
            public void Release() { if (acquired > 0) acquired--; }
            public Texture2D texture { get { return acquired > 0 && hasCamera ? Frame : null; } }
            public bool hasTracking { get { return texture != null && HasTracking; } }
            public HVR_RigidTransform transform { get { return Pose; } }
        }
    }
}
