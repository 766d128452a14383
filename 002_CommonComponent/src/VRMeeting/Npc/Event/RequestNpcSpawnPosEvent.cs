/*
 * Empty request event; VRMeetingNpcSpawnPosController answers it with a ResponseNpcSpawnPosEvent.
 */
using UnityEngine;

namespace VRMeeting.Npc.Event
{
    public class  RequestNpcSpawnPosEvent
    {
    }
}
