/*
 * Runs scenarios inside a MeetingScene, which builds the meeting scene and captures its log, and
 * checks how its parts react. The parts are a public-note message from a second networked client,
 * the Windows audio manager's configuration-change hooks, the SteamVR controller managers, and the
 * front camera quad of the HMD manager. Each test ends its scene by disposing it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommonComponent;
using UnityEngine;
using Valve.VR;
using VRMeeting.Multiplayer;
using Xunit;
using AudioChanged = VRMeeting.Events.Audio.AudioOutputDeviceChannelChanged;

/// <summary>Jobs as the meeting scene of player/ joins them.</summary>
public class MeetingSceneTests
{
    [Fact]
    public void PublicNoteMessageOfASecondPlayerReachesNoteDeviceWhichLooksUpTheSender()
    {
        using var s = new MeetingScene();
        // scene is the manager the scene created; other is a second client built by the network
        // helper, whose Start runs on the next frame.
        NetworkManager scene = NetworkManager.instance, other = NetworkTests.Client();
        scene.CreateGame(new GameOptions { roomName = "r", maxPlayers = 4 });
        EngineHost.Frame();
        other.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => scene.CheckIsInRoom() && other.IsConnected()));
        other.JoinGame("r");
        Assert.True(EngineHost.RunUntil(() => scene.GetCurrentPlayerNumberInGame() == 2));
        // Player info is set and a frame passes before sending, so the receiver can resolve the
        // sender's name from the network id.
        other.SetPlayerInfo(new PlayerInfo { playerId = "u2", playerName = "Bob" });
        EngineHost.Frame();
        other.SendMessage(new MessageInfo(VRMeetingMultiplayerManager.PublicNoteMessageId, ""), false);
        Assert.True(EngineHost.RunUntil(() => s.Logged("[NoteDevice::OnBeingRequestedToUpdatePublicNotes] Public notes of Bob changed.")));
    }

    [Fact]
    public void AudioManagerOfTheSceneRegistersAndAnUnchangedCountRaisesNothing()
    {
        // EventBus listeners outlive the scene, so this one is added before the scene is built and
        // removed in finally even when an assertion fails.
        var raised = new List<AudioChanged>();
        Action<AudioChanged> onChanged = raised.Add;
        EventBus.StartListeningEvent(onChanged);
        try
        {
            using var s = new MeetingScene();
            Assert.Contains("[WindowsNativeAudioManager][RegisterAudioConfigurationChanged]", s.Log);
            // Raising a configuration change makes the manager read the output channel count
            // again.
            AudioSettings.RaiseConfigurationChanged(true);
            // Off Windows NAudio's COM calls fail, so both reads give -1.
            Assert.Contains(s.Log, l => Regex.IsMatch(l, @"Current output channel count: (-?\d+), previous: \1$"));
            // Equal counts must not publish a channel-changed event.
            Assert.Empty(raised);
            // Quitting is what unregisters the configuration hook.
            EngineHost.Quit();
            Assert.Contains("[WindowsNativeAudioManager][UnregisterAudioConfigurationChanged]", s.Log);
        }
        finally { EventBus.StopListeningEvent(onChanged); }
    }

    [Fact]
    public void ControllersOfTheSceneAreReadyWithTheirBattery()
    {
        using var s = new MeetingScene();
        foreach (string hand in new[] { VRSystem.LeftControllerManagerObjectName, VRSystem.RightControllerManagerObjectName })
        {
            // Each controller manager is found under the VRSystem by its object name; battery 1f
            // is a full charge.
            var controller = VRSystem.instance.transform.Find(hand).GetComponent<SteamVR2ControllerManager>();
            Assert.True(controller.IsReady());
            Assert.Equal(1f, controller.GetBatteryStatus());
        }
    }

    [Fact]
    public void CameraWithoutTrackingPutsTheQuadInFrontOfTheHead()
    {
        using var s = new MeetingScene();
        // A 4x2 frame with no tracking selects the path that parents the quad to the head camera.
        OpenVRRuntime.Camera = new TrackedCameraState { Frame = new Texture2D(4, 2), HasTracking = false };
        IHMDManager hmd = VRSystem.instance.HmdManager;
        hmd.EnableFrontCamera();
        EngineHost.Frames(3);
        Transform head = hmd.CameraHeadObj.transform, quad = head.Find("Quad");
        Assert.NotNull(quad);
        // The quad sits 0.2 units along the head's forward direction, within 1e-4.
        Assert.True((quad.position - (head.position + head.forward * 0.2f)).magnitude < 1e-4f);
        // The attach line appears once over three frames, so attaching is not repeated every
        // frame.
        Assert.Equal(1, s.Count("try to attach the external camera quad to head camera"));
        // Switched off and on again, the quad goes back in front of the head.
        hmd.DisableFrontCamera();
        hmd.EnableFrontCamera();
        EngineHost.Frames(2);
        Assert.Same(head, quad.parent);
    }
}
