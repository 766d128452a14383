using System;
using System.Linq;
using CommonComponent;
using UnityEngine;
using Valve.VR;
using ViveSR.anipal;
using VRMeeting;
using VRMeeting.Events.AppEvents;
using VRMeeting.Menu;
using VRMeeting.Multiplayer;
using VRMeeting.NewLobby;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The app states through the state machine as the meeting scene holds it, against an in-process stand-in server.</summary>
public class AppStateTests : ServerScene
{
    const string Change = "[VRMeetingAppStateMachine::OnStateToChange] ", VivePro = "VIVE_Pro MV";
    const string JoinRole = Change + "VRMeeting_JoinRole has no state in this program.";

    /// <summary>
    /// The meeting scene after sign-in (by account or from a local file): the VR system with the
    /// headset (none: non-VR mode), managers, network, then the state machine; the saved flag is on the server.
    /// </summary>
    void StartScene(string headset, bool? facialTracking = null, bool localFile = false)
    {
        Clear();
        if (headset != null) OpenVRRuntime.StartHeadset(headset, "lighthouse");
        new GameObject("VRSystem").AddComponent<VRSystem>();
        NetworkTests.Client();
        Kit.Spawn("Managers/VRMeetingPrefabManager");
        Managers();
        lock (Server.Gate)
        {
            Server.PersonalData.Remove(Email);
            if (facialTracking.HasValue) Server.PersonalData[Email] = "{\"setting\":{\"facialTracking\":" + (facialTracking.Value ? "true" : "false") + "}}";
        }
        SignIn(localFile);
        Kit.Spawn("Managers/VRMeetingAppStateMachine");
    }

    /// <summary>Waits for the facial tracking prompt of a Vive Pro with the saved flag on.</summary>
    NewLobbyCommonDailogController Prompt()
    {
        StartScene(VivePro, true);
        NewLobbyCommonDailogController prompt = null;
        Assert.True(Kit.Pump(() => (prompt = Object.FindObjectOfType<NewLobbyCommonDailogController>()) != null));
        Assert.Contains("[NewLobbyCommonDailogController::InitCommonDialog] Facial tracking: A headset with facial tracking was found. Start eye and lip tracking now? [Continue | Cancel]", Log);
        Assert.False(Logged(JoinRole));
        return prompt;
    }

    /// <summary>Presses Continue on the prompt and waits for the SRanipal result menu.</summary>
    SRanipalConfirmMessageMenuController ResultMenu(AnipalDevice.State eye, AnipalDevice.State lip)
    {
        AnipalDevice.Eye = eye;
        AnipalDevice.Lip = lip;
        NewLobbyCommonDailogController prompt = Prompt();
        prompt.OnConfirmButtonClicked();
        Assert.Contains("[VRMeetingSRanipalInitializer::StartSRanipal]", Log);
        EngineHost.Frame();
        Assert.True(prompt == null);
        SRanipalConfirmMessageMenuController menu = null;
        Assert.True(EngineHost.RunUntil(() => (menu = Object.FindObjectOfType<SRanipalConfirmMessageMenuController>()) != null, 90));
        return menu;
    }

    [Fact]
    public void OtherHeadsetsNonVrModeAndFlagOffGoStraightToJoinRole()
    {
        EngineHost.Reset();
        // Non-VR mode (no runtime), a headset other than the Vive Pros (flag on by default), a Vive Pro with the flag saved off.
        foreach (var (headset, flag) in new (string, bool?)[] { (null, null), ("Index", null), (VivePro, false) })
        {
            EngineHost.Reset();
            StartScene(headset, flag);
            Assert.True(Kit.Pump(() => Logged(JoinRole)));
            Assert.Null(Object.FindObjectOfType<NewLobbyCommonDailogController>());
        }
    }

    [Fact]
    public void ContinueStartsSRanipalAndTheSuccessMenuGoesOn()
    {
        EngineHost.Reset();
        SRanipalConfirmMessageMenuController menu = ResultMenu(AnipalDevice.State.Ready, AnipalDevice.State.Ready);
        Assert.Equal("SRanipalConfirmMessageMenu(Clone)", menu.name);
        Assert.Contains("[SRanipalConfirmMessageMenuController::Open] Facial tracking status: Eye and lip tracking are working. Eye tracking - Working, Lip tracking - Working [Continue]", Log);

        // Placed 1.5 m in front of the head camera after 2.5 s.
        EngineHost.Frames(160);
        Transform head = VRSystem.instance.HmdManager.CameraHeadObj.transform;
        Vector3 forward = new Vector3(head.forward.x, 0f, head.forward.z).normalized;
        Assert.True((menu.transform.position - (head.position + forward * 1.5f)).magnitude < 1e-4f);

        Assert.False(Logged(JoinRole));
        menu.OnConfirmButtonClicked();
        Assert.True(Logged(JoinRole));
        EngineHost.Frame();
        Assert.True(menu == null);
    }

