using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonComponent;
using Servers;
using UnityEngine;
using VRAvatar.Networking;
using VRMeeting;
using VRMeeting.Dialog;
using VRMeeting.Events.ScreenCapture;
using VRMeeting.Multiplayer;
using VRMeeting.Note;
using VRMeeting.ScreenCapture;
using Xunit;

/// <summary>The meeting scene's objects around NoteDevice, against an in-process stand-in server.</summary>
internal sealed class NoteScene : IDisposable
{
    public readonly StandInServer Server = new StandInServer().Start();
    public readonly List<string> Log = new List<string>();
    public readonly NoteDevice Device;
    public readonly VRSystem VR;

    public NoteScene(NetworkManager network = null)
    {
        Application.logMessageReceived += OnLog;
        network = network ?? NetworkTests.Client();
        VR = new GameObject("VRSystem").AddComponent<VRSystem>();
        var device = new GameObject("NoteDevice");
        device.SetActive(false);
        device.transform.position = new Vector3(1f, 1.5f, 2f);
        Device = device.AddComponent<NoteDevice>();
        device.AddComponent<NoteDeviceControllerModelHelper>();
        Spawn("Managers/UiManager").GetComponent<UiManager>().LoadUiAssetBundle();
        Spawn("Managers/VRMeetingPrefabManager");
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        var login = Wire(managers.AddComponent<LoginHandler>(), ("serverUrl", Server.BaseUrl));
        Wire(managers.AddComponent<VRMeetingUserLoginManager>(), ("webServiceUrl", Server.BaseUrl + "/meeting"), ("loginHandler", login));
        foreach (Type t in new[] { typeof(VRMeetingAppLifeCycleManager), typeof(VRMeetingDialogManager), typeof(VRMeetingControllerModelManager), typeof(VRMeetingDataManager), typeof(VRMeetingMultiplayerManager) })
            managers.AddComponent(t);
        managers.SetActive(true);
        device.SetActive(true);
        EngineHost.Frame();
    }

    private static GameObject Spawn(string path) { return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path)); }

    private static T Wire<T>(T component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }

    public void SignIn()
    {
        bool? signedIn = null;
        VRMeetingUserLoginManager.instance.SignIn(AvatarScene.Email, AvatarScene.Password, ok => signedIn = ok);
        Assert.True(AvatarScene.Pump(() => signedIn != null) && signedIn.Value);
    }

    /// <summary>A capture of the given pixels (row 0 at the bottom), as the capture camera raises it.</summary>
    public static void Capture(Color32[] pixels, int width, ScreenCaptureMode mode)
    {
        var rt = new RenderTexture(width, pixels.Length / width, 24);
        rt.SetPixels32(pixels);
        EventBus.TriggerEvent(new ScreenCaptureEvent(rt, mode));
    }

    public static Color32[] Decode(byte[] png)
    {
        var tex = new Texture2D(2, 2);
        Assert.True(tex.LoadImage(png));
        return tex.GetPixels32();
    }

    public bool Logged(string text) { return Log.Any(l => l.Contains(text)); }

    private void OnLog(string message, string stack, LogType type) { Log.Add(message); }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Server.Dispose();
    }
}
