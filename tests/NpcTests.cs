/*
 * Tests the meeting NPCs. Answer and virtual-mic clips raised as events play in turn and move a
 * mouth blendshape with loudness, and the helper components added depend on the eye-tracking and
 * expression types. Eye focus goes to the nearest avatar in front within range, the assistant pod
 * animates and glows with loudness, and the spawn point answers position requests. Avatars come
 * from inline prefab JSON, and clips from sines of known amplitude.
 */
using System;
using System.Text.Json;
using CommonComponent;
using UnityEngine;
using VRMeeting.Assistant;
using VRMeeting.Multiplayer;
using VRMeeting.Npc;
using VRMeeting.Npc.Event;
using Xunit;

public class NpcTests
{
    /// <summary>
    /// Single quotes are turned into double quotes so the JSON can be written inline without
    /// escapes.
    /// </summary>
    static GameObject Spawn(string json) { return UnityEngine.Object.Instantiate(AssetFiles.ReadPrefab(JsonDocument.Parse(json.Replace('\'', '"')).RootElement)); }

    /// <summary>An NPC avatar as the scene holds it: head bone with eyes, a face renderer, audio.</summary>
    static GameObject Npc(string eyes, string face)
    {
        // headBone points to the Head child at height 1.6, which holds both eyes; Face carries the
        // renderer whose blendshape 0 the tests read as the mouth.
        return Spawn("{'name':'Npc','components':[{'type':'VRAvatar.AvatarCreator.AvatarBase','fields':{'headBone':'#Head'}},"
            + "{'type':'UnityEngine.AudioSource'},{'type':'VRAvatar.Npc.NpcAvatarController','fields':{'eyeTrackingType':'" + eyes
            + "','facialExpressionType':'" + face + "'}},{'type':'VRMeeting.Npc.VRMeetingNpcController'}],'children':["
            + "{'name':'Head','position':[0,1.6,0],'children':[{'name':'LeftEye'},{'name':'RightEye'}]},"
            + "{'name':'Face','components':[{'type':'UnityEngine.SkinnedMeshRenderer'}]}]}");
    }

    /// <summary>A sine clip whose spectrum peak (one bin of 256) is amplitude / 2.</summary>
    static AudioClip Clip(string name, float amplitude, float seconds = 1f)
    {
        // Samples at 44100 Hz, e.g. 22050 for half a second.
        int n = (int)(44100 * seconds);
        var data = new float[n];
        // Ten cycles in every 512 samples, so each 512-sample window holds whole cycles and the
        // energy falls in a single bin.
        for (int i = 0; i < n; i++) data[i] = amplitude * (float)Math.Sin(2 * Math.PI * 10 * i / 512);
        AudioClip clip = AudioClip.Create(name, n, 1, 44100, false);
        clip.SetData(data, 0);
        return clip;
    }

    [Fact]
    public void NpcPlaysAnswerAndVirtualMicClipsAndStopsOnReset()
    {
        EngineHost.Reset();
        GameObject npc = Npc("None", "BlendShape");
        var source = npc.GetComponent<AudioSource>();
        var mouth = npc.GetComponentInChildren<SkinnedMeshRenderer>();
        // Eye tracking None adds no eye focus helper, while BlendShape expressions add the
        // blendshape follower.
        Assert.Null(npc.GetComponent<VRMeetingNpcEyeFocusController>());
        Assert.NotNull(npc.GetComponent<VRMeetingNpcBlendshapeFollowController>());

        // The answer clip is louder and shorter (0.4 for 0.5 s) than the mic clip (0.2 for 1 s).
        AudioClip answer = Clip("answer", 0.4f, 0.5f), mic = Clip("mic", 0.2f);
        EventBus.TriggerEvent(new NpcReceiveAudioClipEvent(answer));
        EventBus.TriggerEvent(new NpcReceiveVirtualMicEvent(mic));
        EngineHost.Frames(5);
        Assert.Same(answer, source.clip);
        Assert.True(source.isPlaying);
        // Amplitude 0.4 reads as full weight 100, and the 0.2 mic clip later reads as 50.
        Assert.Equal(100f, mouth.GetBlendShapeWeight(0), 1);
        // The virtual-mic clip waits for the answer to end.
        Assert.True(EngineHost.RunUntil(() => source.clip == mic, 40));
        EngineHost.Frames(5);
        Assert.Equal(50f, mouth.GetBlendShapeWeight(0), 1);

        EventBus.TriggerEvent(new NpcResetToStartEvent());
        EngineHost.Frame();
        Assert.False(source.isPlaying);
        Assert.Equal(0f, mouth.GetBlendShapeWeight(0));

        // Manual eye tracking gets the eye focus helper (Auto: the test below); no blendshapes, no blendshape helper.
        GameObject other = Npc("Manual", "None");
        Assert.NotNull(other.GetComponent<VRMeetingNpcEyeFocusController>());
        Assert.Null(other.GetComponent<VRMeetingNpcBlendshapeFollowController>());
    }

