/*
 * Every query gives a fixed answer. Only SetControllerModelVisible does real work, switching the
 * MeshRenderers under controllerObj on or off. The per-frame data and index updates do nothing.
 */
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Non-VR mode controller: always ready, untracked, no battery and no haptics; the mouse acts
    /// as the right controller through PCInputManager.
    /// </summary>
    public class PCControllerManager : IControllerManager
    {
        public override bool IsReady()
        {
            return true;
        }

        public override bool IsControllerMoving()
        {
            return false;
        }

        public override ControllerTrackingType TrackingType()
        {
            return ControllerTrackingType.None;
        }

        public override float GetBatteryStatus()
        {
            return -1.0f;
        }

        public override void HapticPulse(float secs)
        {
        }

        public override void HapticPulse(float secs, float amplitude)
        {
        }

        public override VRControllerRenderModelType GetRenderModelType()
        {
            // Returns the inherited renderModelType field as it stands; nothing in this class
            // changes it.
            return renderModelType;
        }

        /// <summary>
        /// Returns false when there is no controller object. Otherwise it applies visible to every
        /// MeshRenderer beneath it, including inactive children because of the true argument, and
        /// returns true.
        /// </summary>
        protected override bool SetControllerModelVisible(bool visible)
        {
            if (controllerObj == null)
            {
                return false;
            }
            foreach (MeshRenderer modelRenderer in controllerObj.GetComponentsInChildren<MeshRenderer>(true))
            {
                modelRenderer.enabled = visible;
            }
            return true;
        }

        /// <summary>
        /// Empty, so the base per-frame refresh does nothing here.
        /// </summary>
        protected override void UpdateControllerData(GameObject controllerObj)
        {
        }

        protected override void UpdateControllerIndex()
        {
        }
    }
}
