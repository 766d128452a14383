using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using CommonComponent;
using Photon;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    public const string PhotonForBoth = "{\"solutionForInternet\":\"PHOTON\",\"solutionForLan\":\"PHOTON\",\"photonNetworkManagerPrefab\":\"Network/PhotonNetworkManager\"}";

    public static void Set(object target, string json) { AssetFiles.SetFields(target, JsonDocument.Parse(json).RootElement, null); }

    /// <summary>A NetworkManager as a scene holds it (one client); the next frame runs its Start.</summary>
    public static NetworkManager Client(string fields = PhotonForBoth)
    {
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Set(manager, fields);
        return manager;
    }

    /// <summary>Connected clients in room "r" (max 4), created by the first.</summary>
    public static NetworkManager[] InRoom(int count = 2)
    {
        NetworkManager[] c = Enumerable.Range(0, count).Select(_ => Client()).ToArray();
        EngineHost.Frame();
        foreach (NetworkManager m in c) m.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => c.All(m => m.IsConnected())));
        c[0].CreateGame(new GameOptions { roomName = "r", maxPlayers = 4 });
        Assert.True(EngineHost.RunUntil(c[0].CheckIsInRoom));
        foreach (NetworkManager m in c.Skip(1)) m.JoinGame("r");
        Assert.True(EngineHost.RunUntil(() => c.All(m => m.GetCurrentPlayerNumberInGame() == count)));
        EngineHost.Frame();
        return c;
    }

    sealed class Log : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        public Log() { Application.logMessageReceivedThreaded += Add; }
        private void Add(string message, string stack, LogType type) { lock (lines) lines.Add(message); }
        public int Count(string part) { lock (lines) return lines.Count(l => l.Contains(part)); }
        public void Dispose() { Application.logMessageReceivedThreaded -= Add; }
    }

    [Fact]
    public void J6_OneSharedBackEndAndFallbacksWithoutOne()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager m = Client(), noInternet = Client("{\"solutionForLan\":\"PHOTON\",\"photonNetworkManagerPrefab\":\"Network/PhotonNetworkManager\"}");
        EngineHost.Frame();
        Assert.Single(m.GetComponentsInChildren<PhotonNetworkManager>());
        Assert.True(m.ConnectToNetwork());
        Assert.True(EngineHost.RunUntil(m.IsConnected));
        m.SetNetworkType(NetworkType.Lan);
        Assert.True(m.IsConnected());
        m.SetNetworkType(NetworkType.None);
        Assert.Equal(1, log.Count("No network manager instance for network type: None"));
        Assert.False(m.IsConnected());
        Assert.Equal(0, m.GetRoundTripTime());
        Assert.Equal(-1, m.GetPlayerNetworkId("u1"));
        Assert.Null(m.GetPlayerInfo());
        Assert.Null(m.GetRoomProperties());
        Assert.Empty(m.GetCurrentPlayerInfoListInGame());
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Unknown, m.GetPlayerStatus());
        Assert.Equal(ServerId.SERVER_ID_None, m.GetConnectedServerId());
        Assert.False(m.GetRoomUserNumbers("r", out int max, out int current));
        Assert.False(m.InstantiateNetworkObject("Network/PhotonNetworkManager", out GameObject spawned));
        Assert.Null(spawned);

        Assert.Equal(1, log.Count("No solution chose for internet"));
        Assert.Equal(1, log.Count("No network manager instance for network type: Internet"));
        Assert.False(noInternet.ConnectToNetwork());
        noInternet.SetNetworkType(NetworkType.Lan);
        Assert.True(noInternet.ConnectToNetwork());
    }

    [Fact]
    public void J7_RefusedCustomOptionsFallBackToTheDefaultConnect()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Disconnected, a.GetPlayerStatus());
        Assert.True(a.ConnectToNetwork(new ConnectOptions { serverAddress = a.ChinaServerAddress }));
        Assert.Equal(1, log.Count("Fail to connect with custom connection options"));
        Assert.Equal(PlayerStatus.PLAYER_STATUS_Connecting, a.GetPlayerStatus());
        Assert.True(b.ConnectToNetwork(new ConnectOptions { serverAddress = PhotonCloud.Address, appId = "meeting-app-dev" }));
        Assert.Equal(1, log.Count("Fail to connect with custom connection options"));
        Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
        EngineHost.Frames(2);
        Assert.Equal(17, a.GetRoundTripTime());
        Assert.Equal(ServerId.SERVER_ID_MasterServer, a.GetConnectedServerId());
        Assert.Equal(PlayerStatus.PLAYER_STATUS_ConnectedToMaster, a.GetPlayerStatus());
        Assert.Equal(2, a.GetCurrentPlayerNumberOnServer());
        b.DisconnectFromNetwork();
        Assert.False(b.IsConnected());
        Assert.Equal(ServerId.SERVER_ID_None, b.GetConnectedServerId());
        Assert.Equal(1, a.GetCurrentPlayerNumberOnServer());
    }

    [Fact]
    public void J8_LobbiesRoomsAndProperties()
    {
        EngineHost.Reset();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        a.ConnectToNetwork();
        b.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
        Assert.True(a.JoinLobby("L"));
        Assert.True(b.JoinLobby("L"));
        EngineHost.Frame();
        Assert.False(a.LeaveLobby("other"));
        Assert.Equal(PlayerStatus.PLAYER_STATUS_JoinedLobby, a.GetPlayerStatus());
        var topic = new Dictionary<string, object> { ["topic"] = "design" };
        Assert.True(a.CreateGame(new GameOptions { roomName = "r", maxPlayers = 2, properties = topic }));
        Assert.True(EngineHost.RunUntil(a.CheckIsInRoom));
        Assert.True(a.IsMasterClient());
        Assert.True(b.JoinOrCreateRoom(new GameOptions { roomName = "other" }, new SearchOptions { properties = topic }));
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom));
        Assert.False(b.IsMasterClient());
        Assert.Equal(ServerId.SERVER_ID_GameServer, b.GetConnectedServerId());
        Assert.True(b.GetRoomUserNumbers("r", out int max, out int current));
        Assert.Equal((2, 2), (max, current));
        a.SetRoomProperties(new Dictionary<string, object> { ["stage"] = 2 });
        Assert.Equal(new object[] { "design", 2 }, new[] { b.GetRoomProperties()["topic"], b.GetRoomProperties()["stage"] });
        b.LeaveGame();
        Assert.True(EngineHost.RunUntil(() => !b.CheckIsInRoom()));
        Assert.True(a.GetRoomUserNumbers("r", out max, out current));
        Assert.Equal(1, current);
        Assert.True(b.JoinGame("r"));
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom));
    }

    [Fact]
    public void J8_LockedFullAndShutDownRooms()
    {
        EngineHost.Reset();
        NetworkManager[] c = InRoom(2);
        NetworkManager late = Client();
        EngineHost.Frame();
        late.ConnectToNetwork();
        var failures = new List<NetworkConnectionErrorCode>();
        int left = 0;
        late.StartListenOnJoinRoomFailEvent((error, room) => failures.Add(error));
        c[1].StartListenOnLeftGameEvent(() => left++);
        Assert.True(EngineHost.RunUntil(late.IsConnected));
        Assert.False(c[1].SetGameStatus(true));
        Assert.True(c[0].SetGameStatus(true));
        late.JoinGame("r");
        EngineHost.Frames(2);
        Assert.True(c[0].SetGameStatus(false));
        late.JoinGame("none");
        EngineHost.Frames(2);
        Assert.Equal(new[] { NetworkConnectionErrorCode.GameClosed, NetworkConnectionErrorCode.GameDoesNotExist }, failures);
        c[0].ShutdownRoom();
        Assert.False(c[1].CheckIsInRoom());
        Assert.False(c[0].GetRoomUserNumbers("r", out int max, out int current));
        EngineHost.Frames(2);
        Assert.Equal(1, left);
    }

    [Fact]
    public void J8_AutoMatchmakingCreatesAfterItsWaitJoinsWhatItFindsAndCancels()
    {
        EngineHost.Reset();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Assert.False(a.StartAutoMatchmaking(new GameOptions(), null));
        a.ConnectToNetwork();
        b.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
        Assert.True(b.StartAutoMatchmaking(new GameOptions(), null));
        Assert.True(b.CancelAutoMatchmaking());
        Assert.False(b.CancelAutoMatchmaking());
        Assert.True(a.StartAutoMatchmaking(new GameOptions { roomName = "m" }, null));
        EngineHost.Frames(300);
        Assert.False(a.CheckIsInRoom());
        Assert.True(EngineHost.RunUntil(a.CheckIsInRoom, 400));
        Assert.True(b.StartAutoMatchmaking(new GameOptions { roomName = "other" }, null));
        Assert.True(EngineHost.RunUntil(b.CheckIsInRoom, 5));
        Assert.Equal(2, a.GetCurrentPlayerNumberInGame());
    }

    [Fact]
    public void J9_MessagesBetweenTwoPlayersInOneRoom()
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
        Assert.True(EngineHost.RunUntil(() => received.Count == 3));
        Assert.Equal(new[] { "reliable", "unreliable", "options" }, received.Select(m => m.data));
        Assert.Equal(new[] { 1001, 41, 1002 }, received.Select(m => m.messageId));
        Assert.Equal(new[] { true, false, false }, received.Select(m => m.reliable));
        Assert.Equal(new[] { false, false, true }, received.Select(m => m.encrypted));
        Assert.All(received, m => Assert.Equal(c[0].GetPlayerInfo().networkId, m.senderNetworkId));
        Assert.Empty(echoed);
    }

    [Fact]
    public void J10_PlayerInfoAndPlayerList()
    {
        EngineHost.Reset();
        NetworkManager[] c = InRoom(2);
        var changes = new List<(int, PlayerInfo.DataType, object)>();
        c[0].StartListenOnPlayerInfoChangedEvent((id, type, value) => changes.Add((id, type, value)));
        c[0].SetPlayerInfo(new PlayerInfo { playerId = "u1", playerName = "Ann" });
        c[1].SetPlayerInfo(new PlayerInfo { playerId = "u2", playerName = "Bob" });
        Assert.True(EngineHost.RunUntil(() => changes.Count == 4));
        Assert.Equal("Ann", c[0].GetPlayerInfo().playerName);
        int bob = c[0].GetPlayerNetworkId("u2");
        Assert.Equal(c[1].GetPlayerInfo().networkId, bob);
        Assert.Contains((bob, PlayerInfo.DataType.PlayerName, (object)"Bob"), changes);
        Assert.Equal("u2", c[0].GetRemotePlayerInfo(bob).playerId);
        Assert.Null(c[0].GetRemotePlayerInfo(99));
        PlayerInfo[] list = c[1].GetCurrentPlayerInfoListInGame();
        Assert.Equal(new[] { "u1", "u2" }, list.Select(p => p.playerId));
        Assert.Equal(new[] { true, false }, list.Select(p => p.isMasterClient));
    }

    [Fact]
    public void J11_EveryEventPairReachesThenStopsReachingItsListener()
    {
        EngineHost.Reset();
        var hits = new Dictionary<string, int>();
        Action<string> hit = key => hits[key] = hits.GetValueOrDefault(key) + 1;
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Set(a.GetComponentInChildren<PhotonNetworkManager>(), "{\"reconnectMaxRetryCount\":0}");
        Action<MessageInfo> message = _ => hit("message");
        Action<PlayerInfo[]> joined = _ => hit("joined");
        Action<PlayerInfo> entered = _ => hit("entered"), gone = _ => hit("gone");
        Action<int, PlayerInfo.DataType, object> info = (i, t, v) => hit("info");
        Action<NetworkConnectionErrorCode> connected = _ => hit("connected"), disconnected = _ => hit("disconnected"), fail = _ => hit("fail");
        Action<ConnectResults> result = _ => hit("result");
        Action<NetworkConnectionErrorCode, string> joinFail = (e, n) => hit("joinFail");
        Action<object> props = _ => hit("props");
        Action left = () => hit("left"), list = () => hit("list"), createFail = () => hit("createFail"), lobby = () => hit("lobby"), leftLobby = () => hit("leftLobby"), master = () => hit("master");
        void Pair<T>(Action<T> start, Action<T> stop, T callback, bool on) { (on ? start : stop)(callback); }
        void Listen(bool on)
        {
            Pair(a.StartListenOnReceivedMessageEvent, a.StopListenOnReceivedMessageEvent, message, on);
            Pair(a.StartListenOnJoinedGameEvent, a.StopListenOnJoinedGameEvent, joined, on);
            Pair(a.StartListenOnLeftGameEvent, a.StopListenOnLeftGameEvent, left, on);
            Pair(a.StartListenOnReceivedGameListUpdateEvent, a.StopListenOnReceivedGameListUpdateEvent, list, on);
            Pair(a.StartListenOnPlayerConnectedEvent, a.StopListenOnPlayerConnectedEvent, entered, on);
            Pair(a.StartListenOnPlayerDisconnectedEvent, a.StopListenOnPlayerDisconnectedEvent, gone, on);
            Pair(a.StartListenOnPlayerInfoChangedEvent, a.StopListenOnPlayerInfoChangedEvent, info, on);
            Pair(a.StartListenOnConnectedToNetworkEvent, a.StopListenOnConnectedToNetworkEvent, connected, on);
            Pair(a.StartListenOnConnectedToNetworkEvent, a.StopListenOnConnectedToNetworkEvent, result, on);
            Pair(a.StartListenOnDisconnectedFromNetworkEvent, a.StopListenOnDisconnectedFromNetworkEvent, disconnected, on);
            Pair(a.StartListenOnConnectionFailEvent, a.StopListenOnConnectionFailEvent, fail, on);
            Pair(a.StartListenOnJoinRoomFailEvent, a.StopListenOnJoinRoomFailEvent, joinFail, on);
            Pair(a.StartListenOnCreateRoomFailEvent, a.StopListenOnCreateRoomFailEvent, createFail, on);
            Pair(a.StartListenOnJoinedLobbyEvent, a.StopListenOnJoinedLobbyEvent, lobby, on);
            Pair(a.StartListenOnLeftLobbyEvent, a.StopListenOnLeftLobbyEvent, leftLobby, on);
            Pair(a.StartListenOnRoomPropertiesChangedEvent, a.StopListenOnRoomPropertiesChangedEvent, props, on);
            Pair(a.StartListenOnSwitchMasterClientToMeEvent, a.StopListenOnSwitchMasterClientToMeEvent, master, on);
        }
        void Scenario()
        {
            PhotonCloud.Online = true;
            a.ConnectToNetwork();
            b.ConnectToNetwork();
            Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
            a.JoinLobby("L");
            EngineHost.Frames(2);
            a.LeaveLobby("L");
            b.CreateGame(new GameOptions { roomName = "r" });
            EngineHost.Frames(2);
            a.CreateGame(new GameOptions { roomName = "r" });
            EngineHost.Frames(2);
            a.JoinGame("none");
            EngineHost.Frames(2);
            a.JoinGame("r");
            EngineHost.Frames(2);
            b.SetPlayerInfo(new PlayerInfo { playerId = "u2" });
            b.SendMessage(new MessageInfo(1001, "hello"), false);
            b.SetRoomProperties(new Dictionary<string, object> { ["k"] = 1 });
            b.LeaveGame();
            EngineHost.Frames(3);
            b.JoinGame("r");
            EngineHost.Frames(3);
            a.LeaveGame();
            EngineHost.Frames(2);
            PhotonCloud.Online = false;
            EngineHost.Frames(2);
        }
        Listen(true);
        Scenario();
        Assert.Equal(17, hits.Count);
        var before = new Dictionary<string, int>(hits);
        Listen(false);
        Scenario();
        Assert.Equal(before, hits);
    }

    [Fact]
    public void J12_SettingFilesGuideAppIdsAndQuit()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager a = Client(), b = Client();
        EngineHost.Frame();
        Assert.True(a.IsNetworkSettingFilesValid());
        Assert.True(a.IsNetworkSettingFilesExist());
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        string main = Path.Combine(folder, "PhotonServerSettings.asset"), offline = Path.Combine(folder, "OfflineServerSettings.asset");
        byte[] mainBytes = File.ReadAllBytes(main), offlineBytes = File.ReadAllBytes(offline);
        try
        {
            File.Delete(main);
            Assert.False(a.IsNetworkSettingFilesExist());
            Assert.False(a.IsNetworkSettingFilesValid());
            a.CreateNetworkSettingFilesTemplate();
            Assert.True(a.IsNetworkSettingFilesExist());
            Assert.False(a.IsNetworkSettingFilesValid());
            Assert.Equal(offlineBytes, File.ReadAllBytes(offline));
        }
        finally
        {
            File.WriteAllBytes(main, mainBytes);
        }
        a.OpenNetworkSetupGuide();
        Assert.Equal(1, log.Count("You can go to https://example.com/docs/setup-guide-for-network.md to check the setup guide."));

        a.ReAssignAppId("another-app");
        a.ReAssignVoiceAppId("another-voice");
        a.ConnectToNetwork();
        b.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(() => a.IsConnected() && b.IsConnected()));
        Assert.Equal(1, a.GetCurrentPlayerNumberOnServer());
        a.ApplicationQuit();
        Assert.False(a.IsConnected());
    }

    [Fact]
    public void J13_RttLoggedEverySecondAndQueueCapped()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager m = Client();
        m.gameObject.AddComponent<CommonComponent.LogManager.LogManager>();
        var statistics = m.gameObject.AddComponent<NetworkStatisticManager>();
        EngineHost.Frames(90);
        Assert.Equal(2, log.Count("[PerfLog][Network][Photon_Rtt] {\"rtt\":-1}"));
        m.ConnectToNetwork();
        EngineHost.Frames(150);
        Assert.Equal(2, log.Count("[PerfLog][Network][Photon_Rtt] {\"rtt\":17}"));
        EngineHost.Frames(60 * 120);
        Assert.Equal(120, statistics.GetMultiplayerServerRttData().Count);
        Assert.All(statistics.GetMultiplayerServerRttData(), rtt => Assert.Equal(17, rtt));
    }

    [Fact]
    public void J13_QueueDumpedPeriodicallyWhenNotImmediate()
    {
        EngineHost.Reset();
        using var log = new Log();
        var manager = new GameObject("Manager");
        manager.AddComponent<CommonComponent.LogManager.LogManager>();
        Set(manager.AddComponent<NetworkStatisticManager>(), "{\"dumpImmediately\":false,\"dumpInterval\":2}");
        EngineHost.Frames(150);
        Assert.Equal(0, log.Count("Photon_Rtt"));
        Assert.Equal(2, log.Count("[NetworkStatisticManager] Network statistics."));
        Assert.Equal(1, log.Count("RTT per 1 second:\r\n -1 -1 -1\r\n"));
    }

    [Fact]
    public void J15_DroppedConnectionRetriesUpToItsCountThenStops()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager m = Client();
        EngineHost.Frame();
        Set(m.GetComponentInChildren<PhotonNetworkManager>(), "{\"reconnectRetryInterval\":30}");
        m.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(m.IsConnected));
        PhotonCloud.Online = false;
        DateTime until = DateTime.Now.AddSeconds(5);
        while (log.Count("Reach max retry count") == 0 && DateTime.Now < until)
        {
            EngineHost.Frame();
            Thread.Sleep(2);
        }
        for (int i = 0; i < 20; i++)
        {
            EngineHost.Frame();
            Thread.Sleep(5);
        }
        Assert.Equal(3, log.Count("[PhotonNetworkManager::Reconnect]"));
        Assert.Equal(1, log.Count("[ReconnectHandler][DoReconnect] Reach max retry count"));
        Assert.False(m.IsConnected());
    }

    [Fact]
    public void J15_RetryReconnectsOnceTheServiceIsBack()
    {
        EngineHost.Reset();
        using var log = new Log();
        NetworkManager m = Client();
        EngineHost.Frame();
        Set(m.GetComponentInChildren<PhotonNetworkManager>(), "{\"reconnectRetryInterval\":30}");
        m.ConnectToNetwork();
        Assert.True(EngineHost.RunUntil(m.IsConnected));
        PhotonCloud.Online = false;
        EngineHost.Frame();
        PhotonCloud.Online = true;
        DateTime until = DateTime.Now.AddSeconds(5);
        while (!m.IsConnected() && DateTime.Now < until)
        {
            EngineHost.Frame();
            Thread.Sleep(2);
        }
        Thread.Sleep(100);
        EngineHost.Frames(2);
        Assert.True(m.IsConnected());
        Assert.Equal(1, log.Count("[PhotonNetworkManager::Reconnect]"));
    }
}