    [Fact]
    public void NpcEyesFollowTheNearestAvatarInFrontWithin5m()
    {
        EngineHost.Reset();
        // Two connected clients: c[0] is the local player "me", and c[1] joins later as "bob".
        NetworkManager[] c = NetworkTests.Connected(2);
        c[0].SetPlayerInfo(new PlayerInfo { playerId = "me" });
        c[1].SetPlayerInfo(new PlayerInfo { playerId = "bob" });
        Transform hmd = new GameObject("VRSystem").AddComponent<VRSystem>().HmdManager.CameraHeadObj.transform;
        var avatars = new GameObject("VRMeetingAvatarManager").AddComponent<VRMeetingAvatarManager>();
        // Gives the manager the avatar prefab it spawns for each player.
        Kit.Set(avatars, "{\"avatarModel\":\"VRMeeting/Avatars/MeetingAvatar\"}");
        GameObject npc = Npc("Auto", "None");
        var npcController = npc.GetComponent<VRMeetingNpcController>();
        Transform eye = npc.transform.Find("Head/LeftEye");
        EngineHost.Frame();

        // The local player joins: its avatar follows the head camera, which the NPC looks at.
        hmd.position = new Vector3(0.5f, 1.6f, 3f);
        c[0].CreateGame(new GameOptions { roomName = "r", maxPlayers = 4 });
        Assert.True(EngineHost.RunUntil(() => avatars.SelfAvatar != null));
        EngineHost.Frame();
        // The weight ramps up: one frame after the local avatar appears it is between 0.01 and
        // 0.2, and 60 frames later it is 1.
        float rising = npcController.EyeFocusWeight;
        Assert.InRange(rising, 0.01f, 0.2f);
        EngineHost.Frames(60);
        Assert.Equal(1f, npcController.EyeFocusWeight);
        // The focus point is the HMD position, which the local avatar's head follows to within
        // 1e-5 on each axis.
        Assert.Equal(hmd.position, npcController.EyeFocusPosition);
        Vector3 head = avatars.SelfAvatar.avatarController.Head.position;
        Assert.Equal(hmd.position.x, head.x, 1e-5f);
        Assert.Equal(hmd.position.y, head.y, 1e-5f);
        Assert.Equal(hmd.position.z, head.z, 1e-5f);
        // The eye turns to within 0.1 degrees of the focus point.
        Assert.InRange(Vector3.Angle(hmd.position - eye.position, eye.forward), 0f, 0.1f);

        // A nearer remote player is looked at instead.
        c[1].JoinGame("r");
        Assert.True(EngineHost.RunUntil(() => avatars.OtherPlayersAvatars.ContainsKey("bob")));
        Transform bob = avatars.OtherPlayersAvatars["bob"].avatarController.transform;
        // Bob is 1.5 m ahead, nearer than the local player at z 3, so the focus moves to bob's
        // head at height 1.6.
        bob.position = new Vector3(0f, 0f, 1.5f);
        EngineHost.Frame();
        Assert.Equal(0f, npcController.EyeFocusPosition.x, 1e-5f);
        Assert.Equal(1.6f, npcController.EyeFocusPosition.y, 1e-5f);
        Assert.Equal(1.5f, npcController.EyeFocusPosition.z, 1e-5f);

        // Behind the NPC, the weight falls and the focus stays.
        bob.position = new Vector3(0f, 0f, -1.5f);
        EngineHost.Frames(60);
        // Sixty frames behind the NPC bring the weight down to 0.02–0.1 without reaching 0, and
        // the focus keeps bob's last position in front.
        Assert.InRange(npcController.EyeFocusWeight, 0.02f, 0.1f);
        Assert.Equal(0f, npcController.EyeFocusPosition.x, 1e-5f);
        Assert.Equal(1.6f, npcController.EyeFocusPosition.y, 1e-5f);
        Assert.Equal(1.5f, npcController.EyeFocusPosition.z, 1e-5f);

        // Bob leaves; the local player, in front but 6 m away, is out of range.
        c[1].LeaveGame();
        // The local player moves 6 m ahead, outside the 5 m range, while bob's avatar is removed.
        hmd.position = new Vector3(0f, 1.6f, 6f);
        Assert.True(EngineHost.RunUntil(() => avatars.OtherPlayersAvatars.Count == 0));
        EngineHost.Frames(60);
        // Unity's overloaded equality makes the destroyed transform compare equal to null.
        Assert.True(bob == null);
        Assert.Equal(0f, npcController.EyeFocusWeight);
    }

