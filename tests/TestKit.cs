using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using CommonComponent.Networking;
using Servers;
using UnityEngine;
using VRAvatar.Networking;
using VRMeeting;
using VRMeeting.Multiplayer;
using Xunit;

/// <summary>Helpers shared by the test files: a scene's wiring and frames run until a condition holds.</summary>
public static class Kit
{
    /// <summary>Sets serialized fields (references too), as the scene file would.</summary>
    public static T Wire<T>(T component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }

    /// <summary>Sets serialized fields from prefab-style JSON.</summary>
    public static void Set(object target, string json) { AssetFiles.SetFields(target, JsonDocument.Parse(json).RootElement, null); }

    public static GameObject Spawn(string prefab) { return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab)); }

    /// <summary>Runs frames until done (answers from other threads come in real time); false after the seconds given.</summary>
    public static bool Pump(Func<bool> done, int seconds = 20)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds) return false;
            EngineHost.Frame();
            Thread.Sleep(1);
        }
        return true;
    }
}

/// <summary>The log lines (from any thread) while it lives.</summary>
public class LogCapture : IDisposable
{
    private readonly List<string> lines = new List<string>();

    public LogCapture() { Application.logMessageReceivedThreaded += Add; }

    private void Add(string message, string stack, LogType type) { lock (lines) lines.Add(message); }

    public string[] Log { get { lock (lines) return lines.ToArray(); } }

    public void Clear() { lock (lines) lines.Clear(); }

    public int Count(string part) { return Log.Count(l => l.Contains(part)); }

    public bool Logged(string part) { return Count(part) > 0; }

    public virtual void Dispose() { Application.logMessageReceivedThreaded -= Add; }
}

/// <summary>An in-process stand-in server with its seeded account, and the log.</summary>
public class ServerScene : LogCapture
{
    public const string Email = "tester@example.com", Password = "stand-in-password";
    public readonly StandInServer Server = new StandInServer().Start();

    public override void Dispose()
    {
        base.Dispose();
        Server.Dispose();
    }

    /// <summary>The meeting scene's "Managers" object: sign-in against the server, the given managers, data and multiplayer.</summary>
    public void Managers(params Type[] others)
    {
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        var login = Kit.Wire(managers.AddComponent<LoginHandler>(), ("serverUrl", Server.BaseUrl));
        Kit.Wire(managers.AddComponent<VRMeetingUserLoginManager>(), ("webServiceUrl", Server.BaseUrl + "/meeting"), ("loginHandler", login),
            ("msSignOutUrl", Server.BaseUrl + "/signout"));
        foreach (Type t in others.Concat(new[] { typeof(VRMeetingDataManager), typeof(VRMeetingMultiplayerManager) })) managers.AddComponent(t);
        managers.SetActive(true);
    }

    /// <summary>Signs the seeded account in; a local-file sign-in is recorded as the earlier login states (not in this program) would.</summary>
    public void SignIn(bool localFile = false)
    {
        bool? signedIn = null;
        VRMeetingUserLoginManager.instance.SignIn(Email, Password, ok => signedIn = ok);
        Assert.True(Kit.Pump(() => signedIn != null) && signedIn.Value);
        if (localFile) SocialManager.instance.SetLoggedType(eLoginType.byLocalFile);
    }
}

/// <summary>The meeting scene of player/ (a Vive Pro with two controllers), started as the player starts it, once its network is connected.</summary>
public class MeetingScene : ServerScene
{
    public MeetingScene()
    {
        EngineHost.Reset();
        Player.Scenes.Meeting(Server, "VIVE_Pro MV,lighthouse");
        Assert.True(Kit.Pump(() => Logged("[Player] network connected, error code: None")));
    }
}
