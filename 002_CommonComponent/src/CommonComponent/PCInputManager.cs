#if UNITY_EDITOR || UNITY_STANDALONE

using UnityEngine;
using System.Collections.Generic;

namespace CommonComponent
{
    public class PCInputManager : IInputManager
    {
        #region PC versions

        private PCControllerManager pcLeftControllerManager;
        private PCControllerManager pcRightControllerManager;
        private int detectMouseLeftDownFrame = 0;

        private Dictionary<ButtonId, bool> availableButtons = new Dictionary<ButtonId, bool>
        {
            { ButtonId.TRIGGER, true },
            { ButtonId.GRIP, false },
            { ButtonId.TOUCH_PAD, true },
            { ButtonId.APPLICATION_MENU, false }
        };

        private bool IsAvailableButton(ButtonId theButtonId)
        {
            return availableButtons.ContainsKey(theButtonId) && availableButtons[theButtonId];
        }

        public void UpdateAvailableButton(ButtonId theButtonId, bool value)
        {
            if (availableButtons.ContainsKey(theButtonId))
            {
                availableButtons[theButtonId] = value;
            }
            else
            {
                Debug.LogError($"[PCInputManager::UpdateAvailableButton] The button not support. Button:{theButtonId.ToString()}");
            }
        }

        protected override bool IsLeftControllerReady() { return true; }
        protected override bool IsRightControllerReady() { return true; }

        protected override void SetPlatformControllerManagers(IControllerManager leftControllerManager, IControllerManager rightControllerManager)
        {
            pcLeftControllerManager = leftControllerManager as PCControllerManager;
            pcRightControllerManager = rightControllerManager as PCControllerManager;
        }


        public override bool GetPressDown(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    if (!IsAvailableButton(buttonId))
                    {
                        break;
                    }
                    if (buttonId == ButtonId.APPLICATION_MENU)
                    {
                        return Input.GetMouseButtonDown(1);
                    }
                    if (buttonId == ButtonId.TRIGGER)
                    {
                        return detectMouseLeftDownFrame == 1;
                    }
                    if (buttonId == ButtonId.GRIP)
                    {
                        return Input.GetMouseButtonDown(2);
                    }
                    if (buttonId == ButtonId.TOUCH_PAD)
                    {
                        return Input.GetMouseButtonDown(2) || Input.mouseScrollDelta.y != 0;
                    }
                    break;
            }
            return false;
        }

