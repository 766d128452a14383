/*
 * Event carrying the transform of the spawn point object that answered a RequestNpcSpawnPosEvent.
 */
using UnityEngine;

namespace VRMeeting.Npc.Event
{
    public class  ResponseNpcSpawnPosEvent
    {
        public Transform spawnTransform;

        public ResponseNpcSpawnPosEvent(Transform transform)
        {
            spawnTransform = transform;
        }
    }
}
