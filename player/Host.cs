// The host example: starts the stand-in servers on 127.0.0.1, builds one scene as a Unity scene would
// hold it, runs frames at the fixed step and turns each typed line into a key press for one frame.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Servers;
using UnityEngine;

namespace Player
{
    public static class Host
    {
        /// <summary>Arguments: "avatar" for the avatar network test scene (default: the meeting scene); "--headset=MODEL[,TRACKING]" or "--headset=none" (or PLAYER_HEADSET).</summary>
        public static void Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("AVATAR_AES_KEY") == null)
                Environment.SetEnvironmentVariable("AVATAR_AES_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            using StandInServer server = new StandInServer().Start();
            Debug.Log("[Player] stand-in servers on " + server.BaseUrl);
            EngineHost.Attach();
            string headset = args.FirstOrDefault(a => a.StartsWith("--headset="))?.Substring(10) ?? Environment.GetEnvironmentVariable("PLAYER_HEADSET");
            Func<string, bool> command = args.Contains("avatar") ? Scenes.Avatar(server) : Scenes.Meeting(server, headset ?? "VIVE_Pro MV,lighthouse");
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) lines.Add(l.Trim()); lines.Add("quit"); }) { IsBackground = true }.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (long frame = 0; ; frame++)
            {
                if (lines.TryTake(out string line) && line != "")
                {
                    if (line == "quit") break;
                    if (Enum.TryParse(line, true, out KeyCode key) && !line.All(char.IsDigit)) EngineHost.PressKey(key);
                    else if (!command(line)) Debug.LogWarning("[Player] unknown command: " + line);
                }
                EngineHost.Frame();
                if (EngineHost.QuitRequested) break;
                int wait = (int)((frame + 1) * EngineHost.FixedStep * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
            EngineHost.Quit();
            Debug.Log("[Player] quit");
        }
    }
}
