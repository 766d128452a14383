/*
 * Gives each action set a typed subclass of SteamVR_ActionSet whose virtual getters return the
 * matching static member of SteamVR_Actions. The classes hold no state of their own. Every getter
 * reads SteamVR_Actions on each call, so it returns whatever that member holds at that moment.
 */
using Valve.VR;

namespace Valve.VR
{
	/// <summary>
	/// Typed view of the "default" set, with the two actions the controller managers read: the hand
	/// pose and the haptic output.
	/// </summary>
	public class SteamVR_Input_ActionSet_default : SteamVR_ActionSet
	{
		/// <summary>
		/// The getters are virtual, so a subclass can override them to return a different action
		/// object.
		/// </summary>
		public virtual SteamVR_Action_Pose Pose { get { return SteamVR_Actions.default_Pose; } }
		public virtual SteamVR_Action_Vibration Haptic { get { return SteamVR_Actions.default_Haptic; } }

	}

	/// <summary>
	/// Driving controls: a two-axis Steering, a single-axis Throttle, and on/off Brake and Reset.
	/// </summary>
	public class SteamVR_Input_ActionSet_buggy : SteamVR_ActionSet
	{
		public virtual SteamVR_Action_Vector2 Steering { get { return SteamVR_Actions.buggy_Steering; } }
		public virtual SteamVR_Action_Single Throttle { get { return SteamVR_Actions.buggy_Throttle; } }
		public virtual SteamVR_Action_Boolean Brake { get { return SteamVR_Actions.buggy_Brake; } }
		public virtual SteamVR_Action_Boolean Reset { get { return SteamVR_Actions.buggy_Reset; } }

	}

	/// <summary>
	/// Holds only one pose action, which is kept apart from the default set's Pose.
	/// </summary>
	public class SteamVR_Input_ActionSet_mixedreality : SteamVR_ActionSet
	{
		public virtual SteamVR_Action_Pose ExternalCamera { get { return SteamVR_Actions.mixedreality_ExternalCamera; } }

	}

	/// <summary>
	/// Movement reads as a two-axis value, while Jump is a plain boolean.
	/// </summary>
	public class SteamVR_Input_ActionSet_platformer : SteamVR_ActionSet
	{
		public virtual SteamVR_Action_Vector2 Move { get { return SteamVR_Actions.platformer_Move; } }
		public virtual SteamVR_Action_Boolean Jump { get { return SteamVR_Actions.platformer_Jump; } }

	}

	/// <summary>
	/// The largest set, with thirteen getters: eleven booleans for buttons and touches, one
	/// single-axis TriggerValue and one two-axis TrackPadPos.
	/// </summary>
	public class SteamVR_Input_ActionSet_vrsystem : SteamVR_ActionSet
	{
		public virtual SteamVR_Action_Boolean TrackPad { get { return SteamVR_Actions.vrsystem_TrackPad; } }
		public virtual SteamVR_Action_Boolean Trigger { get { return SteamVR_Actions.vrsystem_Trigger; } }
		public virtual SteamVR_Action_Boolean Grip { get { return SteamVR_Actions.vrsystem_Grip; } }
		public virtual SteamVR_Action_Boolean AppMenu { get { return SteamVR_Actions.vrsystem_AppMenu; } }
		public virtual SteamVR_Action_Boolean System { get { return SteamVR_Actions.vrsystem_System; } }
		public virtual SteamVR_Action_Single TriggerValue { get { return SteamVR_Actions.vrsystem_TriggerValue; } }
		public virtual SteamVR_Action_Vector2 TrackPadPos { get { return SteamVR_Actions.vrsystem_TrackPadPos; } }
		public virtual SteamVR_Action_Boolean TrackPadTouch { get { return SteamVR_Actions.vrsystem_TrackPadTouch; } }
		public virtual SteamVR_Action_Boolean A { get { return SteamVR_Actions.vrsystem_A; } }
		public virtual SteamVR_Action_Boolean Bumper { get { return SteamVR_Actions.vrsystem_Bumper; } }
		public virtual SteamVR_Action_Boolean TriggerTouch { get { return SteamVR_Actions.vrsystem_TriggerTouch; } }
		public virtual SteamVR_Action_Boolean Menu { get { return SteamVR_Actions.vrsystem_Menu; } }
		/// <summary>
		/// Reads vrsystem_Haptic rather than default_Haptic, so the two Haptic getters reach
		/// different members.
		/// </summary>
		public virtual SteamVR_Action_Vibration Haptic { get { return SteamVR_Actions.vrsystem_Haptic; } }

	}

}
