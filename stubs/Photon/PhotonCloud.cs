// Stand-in for the Photon multiplayer cloud and its realtime client (Photon SDK): an in-process
// service with lobbies, rooms, players, master client hand-over, room and player properties and
// events between the clients of one process. Each PhotonClient is one connection; the results of its
// requests and the events of others reach it when it calls Service() (once a frame). Nothing goes
// on the network: the only address it answers is PhotonCloud.Address.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon
{
    public enum ClientState { Disconnected, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving }

    public enum ServerType { None, MasterServer, GameServer }

    /// <summary>Why a request failed or a connection ended.</summary>
    public enum ErrorCode { None, ServerUnavailable, ConnectionLost, ClientDisconnect, GameDoesNotExist, GameFull, GameClosed }

    /// <summary>A player's membership of one room (a new one on every join).</summary>
    public class Player
    {
        public int ActorNumber = -1;
        public string UserId, NickName;
        internal PhotonClient client;
    }

    public class Room
    {
        public string Name, Lobby;
        /// <summary>0 = no limit.</summary>
        public int MaxPlayers;
        public bool IsOpen = true;
        public int MasterActor;
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        public readonly List<Player> Players = new List<Player>();
        internal string appId;
        internal int lastActor;
    }

    public class EventData
    {
        public int Code;
        public string Content;
        public Player Sender;
    }

    public static class PhotonCloud
    {
        public const string Address = "cloud.photon.inprocess";
        internal static readonly List<PhotonClient> clients = new List<PhotonClient>();
        internal static readonly List<Room> rooms = new List<Room>();
        private static bool online = true;

        static PhotonCloud()
        {
            EngineHost.OnReset += () => { clients.Clear(); rooms.Clear(); online = true; };
        }

        /// <summary>Host switch: false drops every connection and refuses new ones until set back.</summary>
        public static bool Online
        {
            get { return online; }
            set
            {
                online = value;
                if (!value) foreach (PhotonClient c in clients.ToList()) c.Close(ErrorCode.ConnectionLost);
            }
        }

        internal static Room Find(string appId, string name) { return rooms.FirstOrDefault(r => r.appId == appId && r.Name == name); }
    }

    public class PhotonClient
    {
        private readonly List<Action> incoming = new List<Action>();
        private float pingSentAt = -1f;

        public ClientState State { get; private set; }
        internal string AppId { get; private set; }
        public string Lobby { get; private set; }
        public Room Room { get; private set; }
        public Player LocalPlayer { get; private set; } = new Player();
        /// <summary>Milliseconds of the last ping answered through the service.</summary>
        public int RoundTripTime { get; private set; }

        public event Action Connected, JoinedLobby, LeftLobby, RoomListUpdate, JoinedRoom, LeftRoom, CreateRoomFailed;
        public event Action<ErrorCode> ConnectFailed, Disconnected;
        public event Action<ErrorCode, string> JoinRoomFailed;
        public event Action<Player> PlayerEntered, PlayerLeft, MasterClientSwitched;
        /// <summary>Player, changed field ("UserId" or "NickName"), new value.</summary>
        public event Action<Player, string, string> PlayerChanged;
        public event Action<Dictionary<string, object>> RoomPropertiesChanged;
        public event Action<EventData> EventReceived;

        public bool IsConnected { get { return State >= ClientState.ConnectedToMaster; } }
        public bool InRoom { get { return Room != null; } }
        public bool IsMasterClient { get { return Room != null && Room.MasterActor == LocalPlayer.ActorNumber; } }
        public ServerType Server { get { return InRoom ? ServerType.GameServer : IsConnected ? ServerType.MasterServer : ServerType.None; } }
        public int PlayersOnServer { get { return IsConnected ? PhotonCloud.clients.Count(c => c.AppId == AppId) : 0; } }

        /// <summary>Clients waiting in the room's lobby get the new room list.</summary>
        private static void LobbyChanged(Room room)
        {
            foreach (PhotonClient c in PhotonCloud.clients.Where(c => c.AppId == room.appId && c.Lobby == room.Lobby && c.Room == null))
                c.Post(() => c.RoomListUpdate?.Invoke());
        }

        internal void Post(Action action) { incoming.Add(action); }

        /// <summary>A request handled by the service when the client next calls Service().</summary>
        private void Request(Action action) { Post(() => { if (PhotonCloud.clients.Contains(this)) action(); }); }

        /// <summary>Dispatches what arrived since the last call and keeps one ping under way.</summary>
        public void Service()
        {
            List<Action> due = incoming.ToList();
            incoming.Clear();
            foreach (Action a in due) a();
            if (IsConnected && pingSentAt < 0f)
            {
                pingSentAt = Time.realtimeSinceStartup;
                Post(() => { RoundTripTime = Mathf.RoundToInt((Time.realtimeSinceStartup - pingSentAt) * 1000f); pingSentAt = -1f; });
            }
        }

        /// <summary>False when refused at once: already connected, no app id, or an address this service is not.</summary>
        public bool Connect(string address, string appId)
        {
            if (State != ClientState.Disconnected || string.IsNullOrEmpty(appId) || (address != null && address != PhotonCloud.Address)) return false;
            State = ClientState.Connecting;
            Post(() =>
            {
                if (State != ClientState.Connecting) return;
                if (!PhotonCloud.Online)
                {
                    State = ClientState.Disconnected;
                    ConnectFailed?.Invoke(ErrorCode.ServerUnavailable);
                    Disconnected?.Invoke(ErrorCode.ServerUnavailable);
                    return;
                }
                AppId = appId;
                PhotonCloud.clients.Add(this);
                State = ClientState.ConnectedToMaster;
                Connected?.Invoke();
            });
            return true;
        }

        /// <summary>Also calls off a connect still under way.</summary>
        public void Disconnect()
        {
            if (State == ClientState.Connecting) State = ClientState.Disconnected;
            else if (PhotonCloud.clients.Contains(this)) Close(ErrorCode.ClientDisconnect);
        }

        /// <summary>Ends the connection on the service side; the client hears of it in its next Service().</summary>
        internal void Close(ErrorCode cause)
        {
            ExitRoom();
            PhotonCloud.clients.Remove(this);
            Lobby = null;
            State = ClientState.Disconnected;
            Post(() =>
            {
                if (cause != ErrorCode.ClientDisconnect) ConnectFailed?.Invoke(cause);
                Disconnected?.Invoke(cause);
            });
        }

        public bool JoinLobby(string name)
        {
            if (!IsConnected || InRoom) return false;
            Request(() => { Lobby = name; State = ClientState.JoinedLobby; JoinedLobby?.Invoke(); RoomListUpdate?.Invoke(); });
            return true;
        }

        public bool LeaveLobby()
        {
            if (Lobby == null) return false;
            Request(() => { Lobby = null; State = ClientState.ConnectedToMaster; LeftLobby?.Invoke(); });
            return true;
        }

        /// <summary>An open room of the current lobby with space and the expected properties, or null.</summary>
        public string FindRoom(Dictionary<string, object> expected)
        {
            Room room = PhotonCloud.rooms.FirstOrDefault(r => r.appId == AppId && r.Lobby == (Lobby ?? "") && r.IsOpen
                && (r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers)
                && (expected == null || expected.All(kv => r.Properties.TryGetValue(kv.Key, out object v) && Equals(v, kv.Value))));
            return room == null ? null : room.Name;
        }

        public Room FindRoomByName(string name) { return PhotonCloud.Find(AppId, name); }

        public bool CreateRoom(string name, int maxPlayers, Dictionary<string, object> properties)
        {
            if (!IsConnected || InRoom || State == ClientState.Joining) return false;
            ClientState before = State;
            State = ClientState.Joining;
            name = name ?? Guid.NewGuid().ToString();
            Request(() =>
            {
                if (PhotonCloud.Find(AppId, name) != null)
                {
                    State = before;
                    CreateRoomFailed?.Invoke();
                    return;
                }
                var room = new Room { Name = name, Lobby = Lobby ?? "", MaxPlayers = maxPlayers, appId = AppId };
                if (properties != null) foreach (var kv in properties) room.Properties[kv.Key] = kv.Value;
                PhotonCloud.rooms.Add(room);
                Enter(room);
            });
            return true;
        }

        public bool JoinRoom(string name)
        {
            if (!IsConnected || InRoom || State == ClientState.Joining) return false;
            ClientState before = State;
            State = ClientState.Joining;
            Request(() =>
            {
                Room room = PhotonCloud.Find(AppId, name);
                ErrorCode error = room == null ? ErrorCode.GameDoesNotExist : !room.IsOpen ? ErrorCode.GameClosed
                    : room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers ? ErrorCode.GameFull : ErrorCode.None;
                if (error != ErrorCode.None)
                {
                    State = before;
                    JoinRoomFailed?.Invoke(error, name);
                    return;
                }
                Enter(room);
            });
            return true;
        }

        private void Enter(Room room)
        {
            Player me = new Player { ActorNumber = ++room.lastActor, UserId = LocalPlayer.UserId, NickName = LocalPlayer.NickName, client = this };
            if (room.Players.Count == 0) room.MasterActor = me.ActorNumber;
            foreach (Player p in room.Players) p.client.Post(() => p.client.PlayerEntered?.Invoke(me));
            room.Players.Add(me);
            LocalPlayer = me;
            Room = room;
            Lobby = null;
            State = ClientState.Joined;
            LobbyChanged(room);
            JoinedRoom?.Invoke();
        }

        public bool LeaveRoom()
        {
            if (!InRoom) return false;
            State = ClientState.Leaving;
            Request(() => { ExitRoom(); LeftRoom?.Invoke(); });
            return true;
        }

        /// <summary>Removes the player from its room; in a room still open the others hear of it, the master role passes on and an empty room goes.</summary>
        private void ExitRoom()
        {
            Room room = Room;
            if (room == null) return;
            Player me = LocalPlayer;
            room.Players.Remove(me);
            Room = null;
            LocalPlayer = new Player { UserId = me.UserId, NickName = me.NickName };
            State = ClientState.ConnectedToMaster;
            if (!PhotonCloud.rooms.Contains(room)) return;
            foreach (Player p in room.Players) p.client.Post(() => p.client.PlayerLeft?.Invoke(me));
            if (room.Players.Count == 0)
            {
                PhotonCloud.rooms.Remove(room);
            }
            else if (room.MasterActor == me.ActorNumber)
            {
                Player master = room.Players[0];
                room.MasterActor = master.ActorNumber;
                foreach (Player p in room.Players) p.client.Post(() => p.client.MasterClientSwitched?.Invoke(master));
            }
            LobbyChanged(room);
        }

        /// <summary>The master client closes its room: every player in it is sent out.</summary>
        public bool CloseRoom()
        {
            if (!IsMasterClient) return false;
            Room room = Room;
            PhotonCloud.rooms.Remove(room);
            foreach (Player p in room.Players.ToList())
            {
                p.client.ExitRoom();
                p.client.Post(() => p.client.LeftRoom?.Invoke());
            }
            LobbyChanged(room);
            return true;
        }

        public bool SetRoomOpen(bool open)
        {
            if (!IsMasterClient) return false;
            Room.IsOpen = open;
            LobbyChanged(Room);
            return true;
        }

        /// <summary>Merges the properties (a null value removes one); everyone in the room hears of the change.</summary>
        public void SetRoomProperties(Dictionary<string, object> changed)
        {
            if (!InRoom) return;
            foreach (var kv in changed)
            {
                if (kv.Value == null) Room.Properties.Remove(kv.Key); else Room.Properties[kv.Key] = kv.Value;
            }
            var copy = new Dictionary<string, object>(changed);
            foreach (Player p in Room.Players) p.client.Post(() => p.client.RoomPropertiesChanged?.Invoke(copy));
        }

        public void SetPlayer(string userId, string nickName)
        {
            Player me = LocalPlayer;
            var changes = new List<(string, string)>();
            if (me.UserId != userId) changes.Add(("UserId", me.UserId = userId));
            if (me.NickName != nickName) changes.Add(("NickName", me.NickName = nickName));
            if (!InRoom) return;
            foreach (Player p in Room.Players)
                foreach (var (field, value) in changes) p.client.Post(() => p.client.PlayerChanged?.Invoke(me, field, value));
        }

        /// <summary>Sends an event to the other players of the room; the reliable and encrypt flags are accepted.</summary>
        public bool RaiseEvent(int code, string content, bool reliable, bool encrypt)
        {
            if (!InRoom) return false;
            var e = new EventData { Code = code, Content = content, Sender = LocalPlayer };
            foreach (Player p in Room.Players.Where(p => p != LocalPlayer)) p.client.Post(() => p.client.EventReceived?.Invoke(e));
            return true;
        }
    }
}