    [Fact]
    public void AssistantPodThinksAnswersAndGlowsWithLoudness()
    {
        using var scene = new MeetingScene();
        GameObject pod = UnityEngine.Object.FindObjectOfType<VRMeetingAltatroPodNpcController>().gameObject;
        var animator = pod.GetComponent<Animator>();
        Material glow = pod.GetComponentInChildren<MeshRenderer>().material;
        // Glow endpoints in RGBA; the expected colour lies between them according to loudness.
        Color silent = new Color(0.5647059f, 0.9098039f, 1f, 0.23529412f), loud = new Color(1f, 0.38039216f, 0.38039216f, 0.7058824f);

        // Sending voice to the server starts thinking while the glow stays at the silent colour.
        EventBus.TriggerEvent(new VoiceSentToServerEvent());
        EngineHost.Frame();
        Assert.True(animator.GetBool("Think"));
        Assert.False(animator.GetBool("Answer"));
        Assert.Equal(silent, glow.GetColor("_Color"));

        EventBus.TriggerEvent(new NpcReceiveAudioClipEvent(Clip("answer", 0.2f)));
        EngineHost.Frames(20);
        Assert.True(animator.GetBool("Answer"));
        Assert.False(animator.GetBool("Think"));
        // The 0.2-amplitude clip gives an even mix of the silent and loud colours after 20 frames.
        Assert.Equal(silent * 0.5f + loud * 0.5f, glow.GetColor("_Color"));

        // Once the clip has ended, the glow fades back over the averaged frames.
        EngineHost.Frames(60);
        Assert.False(animator.GetBool("Answer"));
        Assert.False(animator.GetBool("Think"));
        Assert.Equal(silent, glow.GetColor("_Color"));
    }

    [Fact]
    public void SpawnPositionRequestIsAnsweredWithTheSpawnPointsTransform()
    {
        EngineHost.Reset();
        var spawnPoint = new GameObject("NpcSpawnPos");
        spawnPoint.AddComponent<VRMeetingNpcSpawnPosController>();
        Transform answer = null;
        // The listener stores the transform from the response and is removed in finally, so it
        // does not stay on the shared EventBus after the test.
        Action<ResponseNpcSpawnPosEvent> onResponse = e => answer = e.spawnTransform;
        EventBus.StartListeningEvent(onResponse);
        try
        {
            EventBus.TriggerEvent(new RequestNpcSpawnPosEvent());
            Assert.Same(spawnPoint.transform, answer);
            answer = null;
            // An inactive spawn point does not answer, so answer stays null.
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
