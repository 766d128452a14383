/*
 * Answers abstract ButtonId and Hand input queries from the SteamVR "vrsystem" action set, which
 * is activated for all sources in Awake. Each query first checks the global
 * IInputManager.IsDisableInput flag and then the matching hand's InputEnabled on its controller
 * manager. After that it maps the button to a boolean, vector2 or single action and reads it for
 * the left or right hand source. Buttons with no mapped action read as false or zero, and touchpad
 * direction is derived from a press-down plus the pad axis.
 */
using UnityEngine;
using Valve.VR;

namespace CommonComponent
{
	public class SteamVR2InputManager : IInputManager
	{
		/// <summary>
		/// The managers are cast with "as", so a manager of any other type becomes null and its
		/// ready check returns false.
		/// </summary>
		private SteamVR2ControllerManager svr2LeftControllerManager;
		private SteamVR2ControllerManager svr2RightControllerManager;

		private void Awake()
		{
			// The action set is activated for every input source so that its actions report state
			// for either hand.
			SteamVR_Actions.vrsystem.Activate(Valve.VR.SteamVR_Input_Sources.Any);
		}

		protected override bool IsLeftControllerReady()
		{
			return (svr2LeftControllerManager != null && svr2LeftControllerManager.IsReady());
		}

		protected override bool IsRightControllerReady()
		{
			return (svr2RightControllerManager != null && svr2RightControllerManager.IsReady());
		}

		protected override void SetPlatformControllerManagers(IControllerManager leftControllerManager, IControllerManager rightControllerManager)
		{
			this.svr2LeftControllerManager = leftControllerManager as SteamVR2ControllerManager;
			this.svr2RightControllerManager = rightControllerManager as SteamVR2ControllerManager;
		}

		public override bool GetPressDown(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			// A hand is blocked only when its manager is ready and InputEnabled is false. A
			// missing or not-ready manager does not block the read. Any other Hand value skips
			// this gate entirely.
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}
			SteamVR_Action_Boolean tempButtonAction = MapButtonPressActionBoolean(buttonId);
			if (tempButtonAction == null)
				return false;
			// Any Hand other than LEFT, including values beyond RIGHT, is read from the right-hand
			// source.
			return handId switch {
				Hand.LEFT => tempButtonAction.GetStateDown(SteamVR_Input_Sources.LeftHand),
				_ => tempButtonAction.GetStateDown(SteamVR_Input_Sources.RightHand),
			};
		}

		public override bool GetPress(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}

