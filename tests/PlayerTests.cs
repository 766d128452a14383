/*
 * Runs the player program's Main with console input fed from a script. Each line is handed over
 * only after a new log message contains the text it waits for, and every log message is kept for
 * the asserts.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>One short run of each scene through player/, each key typed once the log shows (anew) what it waits for.</summary>
public class PlayerTests
{
    private sealed class Typist : TextReader
    {
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        private readonly (string after, string line)[] steps;
        /// <summary>
        /// next is the index of the step to type; mark is the log count when the last line was
        /// handed out.
        /// </summary>
        private int next, mark;

        public Typist(params (string, string)[] steps) { this.steps = steps; }

        public override string ReadLine()
        {
            // Null tells the program that input has ended.
            if (next == steps.Length) return null;
            var (after, line) = steps[next++];
            // Waits at most 20 s; a line whose message never came is still typed, so the failure
            // shows in the asserts instead of as a hang.
            SpinWait.SpinUntil(() => Log.Skip(mark).Any(l => l.Contains(after)), 20000);
            // Taken after the wait, so the next step looks only at messages logged from here on,
            // even if an earlier one would match.
            mark = Log.Count;
            return line;
        }
    }

    private static string[] Run(string[] args, params (string, string)[] steps)
    {
        EngineHost.Reset();
        var typist = new Typist(steps);
        Application.LogCallback onLog = (message, stack, type) => typist.Log.Enqueue(message);
        TextReader input = Console.In;
        // The threaded callback catches messages from all threads; the hook and the console input
        // are restored in finally even if Main throws.
        Application.logMessageReceivedThreaded += onLog;
        Console.SetIn(typist);
        try { Player.Host.Main(args); }
        finally
        {
            Console.SetIn(input);
            Application.logMessageReceivedThreaded -= onLog;
        }
        return typist.Log.ToArray();
    }

    [Fact]
    public void AvatarSceneSignsInGeneratesTheAvatarAndKeysReachTheServer()
    {
        // "===Upload" and "=== Upload" differ by a space, so each step waits for its own message.
        string[] log = Run(new[] { "avatar" }, ("generated", "A"), ("UploadCurrentAvatarData Success", "F"), ("===UploadAvatarVRMData Success", "upload"),
            ("=== UploadAvatarVRMData Success", "delete 2"), ("Delete avatar 2 succeed", "quit"));
        Assert.Contains("Login successful", log);
        Assert.Contains(log, l => l.StartsWith("[AvatarGenerator::GenerateAvatar] avatar 1 generated"));
        Assert.Contains("===UploadAvatarVRMData Success. Avatar ID: 2", log);
        Assert.Contains("=== Delete avatar 2 succeed: {\"deleted\":2}", log);
        Assert.Equal("[Player] quit", log.Last());
    }

    [Fact]
    public void MeetingSceneConnectsF4TogglesCaptureAndTypedButtonsAnswerThePrompts()
    {
        // Continue on the facial tracking prompt; with no tracker the result menu offers Quit.
        string[] log = Run(new string[0], ("Facial tracking:", "F4"), ("[LIV] capture started", "F4"), ("[LIVManager:DisableLIV]", "confirm"),
            ("[SRanipalConfirmMessageMenuController::Open]", "cancel"));
        Assert.Contains("[SteamVR2HmdManager] Device model number: vive_pro mv", log);
        Assert.Contains("[Player] network connected, error code: None", log);
        Assert.Contains("[LIV] capture started with Camera", log);
        Assert.Contains("[VRMeetingSRanipalInitializer::StartSRanipal]", log);
        Assert.Contains("[VRMeetingErrorHandlingManager::StopApplication]", log);
        Assert.Contains("[VRMeetingAppLifeCycleManager::OnApplicationQuit]", log);
        Assert.Equal("[Player] quit", log.Last());
    }
}
