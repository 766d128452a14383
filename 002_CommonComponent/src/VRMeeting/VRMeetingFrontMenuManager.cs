/*
 * Moves a menu, after an optional delay, to a point 1.5 units ahead of the head camera along its
 * horizontal facing and turns it to face the same way. The move runs as a coroutine on this
 * manager.
 */
using System.Collections;
using UnityEngine;
using CommonComponent;

namespace VRMeeting
{
    /// <summary>
    /// Places menus in front of the player's head camera, level with it and facing it.
    /// </summary>
    public class VRMeetingFrontMenuManager : ManagerComponent<VRMeetingFrontMenuManager>
    {
        public static VRMeetingFrontMenuManager instance
        {
            get { return Instance; }
        }

        private static readonly float Distance = 1.5f;

        public void MoveInFrontOfPlayerWithDelay(Transform menu, float delaySeconds)
        {
            StartCoroutine(MoveInFrontOfPlayer(menu, delaySeconds));
        }

        private IEnumerator MoveInFrontOfPlayer(Transform menu, float delaySeconds)
        {
            // With no delay the coroutine doesn't yield, so the move happens inside the
            // StartCoroutine call.
            if (delaySeconds > 0f)
            {
                yield return new WaitForSeconds(delaySeconds);
            }

            // The head is read after the delay, so the menu follows where the player looks at that
            // moment.
            Transform head = VRSystem.instance.HmdManager.CameraHeadObj.transform;
            Vector3 forward = head.forward;
            // Dropping the vertical part keeps the menu at head height and upright. For example, a
            // head pitched 45° down gives (0, -0.707, 0.707), which becomes (0, 0, 1) once
            // normalized.
            forward.y = 0f;
            forward = forward.normalized;
            menu.position = head.position + forward * Distance;
            menu.rotation = Quaternion.LookRotation(forward);
        }
    }
}
