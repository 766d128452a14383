/*
 * Abstract base for one platform's input reads. SetControllerManagers passes the left and right
 * controller managers unchanged to the subclass through SetPlatformControllerManagers. Each Unity
 * Update calls UpdateVRDevices once, so the subclass can refresh its devices before the per-hand
 * press, touch, trackpad and trigger queries are made.
 */
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Button, touch, trackpad and trigger reads per hand of one platform.
    /// </summary>
    public abstract class IInputManager : MonoBehaviour
    {
        /// <summary>
        /// While set, every read of every input manager gives nothing.
        /// </summary>
        public static bool IsDisableInput;

        /// <summary>
        /// Public entry point that only forwards both managers to the platform override.
        /// </summary>
        public void SetControllerManagers(IControllerManager leftControllerManager, IControllerManager rightControllerManager)
        {
            SetPlatformControllerManagers(leftControllerManager, rightControllerManager);
        }

        protected abstract bool IsLeftControllerReady();
        protected abstract bool IsRightControllerReady();
        protected abstract void SetPlatformControllerManagers(IControllerManager leftControllerManager, IControllerManager rightControllerManager);
        protected abstract void UpdateVRDevices();

        public abstract bool GetPressDown(ButtonId buttonId, Hand handId);
        public abstract bool GetPress(ButtonId buttonId, Hand handId);
        public abstract bool GetPressUp(ButtonId buttonId, Hand handId);
        public abstract bool GetTouchUp(ButtonId buttonId, Hand handId);
        public abstract bool GetTouch(ButtonId buttonId, Hand handId);
        public abstract bool GetTouchDown(ButtonId buttonId, Hand handId);
        public abstract TouchPadDirection GetTouchPadDirection(Hand handId);
        public abstract Vector2 GetTouchPadAxisWithoutPressCheck(Hand handId);
        public abstract Vector2 GetTouchPadAxis(Hand handId);
        public abstract float GetTriggerValue(Hand handId);

        /// <summary>
        /// Virtual so a subclass can add per-frame work. An override that neither calls base.Update
        /// nor UpdateVRDevices itself stops the devices from refreshing.
        /// </summary>
        protected virtual void Update()
        {
            UpdateVRDevices();
        }
    }
}