        public override bool GetPress(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    if (!IsAvailableButton(buttonId))
                    {
                        break;
                    }
                    if (buttonId == ButtonId.APPLICATION_MENU)
                    {
                        return Input.GetMouseButton(1);
                    }
                    if (buttonId == ButtonId.TRIGGER)
                    {
                        if (detectMouseLeftDownFrame > 1) { return false; }
                        return Input.GetMouseButton(0);
                    }
                    if (buttonId == ButtonId.GRIP)
                    {
                        return Input.GetMouseButton(2);
                    }
                    if (buttonId == ButtonId.TOUCH_PAD)
                    {
                        return Input.GetMouseButton(2) || Input.mouseScrollDelta.y != 0;
                    }
                    break;
            }
            return false;
        }

        public override bool GetPressUp(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    if (!IsAvailableButton(buttonId))
                    {
                        break;
                    }
                    if (buttonId == ButtonId.APPLICATION_MENU)
                    {
                        return Input.GetMouseButtonUp(1);
                    }
                    if (buttonId == ButtonId.TRIGGER)
                    {
                        if (detectMouseLeftDownFrame > 1) { return false; }
                        // A release held back above is reported with the late press-down.
                        return Input.GetMouseButtonUp(0) || (detectMouseLeftDownFrame == 1 && !Input.GetMouseButton(0));

                    }
                    if (buttonId == ButtonId.GRIP)
                    {
                        return Input.GetMouseButtonUp(2);
                    }
                    if (buttonId == ButtonId.TOUCH_PAD)
                    {
                        return Input.GetMouseButtonUp(2) || Input.mouseScrollDelta.y != 0;
                    }
                    break;
            }
            return false;
        }

        public override bool GetTouchUp(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    return IsAvailableButton(buttonId) && buttonId == ButtonId.TOUCH_PAD && Input.mouseScrollDelta.y != 0;
            }
            return false;
        }

        public override bool GetTouch(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    return IsAvailableButton(buttonId) && buttonId == ButtonId.TOUCH_PAD && Input.mouseScrollDelta.y != 0;
            }
            return false;
        }

        public override bool GetTouchDown(ButtonId buttonId, Hand handId)
        {
            if (IsDisableInput)
            {
                return false;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return false;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    break;
                case Hand.RIGHT:
                default:
                    return IsAvailableButton(buttonId) && buttonId == ButtonId.TOUCH_PAD && Input.mouseScrollDelta.y != 0;
            }
            return false;
        }

        public override TouchPadDirection GetTouchPadDirection(Hand handId)
        {
            if (IsDisableInput)
            {
                return TouchPadDirection.NONE;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return TouchPadDirection.NONE;
            }
            if (Input.mouseScrollDelta.y > 0)
            {
                return TouchPadDirection.UP;
            }
            if (Input.mouseScrollDelta.y < 0)
            {
                return TouchPadDirection.DOWN;
            }

            if (!GetPressDown(ButtonId.TOUCH_PAD, handId))
            {
                return TouchPadDirection.NONE;
            }
            Vector2 v = GetTouchPadAxis(handId);
            if (v.x > 0 && v.y > 0)
            {
                if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                {
                    return TouchPadDirection.RIGHT;
                }
                else
                {
                    return TouchPadDirection.UP;
                }
            }
            if (v.x > 0 && v.y < 0)
            {
                if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                {
                    return TouchPadDirection.RIGHT;
                }
                else
                {
                    return TouchPadDirection.DOWN;
                }
            }
            if (v.x < 0 && v.y > 0)
            {
                if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                {
                    return TouchPadDirection.LEFT;
                }
                else
                {
                    return TouchPadDirection.UP;
                }
            }
            if (v.x < 0 && v.y < 0)
            {
                if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                {
                    return TouchPadDirection.LEFT;
                }
                else
                {
                    return TouchPadDirection.DOWN;
                }
            }
            return TouchPadDirection.NONE;
        }

        public override Vector2 GetTouchPadAxisWithoutPressCheck(Hand handId)
        {
            switch (handId)
            {
                case Hand.LEFT:
                    return Vector2.zero;
                case Hand.RIGHT:
                default:
                    return Input.mouseScrollDelta;
            }
        }

        public override Vector2 GetTouchPadAxis(Hand handId)
        {
            if (!GetPress(ButtonId.TOUCH_PAD, handId))
            {
                switch (handId)
                {
                    case Hand.LEFT:
                        return Vector2.zero;
                    case Hand.RIGHT:
                    default:
                        return Input.mouseScrollDelta;
                }
            }
            return GetTouchPadAxisWithoutPressCheck(handId);
        }

        public override float GetTriggerValue(Hand handId)
        {
            if (IsDisableInput)
            {
                return 0;
            }
            if ((handId == Hand.LEFT && !pcLeftControllerManager.InputEnabled) || (handId == Hand.RIGHT && !pcRightControllerManager.InputEnabled))
            {
                return 0;
            }
            switch (handId)
            {
                case Hand.LEFT:
                    return 0;
                case Hand.RIGHT:
                    return 0;
            }
            return 0;
        }

        protected override void UpdateVRDevices()
        {

        }
        #endregion

        private void LateUpdate()
        {
            if (detectMouseLeftDownFrame != 0)
            {
                detectMouseLeftDownFrame--;
            }
            if (Input.GetMouseButtonDown(0))
            {
                detectMouseLeftDownFrame = 2;
            }
        }

        private ButtonId MapButton(ulong buttonMask)
        {
            return ButtonId.TRIGGER;
        }

        private ulong MapButtonInverse(ButtonId buttonId)
        {
            return 0;
        }
    }
}
#endif // UNITY_EDITOR || UNITY_STANDALONE
