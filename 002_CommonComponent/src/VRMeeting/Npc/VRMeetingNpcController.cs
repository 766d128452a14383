/*
 * Connects an NPC avatar to event bus audio commands. Awake finds the NpcAvatarController, sets
 * its initialization callback and starts initialization, then caches the head bone from
 * AvatarBase. When initialization reports back, eye focus and blendshape follower components are
 * added to match the avatar's eye tracking and facial expression types. Incoming audio clips and
 * virtual mic clips are both played through the avatar, and a reset event stops playback. Eye
 * focus position and weight are passed straight through to the avatar controller so
 * VRMeetingNpcEyeFocusController can drive them.
 */
using UnityEngine;
using CommonComponent;
using VRAvatar;
using VRAvatar.Npc;
using VRMeeting.Multiplayer;
using VRMeeting.Npc.Event;

namespace VRMeeting.Npc
{
    public class VRMeetingNpcController : MonoBehaviour
    {
        private static readonly string TAG = "VRMeetingNpcController";

        private NpcAvatarController npcAvatarController;
        private Transform headTransform;
        private VRMeetingNpcEyeFocusController npcEyeFocusController;
        private VRMeetingNpcBlendshapeFollowController npcBlendshapeFollowController;

        protected virtual void OnEnable()
        {
            EventBus.StartListeningEvent<NpcReceiveAudioClipEvent>(OnAudioClipReceived);
            EventBus.StartListeningEvent<NpcReceiveVirtualMicEvent>(OnVirtualMicAudioClipReceived);
            EventBus.StartListeningEvent<NpcResetToStartEvent>(OnReceiveCommandResetToStart);
        }

        protected virtual void OnDisable()
        {
            EventBus.StopListeningEvent<NpcReceiveAudioClipEvent>(OnAudioClipReceived);
            EventBus.StopListeningEvent<NpcReceiveVirtualMicEvent>(OnVirtualMicAudioClipReceived);
            EventBus.StopListeningEvent<NpcResetToStartEvent>(OnReceiveCommandResetToStart);
        }

        protected virtual void Awake()
        {
            npcAvatarController = gameObject.GetComponent<NpcAvatarController>();
            // The callback is set before Initialize is called so it is in place even if
            // initialization finishes during that call.
            npcAvatarController.OnInitialized = OnNpcInitialized;

            npcAvatarController.Initialize();

            var avatarBase = gameObject.GetComponent<VRAvatar.AvatarCreator.AvatarBase>();
            // Head is fixed here from the avatar's head bone and is what the eye focus controller
            // measures distances from.
            headTransform = avatarBase.HeadBone;
        }

        protected virtual void OnNpcInitialized()
        {
            // Both Auto and Manual eye tracking get the distance-and-angle focus controller; other
            // types get none.
            if (npcAvatarController.EyeTrackingType == EyeTrackingType.Auto ||
                npcAvatarController.EyeTrackingType == EyeTrackingType.Manual)
            {
                npcEyeFocusController = gameObject.AddComponent<VRMeetingNpcEyeFocusController>();
            }

            if (npcAvatarController.FacialExpressionType == FacialExpressionType.BlendShape)
            {
                npcBlendshapeFollowController = gameObject.AddComponent<VRMeetingNpcBlendshapeFollowController>();
            }
        }

        private void OnAudioClipReceived(NpcReceiveAudioClipEvent theEvent)
        {
            Debug.Log("[" + TAG + "::OnAudioClipReceived]");
            npcAvatarController.PlayAudioClip(theEvent.audioClip);
        }
        private void OnVirtualMicAudioClipReceived(NpcReceiveVirtualMicEvent theEvent)
        {
            Debug.Log("[" + TAG + "::OnVirtualMicAudioClipReceived]");
            npcAvatarController.PlayAudioClip(theEvent.audioClip);
        }

        private void OnReceiveCommandResetToStart(NpcResetToStartEvent theEvent)
        {
            Debug.Log("[" + TAG + "::OnReceiveCommandResetToStart]");
            npcAvatarController.StopAudioClip();
        }

        public Vector3 EyeFocusPosition
        {
            get => npcAvatarController.EyeFocusPosition;
            set => npcAvatarController.EyeFocusPosition = value;
        }

        public float EyeFocusWeight
        {
            get => npcAvatarController.EyeFocusWeight;
            set => npcAvatarController.EyeFocusWeight = value;
        }

        public Transform Head
        {
            get => headTransform;
        }

        /// <summary>
        /// The body's forward vector, not the head's, is what the eye focus angle test uses.
        /// </summary>
        public Vector3 Forward
        {
            get { return gameObject.transform.forward; }
        }
    }
}