    [Fact]
    public void FailureMenuQuitStopsTheApplication()
    {
        EngineHost.Reset();
        // No eye tracker (NOT_SUPPORT), a working lip tracker: the confirm-or-cancel menu.
        SRanipalConfirmMessageMenuController menu = ResultMenu(AnipalDevice.State.Absent, AnipalDevice.State.Ready);
        Assert.Equal("SRanipalConfirmOrCancelMessageMenu(Clone)", menu.name);
        Assert.Contains("[SRanipalConfirmMessageMenuController::Open] Facial tracking status: Facial tracking could not be started. Continue without it, or quit. Eye tracking - Not detected, Lip tracking - Working [Continue | Quit]", Log);
        menu.OnCancelButtonClicked();
        EngineHost.Frame();
        Assert.True(EngineHost.QuitRequested);
        Assert.True(menu == null);
        Assert.False(Logged(JoinRole));
    }

    [Fact]
    public void CancelSavesTheFlagOffOnTheServerAndGoesOn()
    {
        EngineHost.Reset();
        NewLobbyCommonDailogController prompt = Prompt();
        prompt.OnCancelButtonClicked();
        Assert.True(Logged(JoinRole));
        Assert.DoesNotContain("[VRMeetingSRanipalInitializer::StartSRanipal]", Log);
        Assert.True(Kit.Pump(() => { lock (Server.Gate) return Server.PersonalData[Email].Contains("\"facialTracking\":false"); }));
        EngineHost.Frame();
        Assert.True(prompt == null);
    }

    string LastChange() { return Log.Last(l => l.StartsWith(Change) && !l.EndsWith(".")); }

    /// <summary>Changes to the next-room state, as leaving a personal office does.</summary>
    static void EnterNextRoomState()
    {
        EventBus.TriggerEvent(new StateToChangeEvent(eAppState.VRMeeting_DetermineNextRoom));
    }

    [Fact]
    public void SignOutLogsOutAndRedirectsToUserLogin()
    {
        EngineHost.Reset();
        StartScene(null, localFile: true);
        Assert.True(Kit.Pump(() => Logged(JoinRole)));
        VRMeetingDataManager.instance.SessionData.SetFileRoomData(new FileRoomData { customScene = "PersonalOffice" });
        VRMeetingUserLoginManager.instance.SignOutFromSelfPersonalOffice = true;
        EnterNextRoomState();
        Assert.False(VRMeetingUserLoginManager.instance.SignOutFromSelfPersonalOffice);
        Assert.Null(VRMeetingDataManager.instance.SessionData.FileRoomData);

        const string cleared = "[VRMeetingDetermineNextRoomState][OnLogoutUserComplete] MS cookie clear complete.";
        Assert.True(Kit.Pump(() => Logged(cleared)));
        lock (Server.Gate) Assert.Contains("POST /meeting/logout", Server.Requests);
        Assert.Equal("", VRMeetingUserLoginManager.instance.AccessToken);
        Assert.True(Array.IndexOf(Log, "OpenURL: " + Server.BaseUrl + "/signout") < Array.IndexOf(Log, cleared));
        Assert.False(Logged(Change + "RedirectSceneToUserLogin"));
        EngineHost.Frame();
        Assert.Contains(Change + "RedirectSceneToUserLogin has no state in this program.", Log);
        EngineHost.Frames(2);
        Assert.Single(Log, Change + "RedirectSceneToUserLogin");
    }

    [Fact]
    public void RoomToRoomAndBackToTheOwnOffice()
    {
        EngineHost.Reset();
        StartScene(null);
        Assert.True(Kit.Pump(() => Logged(JoinRole)));
        var rooms = ManagerComponent<VRMeetingRoomToRoomManager>.Instance;
        var session = VRMeetingDataManager.instance.SessionData;
        var multiplayer = VRMeetingMultiplayerManager.instance;
        FileRoomData other = new FileRoomData { customScene = "PersonalOffice_B" }, ar = new FileRoomData { customScene = "ARPersonalRoom" },
            normal = new FileRoomData { customScene = "MeetingRoom" }, own = new FileRoomData { customScene = "PersonalOffice" };
        rooms.SelfPersonalOfficeFileRoomData = own;

        // To another user's personal office.
        rooms.IsRoomToRoom = true;
        VRMeetingAppFlowSupportingData.IsDirectlyPersonalOffice = true;
        rooms.NextFileRoomData = other;
        EnterNextRoomState();
        Assert.Same(other, session.FileRoomData);
        Assert.Equal(Change + "ChangePlace", LastChange());

        // To an AR room: room user roles on, the next room data used up.
        VRMeetingAppFlowSupportingData.IsDirectlyPersonalOffice = false;
        rooms.NextFileRoomData = ar;
        EnterNextRoomState();
        Assert.True(multiplayer.EnableRoomUserRole);
        Assert.Null(rooms.NextFileRoomData);
        Assert.Equal(Change + "FromPersonalOfficeToNormalMeetingRoom", LastChange());

        // To a normal meeting room: room user roles off, the next room data kept.
        rooms.NextFileRoomData = normal;
        EnterNextRoomState();
        Assert.False(multiplayer.EnableRoomUserRole);
        Assert.Same(normal, rooms.NextFileRoomData);
        Assert.Equal(Change + "FromPersonalOfficeToNormalMeetingRoom", LastChange());
        Assert.Same(other, session.FileRoomData);

        // Not room-to-room: back to the own office.
        rooms.IsRoomToRoom = false;
        EnterNextRoomState();
        Assert.Same(own, session.FileRoomData);
        Assert.Equal(Change + "ChangePlace", LastChange());
    }
}
