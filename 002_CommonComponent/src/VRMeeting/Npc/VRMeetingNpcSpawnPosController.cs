/*
 * Marks this object's transform as the NPC spawn point: while enabled, each
 * RequestNpcSpawnPosEvent is answered with a ResponseNpcSpawnPosEvent carrying this transform.
 */
using UnityEngine;
using CommonComponent;
using VRMeeting.Npc.Event;

namespace VRMeeting.Npc
{
    public class VRMeetingNpcSpawnPosController : MonoBehaviour
    {
        private static readonly string TAG = "VRMeetingNpcSpawnPosController";

        private void OnEnable()
        {
            Debug.Log(TAG + "::OnEnable");
            EventBus.StartListeningEvent<RequestNpcSpawnPosEvent>( OnRequestNpcSpawnPos );
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<RequestNpcSpawnPosEvent>( OnRequestNpcSpawnPos );
        }

        private void OnRequestNpcSpawnPos(RequestNpcSpawnPosEvent theEvent)
        {
            Debug.Log(TAG + "::OnRequestNpcSpawnPos");
            // Every enabled instance responds, so with several in a scene the requester gets one
            // response from each.
            EventBus.TriggerEvent( new ResponseNpcSpawnPosEvent(this.transform) );
        }
    }
}
