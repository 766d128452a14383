/*
 * Exercises NetworkManager against PhotonCloud through three static helpers, which
 * MeetingSceneTests also uses. Client adds a manager configured for Photon, Connected runs Start
 * on several clients and connects them, and InRoom also puts them all in room r. Network calls
 * complete asynchronously, so each test advances EngineHost frames or uses RunUntil before
 * asserting. LogCapture counts log lines to check fallbacks, retries and statistics. The tests
 * cover back-end selection, connect fallbacks, lobbies and rooms, matchmaking, messaging, player
 * info, event subscription pairs, setting files, RTT statistics and reconnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonComponent;
using Photon;
using UnityEngine;
using Xunit;
using static Kit;

public class NetworkTests
{
    /// <summary>A NetworkManager as a scene holds it (one client); the next frame runs its Start.</summary>
    public static NetworkManager Client()
    {
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // Set is given the serialized fields as JSON: Photon is chosen for both internet and LAN,
        // and the prefab path names the Photon manager to load.
        Set(manager, "{\"solutionForInternet\":\"PHOTON\",\"solutionForLan\":\"PHOTON\",\"photonNetworkManagerPrefab\":\"Network/PhotonNetworkManager\"}");
        return manager;
    }

    public static NetworkManager[] Connected(int count)
    {
        // All clients are created first and one frame runs their Start before any connects;
        // RunUntil returns false, failing the assert, if any client stays unconnected.
        NetworkManager[] c = Enumerable.Range(0, count).Select(_ => Client()).ToArray();
        EngineHost.Frame();
        foreach (NetworkManager m in c) m.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => c.All(m => m.IsConnected())));
        return c;
    }

    /// <summary>Connected clients in room "r" (max 4), created by the first.</summary>
    public static NetworkManager[] InRoom(int count = 2)
    {
        NetworkManager[] c = Connected(count);
        // The first client creates r and waits to be inside before the others join. The last frame
        // lets the join settle after every client counts all players.
        c[0].CreateGame(new GameOptions { roomName = "r", maxPlayers = 4 });
        Assert.True(EngineHost.RunUntil(c[0].CheckIsInRoom));
        foreach (NetworkManager m in c.Skip(1)) m.JoinGame("r");
        Assert.True(EngineHost.RunUntil(() => c.All(m => m.GetCurrentPlayerNumberInGame() == count)));
        EngineHost.Frame();
        return c;
    }

    [Fact]
    public void OneSharedBackEndAndFallbacksWithoutOne()
    {
        EngineHost.Reset();
        using var log = new LogCapture();
        NetworkManager m = Connected(1)[0];
        // Only one PhotonNetworkManager child exists even though internet and LAN both map to
        // Photon.
        Assert.Single(m.GetComponentsInChildren<PhotonNetworkManager>(true));
        // Switching to LAN keeps the connection because it uses the same back end.
        m.SetNetworkType(NetworkType.Lan);
        Assert.True(m.IsConnected());
        // None has no back end, so the switch is logged once and every query returns its fallback:
        // not connected, id -1, an empty list, Unknown status and a failed room lookup.
        m.SetNetworkType(NetworkType.None);
        Assert.Equal(1, log.Count("No network manager instance for network type: None"));
        Assert.False(m.IsConnected());
        Assert.Equal(-1, m.GetPlayerNetworkId("u1"));
        Assert.Empty(m.GetCurrentPlayerInfoListInGame());
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Unknown, m.GetPlayerStatus());
        Assert.False(m.GetRoomUserNumbers("r", out int max, out int current));
    }

    [Fact]
    public void RefusedCustomOptionsFallBackToTheDefaultConnect()
    {
        EngineHost.Reset();
        using var log = new LogCapture();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Disconnected, a.GetPlayerStatus());
        // The custom server is refused, yet the call returns true, logs once and falls back to the
        // default connect, leaving a Connecting.
        Assert.True(a.ConnectToNetwork(new ConnectOptions { serverAddress = a.ChinaServerAddress }));
        Assert.Equal(1, log.Count("Fail to connect with custom connection options"));
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Connecting, a.GetPlayerStatus());
        // Accepted custom options add no further failure line.
        Assert.True(b.ConnectToNetwork(new ConnectOptions { serverAddress = PhotonCloud.Address, appId = "meeting-app-dev" }));
        EngineHost.Frames(3);
        Assert.Equal(1, log.Count("Fail to connect with custom connection options"));
        Assert.Equal(17, a.GetRoundTripTime());
        Assert.Equal(ServerId.SERVER_ID_MasterServer, a.GetConnectedServerId());
        Assert.Equal(PlayerStatus.PLAYER_STATUS_ConnectedToMaster, a.GetPlayerStatus());
        // Both clients are on the same server, so the count is 2, then 1 after b disconnects.
        Assert.Equal(2, a.GetCurrentPlayerNumberOnServer());
        b.DisconnectFromNetwork();
        Assert.False(b.IsConnected());
        Assert.Equal(ServerId.SERVER_ID_None, b.GetConnectedServerId());
        Assert.Equal(1, a.GetCurrentPlayerNumberOnServer());
    }

    [Fact]
    public void LobbiesRoomsPropertiesLockAndShutdown()
    {
        EngineHost.Reset();
        NetworkManager[] c = Connected(2);
        NetworkManager a = c[0], b = c[1];
        Assert.True(a.JoinLobby("L"));
        Assert.True(b.JoinLobby("L"));
        EngineHost.Frame();
        Assert.Equal(PlayerStatus.PLAYER_STATUS_JoinedLobby, a.GetPlayerStatus());
        var topic = new Dictionary<string, object> { ["topic"] = "design" };
        Assert.True(a.CreateGame(new GameOptions { roomName = "r", maxPlayers = 2, properties = topic }));
        Assert.True(EngineHost.RunUntil(a.CheckIsInRoom));
        Assert.True(a.IsMasterClient());
        // Matching properties make b join r instead of creating other, as the count of 2 of 2
        // shows.
        Assert.True(b.JoinOrCreateRoom(new GameOptions { roomName = "other" }, new SearchOptions { properties = topic }));
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom));
        Assert.Equal(ServerId.SERVER_ID_GameServer, b.GetConnectedServerId());
        Assert.True(b.GetRoomUserNumbers("r", out int max, out int current));
        Assert.Equal((2, 2), (max, current));
        a.SetRoomProperties(new Dictionary<string, object> { ["stage"] = 2 });
        // Properties set later by a reach b while the ones given at creation are kept.
        Assert.Equal(new object[] { "design", 2 }, new[] { b.GetRoomProperties()["topic"], b.GetRoomProperties()["stage"] });
        b.LeaveGame();
        Assert.True(EngineHost.RunUntil(() => !b.CheckIsInRoom()));
        Assert.True(a.GetRoomUserNumbers("r", out max, out current));
        Assert.Equal(1, current);
        var failure = NetworkConnectionErrorCode.None;
        int left = 0;
        b.StartListenOnJoinRoomFailEvent((error, room) => failure = error);
        b.StartListenOnLeftGameEvent(() => left++);
        // Closing the game makes b's join fail with GameClosed; reopening it lets the join
        // succeed.
        Assert.True(a.SetGameStatus(true));
        b.JoinGame("r");
        EngineHost.Frames(2);
        Assert.Equal(NetworkConnectionErrorCode.GameClosed, failure);
        Assert.True(a.SetGameStatus(false));
        b.JoinGame("r");
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom));
        // b, which did not create the room, gets false when it tries to change the status.
        Assert.False(b.SetGameStatus(true));
        // Shutdown takes b out at once and removes r, and the left-game event reaches b exactly
        // once a few frames later.
        a.ShutdownRoom();
        Assert.False(b.CheckIsInRoom());
        Assert.False(a.GetRoomUserNumbers("r", out max, out current));
        EngineHost.Frames(2);
        Assert.Equal(1, left);
    }

    [Fact]
    public void AutoMatchmakingCreatesAfterItsWaitJoinsWhatItFindsAndCancels()
    {
        EngineHost.Reset();
        NetworkManager[] c = Connected(2);
        NetworkManager a = c[0], b = c[1];
        Assert.True(b.StartAutoMatchmaking(null, null));
        // Cancel succeeds only while matchmaking runs, so a second cancel returns false.
        Assert.True(b.CancelAutoMatchmaking());
        Assert.False(b.CancelAutoMatchmaking());
        Assert.True(a.StartAutoMatchmaking(new GameOptions { roomName = "m" }, null));
        // With nothing to join, a is still outside a room after 300 frames and inside one within
        // 400 more.
        EngineHost.Frames(300);
        Assert.False(a.CheckIsInRoom());
        Assert.True(EngineHost.RunUntil(a.CheckIsInRoom, 400));
        // b then finds a's room within 5 frames, and a counts 2 players rather than b creating
        // other.
        Assert.True(b.StartAutoMatchmaking(new GameOptions { roomName = "other" }, null));
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom, 5));
        Assert.Equal(2, a.GetCurrentPlayerNumberInGame());
    }

    [Fact]
    public void MessagesBetweenTwoPlayersInOneRoom()
    {
        EngineHost.Reset();
        NetworkManager[] c = InRoom(2);
        var received = new List<MessageInfo>();
        var echoed = new List<MessageInfo>();
        c[1].StartListenOnReceivedMessageEvent(received.Add);
        c[0].StartListenOnReceivedMessageEvent(echoed.Add);
        c[0].SendMessage(new MessageInfo(1001, "reliable"), false);
        c[0].SendMessageUnreliable(new MessageInfo(41, "unreliable"), false);
        c[0].SendMessage(new MessageInfo(1002, "options"), new SendOptions { reliable = false }, true);
        // All three sends arrive in order at the other client, each carrying the sender's network
        // id, and none comes back to the sender.
        Assert.True(EngineHost.RunUntil(() => received.Count == 3));
        Assert.Equal(new[] { "reliable", "unreliable", "options" }, received.Select(m => m.data));
        Assert.All(received, m => Assert.Equal(c[0].GetPlayerInfo().networkId, m.senderNetworkId));
        Assert.Empty(echoed);
    }

    [Fact]
    public void PlayerInfoAndPlayerList()
    {
        EngineHost.Reset();
        NetworkManager[] c = InRoom(2);
        var changes = new List<(int, PlayerInfo.DataType, object)>();
        c[0].StartListenOnPlayerInfoChangedEvent((id, type, value) => changes.Add((id, type, value)));
        c[0].SetPlayerInfo(new PlayerInfo { playerId = "u1", playerName = "Ann" });
        c[1].SetPlayerInfo(new PlayerInfo { playerId = "u2", playerName = "Bob" });
        // Two players each setting id and name give c[0] four changes.
        Assert.True(EngineHost.RunUntil(() => changes.Count == 4));
        int bob = c[0].GetPlayerNetworkId("u2");
        Assert.Equal(c[1].GetPlayerInfo().networkId, bob);
        Assert.Contains((bob, PlayerInfo.DataType.PlayerName, (object)"Bob"), changes);
        Assert.Equal("u2", c[0].GetRemotePlayerInfo(bob).playerId);
        PlayerInfo[] list = c[1].GetCurrentPlayerInfoListInGame();
        Assert.Equal(new[] { "u1", "u2" }, list.Select(p => p.playerId));
    }

    [Fact]
    public void EveryEventPairReachesThenStopsReachingItsListener()
    {
        EngineHost.Reset();
        var hits = new Dictionary<string, int>();
        Action<string> hit = key => hits[key] = hits.GetValueOrDefault(key) + 1;
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        var pairs = new List<Action<bool>>();
        // P stores a closure that starts or stops the same callback instance, so stop removes
        // exactly the delegate that start added.
        void P<T>(Action<T> start, Action<T> stop, T callback) { pairs.Add(on => (on ? start : stop)(callback)); }
        P<Action<MessageInfo>>(a.StartListenOnReceivedMessageEvent, a.StopListenOnReceivedMessageEvent, _ => hit("message"));
        P<Action<PlayerInfo[]>>(a.StartListenOnJoinedGameEvent, a.StopListenOnJoinedGameEvent, _ => hit("joined"));
        P<Action>(a.StartListenOnLeftGameEvent, a.StopListenOnLeftGameEvent, () => hit("left"));
        P<Action>(a.StartListenOnReceivedGameListUpdateEvent, a.StopListenOnReceivedGameListUpdateEvent, () => hit("list"));
        P<Action<PlayerInfo>>(a.StartListenOnPlayerConnectedEvent, a.StopListenOnPlayerConnectedEvent, _ => hit("entered"));
        P<Action<PlayerInfo>>(a.StartListenOnPlayerDisconnectedEvent, a.StopListenOnPlayerDisconnectedEvent, _ => hit("gone"));
        P<Action<int, PlayerInfo.DataType, object>>(a.StartListenOnPlayerInfoChangedEvent, a.StopListenOnPlayerInfoChangedEvent, (i, t, v) => hit("info"));
        P<Action<NetworkConnectionErrorCode>>(a.StartListenOnConnectedToNetworkEvent, a.StopListenOnConnectedToNetworkEvent, _ => hit("connected"));
        // The connected event has two overloads, one with an error code and one with results,
        // counted under separate keys.
        P<Action<ConnectResults>>(a.StartListenOnConnectedToNetworkEvent, a.StopListenOnConnectedToNetworkEvent, _ => hit("result"));
        P<Action<NetworkConnectionErrorCode>>(a.StartListenOnDisconnectedFromNetworkEvent, a.StopListenOnDisconnectedFromNetworkEvent, _ => hit("disconnected"));
        P<Action<NetworkConnectionErrorCode>>(a.StartListenOnConnectionFailEvent, a.StopListenOnConnectionFailEvent, _ => hit("fail"));
        P<Action<NetworkConnectionErrorCode, string>>(a.StartListenOnJoinRoomFailEvent, a.StopListenOnJoinRoomFailEvent, (e, n) => hit("joinFail"));
        P<Action>(a.StartListenOnCreateRoomFailEvent, a.StopListenOnCreateRoomFailEvent, () => hit("createFail"));
        P<Action>(a.StartListenOnJoinedLobbyEvent, a.StopListenOnJoinedLobbyEvent, () => hit("lobby"));
        P<Action>(a.StartListenOnLeftLobbyEvent, a.StopListenOnLeftLobbyEvent, () => hit("leftLobby"));
        P<Action<object>>(a.StartListenOnRoomPropertiesChangedEvent, a.StopListenOnRoomPropertiesChangedEvent, _ => hit("props"));
        P<Action>(a.StartListenOnSwitchMasterClientToMeEvent, a.StopListenOnSwitchMasterClientToMeEvent, () => hit("master"));
        void F(int n) { EngineHost.Frames(n); }
        void Scenario()
        {
            // The previous run ends offline, so the scenario first brings the cloud back online.
            PhotonCloud.Online = true;
            a.ConnectToNetwork();
            b.ConnectToNetwork();
            Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
            a.JoinLobby("L");
            F(2);
            a.LeaveLobby("L");
            b.CreateGame(new GameOptions { roomName = "r" });
            F(2);
            // Creating r a second time and joining the missing room none are there to raise the
            // failure events.
            a.CreateGame(new GameOptions { roomName = "r" });
            F(2);
            a.JoinGame("none");
            F(2);
            a.JoinGame("r");
            F(2);
            b.SetPlayerInfo(new PlayerInfo { playerId = "u2" });
            b.SendMessage(new MessageInfo(1001, "hello"), false);
            b.SetRoomProperties(new Dictionary<string, object> { ["k"] = 1 });
            b.LeaveGame();
            F(3);
            b.JoinGame("r");
            F(3);
            a.LeaveGame();
            F(2);
            // Going offline raises the disconnect-side events.
            PhotonCloud.Online = false;
            F(2);
        }
        pairs.ForEach(p => p(true));
        Scenario();
        // All 17 keys appear, so the scenario fires every subscribed event at least once.
        Assert.Equal(17, hits.Count);
        var before = new Dictionary<string, int>(hits);
        // After every pair is stopped, a second run must leave every count unchanged.
        pairs.ForEach(p => p(false));
        Scenario();
        Assert.Equal(before, hits);
    }

    [Fact]
    public void SettingFilesGuideAppIdsAndQuit()
    {
        EngineHost.Reset();
        using var log = new LogCapture();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Assert.True(a.IsNetworkSettingFilesValid());
        Assert.True(a.IsNetworkSettingFilesExist());
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "PhotonServerSettings.asset");
        byte[] kept = File.ReadAllBytes(file);
        // Deleting the settings asset makes Exist false; the template recreates the file but is
        // not valid, and finally restores the original bytes for later tests.
        File.Delete(file);
        try
        {
            Assert.False(a.IsNetworkSettingFilesExist());
            a.CreateNetworkSettingFilesTemplate();
            Assert.True(a.IsNetworkSettingFilesExist());
            Assert.False(a.IsNetworkSettingFilesValid());
        }
        finally
        {
            File.WriteAllBytes(file, kept);
        }
        // Opening the guide goes through OpenURL, which is logged once.
        a.OpenNetworkSetupGuide();
        Assert.Equal(1, log.Count("OpenURL: https://example.com/docs/setup-guide-for-network.md"));
        // After reassigning its app id, a is alone on its app, so the server count is 1 even
        // though b is connected.
        a.ReAssignAppId("another-app");
        a.ConnectToNetwork();
        b.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
        Assert.Equal(1, a.GetCurrentPlayerNumberOnServer());
        // Quitting disconnects the client.
        a.ApplicationQuit();
        Assert.False(a.IsConnected());
    }

    [Fact]
    public void RttLoggedEverySecondQueueCappedOrDumpedPeriodically()
    {
        EngineHost.Reset();
        using var log = new LogCapture();
        NetworkManager m = Client();
        m.gameObject.AddComponent<CommonComponent.LogManager.LogManager>();
        var statistics = m.gameObject.AddComponent<NetworkStatisticManager>();
        // While disconnected, 90 frames log the RTT as -1 twice.
        EngineHost.Frames(90);
        Assert.Equal(2, log.Count("[PerfLog][Network][Photon_Rtt] {\"rtt\":-1}"));
        m.ConnectToNetwork();
        EngineHost.Frames(150);
        Assert.Equal(2, log.Count("[PerfLog][Network][Photon_Rtt] {\"rtt\":17}"));
        // 120 more seconds of samples fill the queue to its cap of 120 entries, all 17.
        EngineHost.Frames(60 * 120);
        Assert.Equal(120, statistics.GetMultiplayerServerRttData().Count);
        Assert.All(statistics.GetMultiplayerServerRttData(), rtt => Assert.Equal(17, rtt));
        // A second statistics manager with periodic dumping every 2 seconds adds Photon_Rtt lines
        // and two statistics dumps over 150 frames; the dump checked lists three samples of 17.
        Set(m.gameObject.AddComponent<NetworkStatisticManager>(), "{\"dumpImmediately\":false,\"dumpInterval\":2}");
        int perfLines = log.Count("Photon_Rtt");
        EngineHost.Frames(150);
        Assert.Equal(perfLines + 3, log.Count("Photon_Rtt"));
        Assert.Equal(2, log.Count("[NetworkStatisticManager] Network statistics."));
        Assert.Equal(1, log.Count("RTT per 1 second:\r\n 17 17 17\r\n"));
    }

    [Fact]
    public void DroppedConnectionRetriesOnTheTimerUpToItsCountThenStops()
    {
        EngineHost.Reset();
        using var log = new LogCapture();
        NetworkManager m = Connected(1)[0];
        Set(m.GetComponentInChildren<PhotonNetworkManager>(), "{\"reconnectRetryInterval\":250}");
        // A one-frame outage starts exactly one reconnect, which succeeds once the cloud is back.
        PhotonCloud.Online = false;
        EngineHost.Frame();
        PhotonCloud.Online = true;
        Pump(m.IsConnected);
        Assert.Equal(1, log.Count("[PhotonNetworkManager::Reconnect]"));
        // Staying offline, the handler retries until the maximum: the wait, sleep and frames leave
        // four reconnect lines in all (the earlier one plus three) and one max-retry line, so
        // retries stop.
        PhotonCloud.Online = false;
        Pump(() => log.Count("Reach max retry count") > 0);
        Thread.Sleep(150);
        EngineHost.Frames(2);
        Assert.Equal(4, log.Count("[PhotonNetworkManager::Reconnect]"));
        Assert.Equal(1, log.Count("[ReconnectHandler][DoReconnect] Reach max retry count"));
        Assert.False(m.IsConnected());
    }
}
