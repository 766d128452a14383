/*
 * Empty event; VRMeetingNpcController reacts by stopping the avatar's current clip.
 */
using UnityEngine;

namespace VRMeeting.Npc.Event
{
    public class  NpcResetToStartEvent
    {
    }
}
