using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// One hand's controller of one platform. VRSystem hands it the rig's controller object; each
    /// frame it refreshes the controller data and index.
    /// </summary>
    public abstract class IControllerManager : MonoBehaviour
    {
        protected int controllerIndex = -1;
        protected GameObject controllerObj;
        protected VRControllerRenderModelType renderModelType = VRControllerRenderModelType.Unknown;

        /// <summary>
        /// Off makes the input manager read nothing from this hand.
        /// </summary>
        public bool InputEnabled { get; set; } = true;

        public void SetControllerObj(GameObject obj)
        {
            controllerObj = obj;
            UpdateControllerData(obj);
            UpdateControllerIndex();
        }

        /// <summary>
        /// Shows or hides the controller model; false when there is no model.
        /// </summary>
        public bool SetModelVisible(bool visible)
        {
            return SetControllerModelVisible(visible);
        }

        public abstract bool IsReady();
        public abstract bool IsControllerMoving();
        public abstract ControllerTrackingType TrackingType();
        public abstract float GetBatteryStatus();
        public abstract void HapticPulse(float secs);
        public abstract void HapticPulse(float secs, float amplitude);
        public abstract VRControllerRenderModelType GetRenderModelType();
        protected abstract bool SetControllerModelVisible(bool visible);
        protected abstract void UpdateControllerData(GameObject controllerObj);
        protected abstract void UpdateControllerIndex();

        protected virtual void Update()
        {
            UpdateControllerData(controllerObj);
            UpdateControllerIndex();
        }
    }
}
