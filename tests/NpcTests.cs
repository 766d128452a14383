using CommonComponent;
using UnityEngine;
using VRMeeting.Npc;
using VRMeeting.Npc.Event;
using Xunit;

public class NpcTests
{
    [Fact]
    public void J37_SpawnPositionRequestIsAnsweredWithTheSpawnPointsTransform()
    {
        EngineHost.Reset();
        var spawnPoint = new GameObject("NpcSpawnPos");
        spawnPoint.transform.position = new Vector3(1, 0, 3);
        spawnPoint.AddComponent<VRMeetingNpcSpawnPosController>();
        Transform answer = null;
        System.Action<ResponseNpcSpawnPosEvent> onResponse = e => answer = e.spawnTransform;
        EventBus.StartListeningEvent(onResponse);
        try
        {
            EventBus.TriggerEvent(new RequestNpcSpawnPosEvent());
            Assert.Same(spawnPoint.transform, answer);
            answer = null;
            spawnPoint.SetActive(false);
            EventBus.TriggerEvent(new RequestNpcSpawnPosEvent());
            Assert.Null(answer);
        }
        finally
        {
            EventBus.StopListeningEvent(onResponse);
        }
    }
}
