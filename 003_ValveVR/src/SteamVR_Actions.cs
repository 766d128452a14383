/*
 * Holds one static instance per SteamVR input action and action set, each created from a path
 * string and exposed through a read-only property that returns it via GetCopy. PreInitialize runs
 * setup in a fixed order. First the five action sets are created and listed in
 * SteamVR_Input.actionSets. Then the 32 actions are created, and InitializeActionArrays sorts them
 * into SteamVR_Input's flat and per-type arrays, with SteamVR_Input's own preinitialize steps
 * called between these stages. The static fields are the only state kept here and stay null until
 * PreInitialize runs, so the properties should not be read before it.
 */
using UnityEngine;

namespace Valve.VR
{
    /// <summary>
    /// Static-only holder: every public property mirrors a private static field of the same name
    /// with a "p_" prefix.
    /// </summary>
    public class SteamVR_Actions
    {
        /// <summary>
        /// Backing field for the InteractUI action of the default set; like every action field here
        /// it starts null and is assigned only in PreInitActions.
        /// </summary>
        static SteamVR_Action_Boolean p_default_InteractUI;
        /// <summary>
        /// Accessor pattern shared by all 32 action properties: it returns the backing field passed
        /// through GetCopy, with the action's own type as the type argument, so the property type
        /// and the type argument must change together if an action's type changes.
        /// </summary>
        public static SteamVR_Action_Boolean default_InteractUI
        {
            get
            {
                // Reads the backing field on every call; because the field is filled only by
                // PreInitActions, reading this property before then hands a null field to GetCopy.
                return p_default_InteractUI.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_default_Teleport;
        public static SteamVR_Action_Boolean default_Teleport
        {
            get
            {
                return p_default_Teleport.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_default_GrabPinch;
        public static SteamVR_Action_Boolean default_GrabPinch
        {
            get
            {
                return p_default_GrabPinch.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_default_GrabGrip;
        public static SteamVR_Action_Boolean default_GrabGrip
        {
            get
            {
                return p_default_GrabGrip.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        /// <summary>
        /// Pose type; this action goes into actionsPose and actionsIn but is left out of
        /// actionsNonPoseNonSkeletonIn.
        /// </summary>
        static SteamVR_Action_Pose p_default_Pose;
        public static SteamVR_Action_Pose default_Pose
        {
            get
            {
                return p_default_Pose.GetCopy<SteamVR_Action_Pose>();
            }
        }

        /// <summary>
        /// The two skeleton actions, left and right hand, are listed in actionsSkeleton and
        /// actionsIn and, like the pose actions, are kept out of actionsNonPoseNonSkeletonIn.
        /// </summary>
        static SteamVR_Action_Skeleton p_default_SkeletonLeftHand;
        public static SteamVR_Action_Skeleton default_SkeletonLeftHand
        {
            get
            {
                return p_default_SkeletonLeftHand.GetCopy<SteamVR_Action_Skeleton>();
            }
        }

        static SteamVR_Action_Skeleton p_default_SkeletonRightHand;
        public static SteamVR_Action_Skeleton default_SkeletonRightHand
        {
            get
            {
                return p_default_SkeletonRightHand.GetCopy<SteamVR_Action_Skeleton>();
            }
        }

        /// <summary>
        /// Single-valued action; one of the three entries of actionsSingle, alongside
        /// buggy_Throttle and vrsystem_TriggerValue.
        /// </summary>
        static SteamVR_Action_Single p_default_Squeeze;
        public static SteamVR_Action_Single default_Squeeze
        {
            get
            {
                return p_default_Squeeze.GetCopy<SteamVR_Action_Single>();
            }
        }

        static SteamVR_Action_Boolean p_default_HeadsetOnHead;
        public static SteamVR_Action_Boolean default_HeadsetOnHead
        {
            get
            {
                return p_default_HeadsetOnHead.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_default_SnapTurnLeft;
        public static SteamVR_Action_Boolean default_SnapTurnLeft
        {
            get
            {
                return p_default_SnapTurnLeft.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_default_SnapTurnRight;
        public static SteamVR_Action_Boolean default_SnapTurnRight
        {
            get
            {
                return p_default_SnapTurnRight.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        /// <summary>
        /// Vibration action created from an "/out/" path; with vrsystem_Haptic it is one of only
        /// two output actions, so it appears in actions, actionsOut and actionsVibration but not in
        /// actionsIn.
        /// </summary>
        static SteamVR_Action_Vibration p_default_Haptic;
        public static SteamVR_Action_Vibration default_Haptic
        {
            get
            {
                return p_default_Haptic.GetCopy<SteamVR_Action_Vibration>();
            }
        }

        /// <summary>
        /// Actions of the platformer set; their paths begin with "/actions/platformer", the path
        /// given to p_platformer in StartPreInitActionSets.
        /// </summary>
        static SteamVR_Action_Vector2 p_platformer_Move;
        public static SteamVR_Action_Vector2 platformer_Move
        {
            get
            {
                return p_platformer_Move.GetCopy<SteamVR_Action_Vector2>();
            }
        }

        static SteamVR_Action_Boolean p_platformer_Jump;
        public static SteamVR_Action_Boolean platformer_Jump
        {
            get
            {
                return p_platformer_Jump.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Vector2 p_buggy_Steering;
        public static SteamVR_Action_Vector2 buggy_Steering
        {
            get
            {
                return p_buggy_Steering.GetCopy<SteamVR_Action_Vector2>();
            }
        }

        static SteamVR_Action_Single p_buggy_Throttle;
        public static SteamVR_Action_Single buggy_Throttle
        {
            get
            {
                return p_buggy_Throttle.GetCopy<SteamVR_Action_Single>();
            }
        }

        static SteamVR_Action_Boolean p_buggy_Brake;
        public static SteamVR_Action_Boolean buggy_Brake
        {
            get
            {
                return p_buggy_Brake.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_buggy_Reset;
        public static SteamVR_Action_Boolean buggy_Reset
        {
            get
            {
                return p_buggy_Reset.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        /// <summary>
        /// The only action of the mixedreality set, and the second of the two entries of
        /// actionsPose.
        /// </summary>
        static SteamVR_Action_Pose p_mixedreality_ExternalCamera;
        public static SteamVR_Action_Pose mixedreality_ExternalCamera
        {
            get
            {
                return p_mixedreality_ExternalCamera.GetCopy<SteamVR_Action_Pose>();
            }
        }

        /// <summary>
        /// Thirteen vrsystem actions follow, from TrackPad through Haptic, all created under
        /// "/actions/vrsystem"; twelve are inputs and the last is a vibration output.
        /// </summary>
        static SteamVR_Action_Boolean p_vrsystem_TrackPad;
        public static SteamVR_Action_Boolean vrsystem_TrackPad
        {
            get
            {
                return p_vrsystem_TrackPad.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_Trigger;
        public static SteamVR_Action_Boolean vrsystem_Trigger
        {
            get
            {
                return p_vrsystem_Trigger.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_Grip;
        public static SteamVR_Action_Boolean vrsystem_Grip
        {
            get
            {
                return p_vrsystem_Grip.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_AppMenu;
        public static SteamVR_Action_Boolean vrsystem_AppMenu
        {
            get
            {
                return p_vrsystem_AppMenu.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_System;
        public static SteamVR_Action_Boolean vrsystem_System
        {
            get
            {
                return p_vrsystem_System.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Single p_vrsystem_TriggerValue;
        public static SteamVR_Action_Single vrsystem_TriggerValue
        {
            get
            {
                return p_vrsystem_TriggerValue.GetCopy<SteamVR_Action_Single>();
            }
        }

        static SteamVR_Action_Vector2 p_vrsystem_TrackPadPos;
        public static SteamVR_Action_Vector2 vrsystem_TrackPadPos
        {
            get
            {
                return p_vrsystem_TrackPadPos.GetCopy<SteamVR_Action_Vector2>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_TrackPadTouch;
        public static SteamVR_Action_Boolean vrsystem_TrackPadTouch
        {
            get
            {
                return p_vrsystem_TrackPadTouch.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_A;
        public static SteamVR_Action_Boolean vrsystem_A
        {
            get
            {
                return p_vrsystem_A.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_Bumper;
        public static SteamVR_Action_Boolean vrsystem_Bumper
        {
            get
            {
                return p_vrsystem_Bumper.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_TriggerTouch;
        public static SteamVR_Action_Boolean vrsystem_TriggerTouch
        {
            get
            {
                return p_vrsystem_TriggerTouch.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        static SteamVR_Action_Boolean p_vrsystem_Menu;
        public static SteamVR_Action_Boolean vrsystem_Menu
        {
            get
            {
                return p_vrsystem_Menu.GetCopy<SteamVR_Action_Boolean>();
            }
        }

        /// <summary>
        /// Last action declared; because InitializeActionArrays lists actions in declaration order,
        /// it ends the actions array at index 31.
        /// </summary>
        static SteamVR_Action_Vibration p_vrsystem_Haptic;
        public static SteamVR_Action_Vibration vrsystem_Haptic
        {
            get
            {
                return p_vrsystem_Haptic.GetCopy<SteamVR_Action_Vibration>();
            }
        }

        /// <summary>
        /// Builds SteamVR_Input's action arrays by reading the public properties, so PreInitActions
        /// must already have run or each entry comes from a null field. Every array keeps the
        /// relative declaration order of the actions it includes. An action that is added, or whose
        /// type changes, must be updated in each array that should contain it.
        /// </summary>
        private static void InitializeActionArrays ()
        {
            // Master list of all 32 actions, inputs and outputs together; for example, index 0 is
            // default_InteractUI and index 31 is vrsystem_Haptic.
            SteamVR_Input.actions = new SteamVR_Action[] {
                default_InteractUI,
                default_Teleport,
                default_GrabPinch,
                default_GrabGrip,
                default_Pose,
                default_SkeletonLeftHand,
                default_SkeletonRightHand,
                default_Squeeze,
                default_HeadsetOnHead,
                default_SnapTurnLeft,
                default_SnapTurnRight,
                default_Haptic,
                platformer_Move,
                platformer_Jump,
                buggy_Steering,
                buggy_Throttle,
                buggy_Brake,
                buggy_Reset,
                mixedreality_ExternalCamera,
                vrsystem_TrackPad,
                vrsystem_Trigger,
                vrsystem_Grip,
                vrsystem_AppMenu,
                vrsystem_System,
                vrsystem_TriggerValue,
                vrsystem_TrackPadPos,
                vrsystem_TrackPadTouch,
                vrsystem_A,
                vrsystem_Bumper,
                vrsystem_TriggerTouch,
                vrsystem_Menu,
                vrsystem_Haptic};
            // All 30 input actions: the full list minus the two Haptic vibration actions, which
            // are outputs.
            SteamVR_Input.actionsIn = new ISteamVR_Action_In[] {
                default_InteractUI,
                default_Teleport,
                default_GrabPinch,
                default_GrabGrip,
                default_Pose,
                default_SkeletonLeftHand,
                default_SkeletonRightHand,
                default_Squeeze,
                default_HeadsetOnHead,
                default_SnapTurnLeft,
                default_SnapTurnRight,
                platformer_Move,
                platformer_Jump,
                buggy_Steering,
                buggy_Throttle,
                buggy_Brake,
                buggy_Reset,
                mixedreality_ExternalCamera,
                vrsystem_TrackPad,
                vrsystem_Trigger,
                vrsystem_Grip,
                vrsystem_AppMenu,
                vrsystem_System,
                vrsystem_TriggerValue,
                vrsystem_TrackPadPos,
                vrsystem_TrackPadTouch,
                vrsystem_A,
                vrsystem_Bumper,
                vrsystem_TriggerTouch,
                vrsystem_Menu};
            // Output actions, here only the two Haptic ones; actionsVibration below holds the same
            // two under their concrete type.
            SteamVR_Input.actionsOut = new ISteamVR_Action_Out[] {
                default_Haptic,
                vrsystem_Haptic};
            SteamVR_Input.actionsVibration = new SteamVR_Action_Vibration[] {
                default_Haptic,
                vrsystem_Haptic};
            // Pose inputs: default_Pose and mixedreality_ExternalCamera, the only two actions
            // created as SteamVR_Action_Pose.
            SteamVR_Input.actionsPose = new SteamVR_Action_Pose[] {
                default_Pose,
                mixedreality_ExternalCamera};
            // Boolean inputs, 20 of the 30; together with the 3 single, 3 Vector2, 2 pose and 2
            // skeleton actions they add up to the 30 entries of actionsIn.
            SteamVR_Input.actionsBoolean = new SteamVR_Action_Boolean[] {
                default_InteractUI,
                default_Teleport,
                default_GrabPinch,
                default_GrabGrip,
                default_HeadsetOnHead,
                default_SnapTurnLeft,
                default_SnapTurnRight,
                platformer_Jump,
                buggy_Brake,
                buggy_Reset,
                vrsystem_TrackPad,
                vrsystem_Trigger,
                vrsystem_Grip,
                vrsystem_AppMenu,
                vrsystem_System,
                vrsystem_TrackPadTouch,
                vrsystem_A,
                vrsystem_Bumper,
                vrsystem_TriggerTouch,
                vrsystem_Menu};
            // One single-valued action from each of the default, buggy and vrsystem sets, in that
            // order.
            SteamVR_Input.actionsSingle = new SteamVR_Action_Single[] {
                default_Squeeze,
                buggy_Throttle,
                vrsystem_TriggerValue};
            // Two-axis inputs: the platformer move stick, buggy steering and vrsystem trackpad
            // position.
            SteamVR_Input.actionsVector2 = new SteamVR_Action_Vector2[] {
                platformer_Move,
                buggy_Steering,
                vrsystem_TrackPadPos};
            // No action here uses the Vector3 type, so the array is assigned with zero entries
            // rather than left null.
            SteamVR_Input.actionsVector3 = new SteamVR_Action_Vector3[] {
                };
            // Left hand first, then right, matching their declaration order.
            SteamVR_Input.actionsSkeleton = new SteamVR_Action_Skeleton[] {
                default_SkeletonLeftHand,
                default_SkeletonRightHand};
            // Input actions with the pose and skeleton ones removed: 30 inputs minus 2 pose minus
            // 2 skeleton leaves these 26.
            SteamVR_Input.actionsNonPoseNonSkeletonIn = new ISteamVR_Action_In[] {
                default_InteractUI,
                default_Teleport,
                default_GrabPinch,
                default_GrabGrip,
                default_Squeeze,
                default_HeadsetOnHead,
                default_SnapTurnLeft,
                default_SnapTurnRight,
                platformer_Move,
                platformer_Jump,
                buggy_Steering,
                buggy_Throttle,
                buggy_Brake,
                buggy_Reset,
                vrsystem_TrackPad,
                vrsystem_Trigger,
                vrsystem_Grip,
                vrsystem_AppMenu,
                vrsystem_System,
                vrsystem_TriggerValue,
                vrsystem_TrackPadPos,
                vrsystem_TrackPadTouch,
                vrsystem_A,
                vrsystem_Bumper,
                vrsystem_TriggerTouch,
                vrsystem_Menu};
        }

        /// <summary>
        /// Creates each action from its path via SteamVR_Action.Create and stores it in its backing
        /// field; this is the only place the action fields are assigned, and it must run before
        /// InitializeActionArrays.
        /// </summary>
        private static void PreInitActions()
        {
            // Input paths take the form "/actions/<set>/in/<name>", where the set segment matches
            // one of the paths used in StartPreInitActionSets, and the type argument decides which
            // typed arrays the action later joins.
            p_default_InteractUI = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/InteractUI");
            p_default_Teleport = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/Teleport");
            p_default_GrabPinch = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/GrabPinch");
            p_default_GrabGrip = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/GrabGrip");
            p_default_Pose = SteamVR_Action.Create<SteamVR_Action_Pose>("/actions/default/in/Pose");
            p_default_SkeletonLeftHand = SteamVR_Action.Create<SteamVR_Action_Skeleton>("/actions/default/in/SkeletonLeftHand");
            p_default_SkeletonRightHand = SteamVR_Action.Create<SteamVR_Action_Skeleton>("/actions/default/in/SkeletonRightHand");
            p_default_Squeeze = SteamVR_Action.Create<SteamVR_Action_Single>("/actions/default/in/Squeeze");
            p_default_HeadsetOnHead = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/HeadsetOnHead");
            p_default_SnapTurnLeft = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/SnapTurnLeft");
            p_default_SnapTurnRight = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/default/in/SnapTurnRight");
            // Output actions use "/out/" in place of "/in/" in their path; the two such actions
            // are also the ones left out of actionsIn.
            p_default_Haptic = SteamVR_Action.Create<SteamVR_Action_Vibration>("/actions/default/out/Haptic");
            p_platformer_Move = SteamVR_Action.Create<SteamVR_Action_Vector2>("/actions/platformer/in/Move");
            p_platformer_Jump = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/platformer/in/Jump");
            p_buggy_Steering = SteamVR_Action.Create<SteamVR_Action_Vector2>("/actions/buggy/in/Steering");
            p_buggy_Throttle = SteamVR_Action.Create<SteamVR_Action_Single>("/actions/buggy/in/Throttle");
            p_buggy_Brake = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/buggy/in/Brake");
            p_buggy_Reset = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/buggy/in/Reset");
            p_mixedreality_ExternalCamera = SteamVR_Action.Create<SteamVR_Action_Pose>("/actions/mixedreality/in/ExternalCamera");
            p_vrsystem_TrackPad = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/TrackPad");
            p_vrsystem_Trigger = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/Trigger");
            p_vrsystem_Grip = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/Grip");
            p_vrsystem_AppMenu = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/AppMenu");
            p_vrsystem_System = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/System");
            p_vrsystem_TriggerValue = SteamVR_Action.Create<SteamVR_Action_Single>("/actions/vrsystem/in/TriggerValue");
            p_vrsystem_TrackPadPos = SteamVR_Action.Create<SteamVR_Action_Vector2>("/actions/vrsystem/in/TrackPadPos");
            p_vrsystem_TrackPadTouch = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/TrackPadTouch");
            p_vrsystem_A = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/A");
            p_vrsystem_Bumper = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/Bumper");
            p_vrsystem_TriggerTouch = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/TriggerTouch");
            p_vrsystem_Menu = SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/vrsystem/in/Menu");
            p_vrsystem_Haptic = SteamVR_Action.Create<SteamVR_Action_Vibration>("/actions/vrsystem/out/Haptic");
        }

        /// <summary>
        /// Action-set fields are explicitly initialized to null and filled only by
        /// StartPreInitActionSets.
        /// </summary>
        static SteamVR_Input_ActionSet_default p__default = null;
        /// <summary>
        /// The property name has one leading underscore, so its backing field p__default has two;
        /// each set property returns its field through GetCopy, like the action properties.
        /// </summary>
        public static SteamVR_Input_ActionSet_default _default
        {
            get
            {
                return p__default.GetCopy<SteamVR_Input_ActionSet_default>();
            }
        }
        static SteamVR_Input_ActionSet_platformer p_platformer = null;
        public static SteamVR_Input_ActionSet_platformer platformer
        {
            get
            {
                return p_platformer.GetCopy<SteamVR_Input_ActionSet_platformer>();
            }
        }
        static SteamVR_Input_ActionSet_buggy p_buggy = null;
        public static SteamVR_Input_ActionSet_buggy buggy
        {
            get
            {
                return p_buggy.GetCopy<SteamVR_Input_ActionSet_buggy>();
            }
        }
        static SteamVR_Input_ActionSet_mixedreality p_mixedreality = null;
        public static SteamVR_Input_ActionSet_mixedreality mixedreality
        {
            get
            {
                return p_mixedreality.GetCopy<SteamVR_Input_ActionSet_mixedreality>();
            }
        }
        static SteamVR_Input_ActionSet_vrsystem p_vrsystem = null;
        public static SteamVR_Input_ActionSet_vrsystem vrsystem
        {
            get
            {
                return p_vrsystem.GetCopy<SteamVR_Input_ActionSet_vrsystem>();
            }
        }
        /// <summary>
        /// Creates the five action sets from their paths and then lists them in
        /// SteamVR_Input.actionSets; PreInitialize calls it before any action is created.
        /// </summary>
        private static void StartPreInitActionSets()
        {
            p__default = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_default>("/actions/default");
            p_platformer = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_platformer>("/actions/platformer");
            p_buggy = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_buggy>("/actions/buggy");
            p_mixedreality = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_mixedreality>("/actions/mixedreality");
            p_vrsystem = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_vrsystem>("/actions/vrsystem");
            // Reads the set properties rather than the fields, so the list is built from what
            // GetCopy returns, in the order default, platformer, buggy, mixedreality, vrsystem. It
            // depends on the five assignments above having run first.
            SteamVR_Input.actionSets = new SteamVR_ActionSet[] {
                _default,
                platformer,
                buggy,
                mixedreality,
                vrsystem};
        }

        /// <summary>
        /// Entry point for setup; InitializeActionArrays depends on PreInitActions having run, and
        /// the SteamVR_Input calls are placed between the stages whose results are already
        /// assigned, so the order of these six calls should be kept.
        /// </summary>
        public static void PreInitialize()
        {
            // Sets p__default through p_vrsystem and SteamVR_Input.actionSets before anything
            // else.
            StartPreInitActionSets();
            // Called once actionSets is assigned, while every action field is still null.
            SteamVR_Input.PreinitializeActionSetDictionaries();
            // Fills the 32 action fields, which the next call reads through the properties.
            PreInitActions();
            // Needs the action fields from the line above; if it ran earlier, each array would be
            // built from null fields.
            InitializeActionArrays();
            // By this point every action array on SteamVR_Input, from actions to
            // actionsNonPoseNonSkeletonIn, has been assigned.
            SteamVR_Input.PreinitializeActionDictionaries();
            // Last step, after both the set list and all action arrays exist.
            SteamVR_Input.PreinitializeFinishActionSets();
        }
    }
}
