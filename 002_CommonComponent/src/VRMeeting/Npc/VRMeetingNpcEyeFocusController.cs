/*
 * Turns the NPC's eyes toward the nearest avatar each frame. It finds the closest head among other
 * players and the local player. If that head is within 5 units and within 30 degrees of the NPC's
 * forward direction, the focus weight rises and the focus position follows the target. Otherwise
 * the weight fades out at half the speed while the last focus position is kept. The weight snaps
 * to 1 above 0.99 and to 0 below 0.01.
 */
using UnityEngine;
using VRMeeting.Multiplayer;

namespace VRMeeting.Npc
{
    public class VRMeetingNpcEyeFocusController : MonoBehaviour
    {
        /// <summary>
        /// Used as the Lerp factor per second; e.g. at 0.02 s per frame the weight moves 10% of the
        /// remaining gap toward 1, or 5% toward 0.
        /// </summary>
        private static readonly float LookAtSpeed = 5.0f;
        private static readonly float LookAtDistThreshold = 5.0f;
        private static readonly float LookAtAngleThreshold = 30.0f;

        private VRMeetingNpcController npcController;
        private float ikWeight = 0.0f;

        private void Awake()
        {
            npcController = GetComponent<VRMeetingNpcController>();
            ikWeight = 0.0f;
        }

        private void Update()
        {
            Transform lookAtTarget = null;

            // An empty key means no avatar was found; the target check below then leaves the NPC
            // without a target.
            var shortestAvatarKey = string.Empty;
            var shortestDist = float.MaxValue;
            var otherAvatars = VRMeetingAvatarManager.instance.OtherPlayersAvatars;
            foreach (var avatarKey in otherAvatars.Keys)
            {
                var dist = Vector3.Distance(otherAvatars[avatarKey].avatarController.Head.position,
                    npcController.Head.position);
                if (dist < shortestDist)
                {
                    shortestAvatarKey = avatarKey;
                    shortestDist = dist;
                }
            }

            // The local player is compared last, so it replaces another avatar only when strictly
            // closer.
            if (VRMeetingAvatarManager.instance.SelfAvatar != null)
            {
                var dist = Vector3.Distance(npcController.Head.position,
                    VRMeetingAvatarManager.instance.SelfAvatar.avatarController.Head.position);
                if (dist < shortestDist)
                {
                    shortestAvatarKey = VRMeetingAvatarManager.instance.SelfAvatar.avatarController.UserId;
                    shortestDist = dist;
                }
            }

            if (shortestAvatarKey != string.Empty && shortestDist < LookAtDistThreshold)
            {
                if (VRMeetingAvatarManager.instance.SelfAvatar != null &&
                    shortestAvatarKey == VRMeetingAvatarManager.instance.SelfAvatar.userId)
                {
                    // For the local player the HMD origin is the target instead of the avatar
                    // head.
                    lookAtTarget = VRMeetingAvatarManager.instance.SelfAvatar.avatarController.OriginHmd;
                }
                else
                {
                    lookAtTarget = otherAvatars[shortestAvatarKey].avatarController.Head;
                }
            }
            else
            {
                lookAtTarget = null;
            }

            if (lookAtTarget != null)
            {
                // Measured from the NPC head to the target, against the body's forward direction;
                // e.g. a target 40 degrees off to the side fades the weight out.
                var angle = Vector3.Angle(npcController.Forward, lookAtTarget.position - npcController.Head.position);
                if (angle < LookAtAngleThreshold)
                {
                    if (ikWeight < 0.99f)
                    {
                        // Example: from 0 with a frame time of 0.02 s the factor is 0.1, giving
                        // 0.1, then 0.19, approaching 1 until the snap.
                        ikWeight = Mathf.Lerp(ikWeight, 1.0f, LookAtSpeed * Time.deltaTime);
                    }
                    else
                    {
                        ikWeight = 1.0f;
                    }

                    npcController.EyeFocusPosition = lookAtTarget.position;
                }
                else
                {
                    if (ikWeight > 0.01f)
                    {
                        ikWeight = Mathf.Lerp(ikWeight, 0.0f, LookAtSpeed * 0.5f * Time.deltaTime);
                    }
                    else
                    {
                        ikWeight = 0.0f;
                    }
                }
            }
            else
            {
                if (ikWeight > 0.01f)
                {
                    ikWeight = Mathf.Lerp(ikWeight, 0.0f, LookAtSpeed * 0.5f * Time.deltaTime);
                }
                else
                {
                    ikWeight = 0.0f;
                }
            }

            // Applied every frame, including while fading, so the avatar sees the weight fall
            // smoothly.
            npcController.EyeFocusWeight = ikWeight;
        }
    }
}