			SteamVR_Action_Boolean tempButtonAction = MapButtonPressActionBoolean(buttonId);
			if (tempButtonAction == null)
				return false;
			return handId switch {
				Hand.LEFT => tempButtonAction.GetState(SteamVR_Input_Sources.LeftHand),
				_ => tempButtonAction.GetState(SteamVR_Input_Sources.RightHand),
			};
		}

		public override bool GetPressUp(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}

			SteamVR_Action_Boolean tempButtonAction = MapButtonPressActionBoolean(buttonId);
			if (tempButtonAction == null)
				return false;
			return handId switch {
				Hand.LEFT => tempButtonAction.GetStateUp(SteamVR_Input_Sources.LeftHand),
				_ => tempButtonAction.GetStateUp(SteamVR_Input_Sources.RightHand),
			};
		}

		public override bool GetTouchUp(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}

			// Only TOUCH_PAD and TRIGGER have touch actions. Other buttons log an error and the
			// method returns false.
			SteamVR_Action_Boolean tempTouchAction = MapButtonTouchActionBoolean(buttonId);
			if (tempTouchAction == null)
				return false;
			return handId switch {
				Hand.LEFT => tempTouchAction.GetStateUp(SteamVR_Input_Sources.LeftHand),
				_ => tempTouchAction.GetStateUp(SteamVR_Input_Sources.RightHand),
			};
		}

		public override bool GetTouch(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}

			SteamVR_Action_Boolean tempTouchAction = MapButtonTouchActionBoolean(buttonId);
			if (tempTouchAction == null)
				return false;
			return handId switch {
				Hand.LEFT => tempTouchAction.GetState(SteamVR_Input_Sources.LeftHand),
				_ => tempTouchAction.GetState(SteamVR_Input_Sources.RightHand),
			};
		}

		public override bool GetTouchDown(ButtonId buttonId, Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return false;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return false;
			}

			SteamVR_Action_Boolean tempTouchAction = MapButtonTouchActionBoolean(buttonId);
			if (tempTouchAction == null)
				return false;
			return handId switch {
				Hand.LEFT => tempTouchAction.GetStateDown(SteamVR_Input_Sources.LeftHand),
				_ => tempTouchAction.GetStateDown(SteamVR_Input_Sources.RightHand),
			};
		}

		public override TouchPadDirection GetTouchPadDirection(Hand handId)
		{
			// A direction is reported only on the frame the touchpad is pressed down, and on every
			// other frame the result is NONE.
			if (!GetPressDown(ButtonId.TOUCH_PAD, handId))
				return TouchPadDirection.NONE;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return TouchPadDirection.NONE;
			}

			// Worked examples: axis (0.6, -0.3) falls in the x>0, y<0 quadrant and |0.6| > |0.3|,
			// so the result is RIGHT. Axis (0.2, 0.9) gives UP. If either component is exactly 0,
			// such as (0.5, 0), no branch matches and the result is NONE.
			Vector2 tempAxis = GetTouchPadAxis(handId);
			if (tempAxis.x > 0 && tempAxis.y > 0)
			{
				// When |x| equals |y| the vertical direction wins.
				return (Mathf.Abs(tempAxis.x) > Mathf.Abs(tempAxis.y)) ? TouchPadDirection.RIGHT : TouchPadDirection.UP;
			}
			else if (tempAxis.x > 0 && tempAxis.y < 0)
			{
				return (Mathf.Abs(tempAxis.x) > Mathf.Abs(tempAxis.y)) ? TouchPadDirection.RIGHT : TouchPadDirection.DOWN;
			}
			else if (tempAxis.x < 0 && tempAxis.y > 0)
			{
				return (Mathf.Abs(tempAxis.x) > Mathf.Abs(tempAxis.y)) ? TouchPadDirection.LEFT : TouchPadDirection.UP;
			}
			else if (tempAxis.x < 0 && tempAxis.y < 0)
			{
				return (Mathf.Abs(tempAxis.x) > Mathf.Abs(tempAxis.y)) ? TouchPadDirection.LEFT : TouchPadDirection.DOWN;
			}
			return TouchPadDirection.NONE;
		}

		public override Vector2 GetTouchPadAxisWithoutPressCheck(Hand handId)
		{
			// Reads the raw trackpad position without checking IsDisableInput, InputEnabled or any
			// press.
			return handId switch {
				Hand.LEFT => MapActionVector2(ButtonId.TOUCH_PAD).GetAxis(SteamVR_Input_Sources.LeftHand),
				_ => MapActionVector2(ButtonId.TOUCH_PAD).GetAxis(SteamVR_Input_Sources.RightHand),
			};
		}

		public override Vector2 GetTouchPadAxis(Hand handId)
		{
			// Returns zero unless the pad is held. GetPress also applies the disable checks.
			if (!GetPress(ButtonId.TOUCH_PAD, handId))
				return Vector2.zero;
			return GetTouchPadAxisWithoutPressCheck(handId);
		}

		public override float GetTriggerValue(Hand handId)
		{
			if (IInputManager.IsDisableInput)
				return 0f;
			if ((handId == Hand.LEFT && IsLeftControllerReady() && !svr2LeftControllerManager.InputEnabled) ||
				(handId == Hand.RIGHT && IsRightControllerReady() && !svr2RightControllerManager.InputEnabled))
			{
				return 0f;
			}
			// Any Hand other than LEFT or RIGHT returns 0 without reading an action.
			if (handId == Hand.LEFT)
				return MapActionSingle(ButtonId.TRIGGER).GetAxis(SteamVR_Input_Sources.LeftHand);
			else if (handId == Hand.RIGHT)
				return MapActionSingle(ButtonId.TRIGGER).GetAxis(SteamVR_Input_Sources.RightHand);
			else
				return 0f;
		}

		protected override void UpdateVRDevices()
		{

		}

		private SteamVR_Action_Boolean MapButtonPressActionBoolean(ButtonId buttonId)
		{
			// Unlisted buttons map to null, which the press queries treat as false without
			// logging.
			return buttonId switch {
				ButtonId.APPLICATION_MENU => SteamVR_Actions.vrsystem.AppMenu,
				ButtonId.GRIP => SteamVR_Actions.vrsystem.Grip,
				ButtonId.SYSTEM => SteamVR_Actions.vrsystem.System,
				ButtonId.TOUCH_PAD => SteamVR_Actions.vrsystem.TrackPad,
				ButtonId.TRIGGER => SteamVR_Actions.vrsystem.Trigger,
				ButtonId.A => SteamVR_Actions.vrsystem.A,
				ButtonId.Bumper => SteamVR_Actions.vrsystem.Bumper,
				ButtonId.Menu => SteamVR_Actions.vrsystem.Menu,
				_ => null,
			};
		}

		private SteamVR_Action_Boolean MapButtonTouchActionBoolean(ButtonId buttonId)
		{
			switch (buttonId)
			{
				case ButtonId.TOUCH_PAD:
					return SteamVR_Actions.vrsystem.TrackPadTouch;
				case ButtonId.TRIGGER:
					return SteamVR_Actions.vrsystem.TriggerTouch;
				default:
					// This error is logged on every call for an unmapped button, which can mean
					// once per frame if polled.
					Debug.LogError("[SteamVR2InputManager::MapButtonTouchActionBoolean] The button " + buttonId.ToString() + " has no corresponding boolean action.");
					return null;
			}
		}

		private SteamVR_Action_Vector2 MapActionVector2(ButtonId buttonId)
		{
			// TOUCH_PAD is the only button with a vector2 action. Any other button returns null,
			// and a caller that reads the axis from it would dereference null.
			if (buttonId == ButtonId.TOUCH_PAD)
				return SteamVR_Actions.vrsystem.TrackPadPos;
			else
			{
				Debug.LogError("[SteamVR2InputManager::MapActionVector2] The button " + buttonId.ToString() + " has no corresponding boolean action.");
				return null;
			}
		}

		private SteamVR_Action_Single MapActionSingle(ButtonId buttonId)
		{
			// TRIGGER is the only button with a single-axis action, and any other button logs an
			// error and returns null.
			if (buttonId == ButtonId.TRIGGER)
				return SteamVR_Actions.vrsystem.TriggerValue;
			else
			{
				Debug.LogError("[SteamVR2InputManager::MapActionSingle] The button " + buttonId.ToString() + " has no corresponding boolean action.");
				return null;
			}
		}
	}
}
