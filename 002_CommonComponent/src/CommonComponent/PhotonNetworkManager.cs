/*
 * Implements the network contract on top of a Photon client. Awake wires each client callback to a
 * private event, and the Start/Stop listener pairs add and remove delegates on those events.
 * Update pumps the client and advances auto matchmaking, while the public calls forward to the
 * client, guarded by checks for being in a room. Connect remembers the address and app id it last
 * used so that Reconnect can repeat them. A connect failure creates a ReconnectHandler, whose
 * timer-thread calls post reconnects onto the main-thread context captured in Awake.
 * StopReconnecting ends that round on success, on a new connect, on disconnect and on destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Photon;
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Network back end over Photon: each instance is one client. Results and events of the service
    /// arrive in Update; a failed connection is retried through ReconnectHandler.
    /// </summary>
    public class PhotonNetworkManager : MonoBehaviour, INetworkManager, IReconnect
    {
        private const string setupGuideUrl = "https://example.com/docs/setup-guide-for-network.md";
        /// <summary>
        /// Asset names that the setting-file methods check and create. Index 0 is the one
        /// IsNetworkSettingFilesValid reads.
        /// </summary>
        private static readonly string[] settingFiles = { "PhotonServerSettings", "OfflineServerSettings" };
        /// <summary>
        /// Message id of the event that instantiates a network object on the other clients.
        /// </summary>
        private const int instantiateMessageId = -1;

        [SerializeField]
        private ServerSettings serverSettings;
        /// <summary>
        /// Both values are passed unchanged to each new ReconnectHandler.
        /// </summary>
        [SerializeField]
        private int reconnectMaxRetryCount = 3;
        [SerializeField]
        private int reconnectRetryInterval = 5000;
        /// <summary>
        /// Auto matchmaking creates a room when none is found within this time.
        /// </summary>
        [SerializeField]
        private float matchmakingSeconds = 10f;

        /// <summary>
        /// The one client for the component's lifetime; every public call and every callback goes
        /// through it.
        /// </summary>
        private readonly PhotonClient client = new PhotonClient();
        private string appId;
        /// <summary>
        /// Address and app id of the last accepted Connect, which Reconnect reuses. A null address
        /// means the default cloud address, as the log lines show.
        /// </summary>
        private string connectAddress;
        private string connectAppId;
        /// <summary>
        /// Captured in Awake, which Unity runs on the main thread, so reconnects from the timer
        /// thread can be posted back to it.
        /// </summary>
        private SynchronizationContext mainThread;
        /// <summary>
        /// Non-null only while a retry round is running. It is also the flag that blocks a second
        /// round and that a posted reconnect checks to see whether the round was stopped.
        /// </summary>
        private ReconnectHandler reconnectHandler;
        private GameOptions matchGameOptions;
        private SearchOptions matchSearchOptions;
        /// <summary>
        /// Deadline for auto matchmaking, in Time.time seconds; -1 means no search is running. For
        /// example, starting at time 100 with matchmakingSeconds 10 gives 110.
        /// </summary>
        private float matchmakingUntil = -1f;

        /// <summary>
        /// Backing delegates for the Start/Stop listener pairs. Each client callback wired in Awake
        /// raises one of them, and the ?.Invoke calls skip any event with no listeners.
        /// </summary>
        private event Action<MessageInfo> receivedMessage;
        private event Action<PlayerInfo[]> joinedGame;
        private event Action leftGame;
        private event Action gameListUpdate;
        private event Action createRoomFail;
        private event Action joinedLobby;
        private event Action leftLobby;
        private event Action switchMasterClientToMe;
        private event Action<PlayerInfo> playerConnected;
        private event Action<PlayerInfo> playerDisconnected;
        private event Action<int, PlayerInfo.DataType, object> playerInfoChanged;
        private event Action<NetworkConnectionErrorCode> connected;
        private event Action<NetworkConnectionErrorCode> disconnected;
        private event Action<NetworkConnectionErrorCode> connectionFail;
        private event Action<ConnectResults> connectResult;
        private event Action<NetworkConnectionErrorCode, string> joinRoomFail;
        private event Action<object> roomPropertiesChanged;

        private void Awake()
        {
            mainThread = SynchronizationContext.Current;
            // Reads serverSettings, so it must be assigned before Awake runs. The app id taken
            // here is the default for ConnectToNetwork.
            appId = serverSettings.appId;
            client.Connected += () =>
            {
                // A successful connect ends any retry round before listeners hear of it, so a
                // reconnect that is already posted is skipped.
                StopReconnecting();
                connected?.Invoke(NetworkConnectionErrorCode.None);
                connectResult?.Invoke(ConnectResults.Success);
            };
            client.ConnectFailed += error =>
            {
                // Both failure listeners fire on every failure, including failed retries.
                connectionFail?.Invoke(Code(error));
                connectResult?.Invoke(ConnectResults.Failed);
                // One round of retries per failure; the failed retries themselves start none.
                if (reconnectHandler == null)
                {
                    reconnectHandler = new ReconnectHandler(this, reconnectMaxRetryCount, reconnectRetryInterval);
                    reconnectHandler.StartReconnect();
                }
            };
            // The remaining callbacks convert Photon types into the contract's types: error codes
            // by enum name, and players into PlayerInfo.
            client.Disconnected += error => disconnected?.Invoke(Code(error));
            client.JoinedLobby += () => joinedLobby?.Invoke();
            client.LeftLobby += () => leftLobby?.Invoke();
            client.RoomListUpdate += () => gameListUpdate?.Invoke();
            // The player list is read when the join completes, so listeners get the room's players
            // as of the join.
            client.JoinedRoom += () => joinedGame?.Invoke(GetCurrentPlayerInfoListInGame());
            client.LeftRoom += () => leftGame?.Invoke();
            client.JoinRoomFailed += (error, name) => joinRoomFail?.Invoke(Code(error), name);
            client.CreateRoomFailed += () => createRoomFail?.Invoke();
            client.PlayerEntered += p => playerConnected?.Invoke(Info(p));
            client.PlayerLeft += p => playerDisconnected?.Invoke(Info(p));
            // A change to the field named UserId is reported as PlayerId, and every other field
            // name as PlayerName. The id passed is the player's actor number.
            client.PlayerChanged += (p, field, value) => playerInfoChanged?.Invoke(p.ActorNumber, field == "UserId" ? PlayerInfo.DataType.PlayerId : PlayerInfo.DataType.PlayerName, value);
            client.RoomPropertiesChanged += changed => roomPropertiesChanged?.Invoke(changed);
            client.MasterClientSwitched += p =>
            {
                // Compares by reference against the local player, so listeners hear only when the
                // master role moves to this client.
                if (p == client.LocalPlayer)
                {
                    switchMasterClientToMe?.Invoke();
                }
            };
            client.EventReceived += OnEventReceived;
        }

        private void Update()
        {
            client.Service();
            // Matchmaking is tried only while connected, outside a room and not in the middle of a
            // join, so it waits while a join is in progress.
            if (matchmakingUntil >= 0f && client.IsConnected && !client.InRoom && client.State != ClientState.Joining)
            {
                // Searched every frame until a room matches or the deadline passes. For example,
                // started at time 100 with matchmakingSeconds 10, no match by 110 creates a room
                // from matchGameOptions instead.
                string roomName = client.FindRoom(matchSearchOptions?.properties);
                if (roomName != null || Time.time >= matchmakingUntil)
                {
                    // Cleared before joining or creating, so the search ends whichever way it
                    // finishes, even if that request then fails.
                    matchmakingUntil = -1f;
                    if (roomName != null)
                    {
                        JoinGame(roomName);
                    }
                    else
                    {
                        CreateGame(matchGameOptions);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Stops retries before disconnecting, so no reconnect is posted for an object being
            // destroyed.
            StopReconnecting();
            client.Disconnect();
        }

        private static NetworkConnectionErrorCode Code(ErrorCode error)
        {
            // Maps by name; for example, an error named GameFull becomes
            // NetworkConnectionErrorCode.GameFull.
            return (NetworkConnectionErrorCode)Enum.Parse(typeof(NetworkConnectionErrorCode), error.ToString());
        }

        private static PlayerInfo Info(Player p)
        {
            // Builds a new PlayerInfo on each call from the actor number, user id and nickname.
            return new PlayerInfo { networkId = p.ActorNumber, playerId = p.UserId, playerName = p.NickName };
        }

        private void OnEventReceived(EventData e)
        {
            // Instantiate events never reach message listeners. Their content is the
            // prefab-and-parent spec built by InstantiateNetworkObject.
            if (e.Code == instantiateMessageId)
            {
                Spawn(e.Content);
                return;
            }
            // The event code becomes messageId and the content becomes data, mirroring how
            // SendMessage raises them.
            receivedMessage?.Invoke(new MessageInfo(e.Code, e.Content) { senderNetworkId = e.Sender.ActorNumber });
        }

        public bool JoinLobby(string lobbyName)
        {
            return client.JoinLobby(lobbyName);
        }

        public bool LeaveLobby(string lobbyName)
        {
            // Leaves only when the named lobby is the current one; otherwise it returns false
            // without calling the client.
            return client.Lobby == lobbyName && client.LeaveLobby();
        }

        public bool CreateGame(GameOptions options)
        {
            // options must not be null; its fields go to the client unchanged.
            return client.CreateRoom(options.roomName, options.maxPlayers, options.properties);
        }

        public bool JoinGame(string gameName)
        {
            return client.JoinRoom(gameName);
        }

        public bool JoinOrCreateRoom(GameOptions gameOptions, SearchOptions searchOptions)
        {
            // Searches once, unlike StartAutoMatchmaking, which keeps searching until its
            // deadline. If nothing matches, the room is created at once.
            string roomName = client.FindRoom(searchOptions?.properties);
            return roomName != null ? JoinGame(roomName) : CreateGame(gameOptions);
        }

        public void ShutdownRoom()
        {
            client.CloseRoom();
        }

        public void LeaveGame()
        {
            // Also ends any pending auto matchmaking, so Update does not join or create a room
            // right after leaving.
            matchmakingUntil = -1f;
            client.LeaveRoom();
        }

        public bool StartAutoMatchmaking(GameOptions gameOptions, SearchOptions searchOptions)
        {
            // Refused while disconnected or already in a room, because Update could not act on the
            // search in either state.
            if (!client.IsConnected || client.InRoom)
            {
                return false;
            }
            matchGameOptions = gameOptions;
            matchSearchOptions = searchOptions;
            // Nothing is joined here; from now on Update does the searching each frame.
            matchmakingUntil = Time.time + matchmakingSeconds;
            return true;
        }

        public bool CancelAutoMatchmaking()
        {
            // True only when a search was still pending. For example, once Update has already
            // joined a match, it returns false.
            bool running = matchmakingUntil >= 0f;
            matchmakingUntil = -1f;
            return running;
        }

        /// <summary>
        /// Instantiates a prefab of Resources here and, through an event, on the other clients of the room.
        /// </summary>
        public bool InstantiateNetworkObject(string prefabName, out GameObject networkObject, bool isAvatar, string parentPath)
        {
            networkObject = null;
            // Fails when there is no room to share the object with or the prefab is not in
            // Resources, leaving networkObject null.
            if (!client.InRoom || Resources.Load<GameObject>(prefabName) == null)
            {
                return false;
            }
            // The spec is the prefab name and the parent path joined by a newline. Spawn splits it
            // back, both here and on each receiving client.
            string spec = prefabName + "\n" + parentPath;
            // The local copy is spawned before the event is raised, so it exists even when
            // RaiseEvent returns false.
            networkObject = Spawn(spec);
            // Sent reliably and unencrypted under the reserved id -1. The return value reports
            // only whether the client took the event.
            return client.RaiseEvent(instantiateMessageId, spec, true, false);
        }

        private GameObject Spawn(string spec)
        {
            string[] parts = spec.Split('\n');
            // An empty parent path leaves the object at the scene root, and so does a path that
            // GameObject.Find cannot resolve.
            GameObject parent = string.IsNullOrEmpty(parts[1]) ? null : GameObject.Find(parts[1]);
            return Instantiate(Resources.Load<GameObject>(parts[0]), parent ? parent.transform : null);
        }

        public void SendMessage(MessageInfo messageInfo, bool encrypt)
        {
            // This overload always sends reliably.
            client.RaiseEvent(messageInfo.messageId, messageInfo.data, true, encrypt);
        }

        public void SendMessage(MessageInfo messageInfo, SendOptions sendOptions, bool encrypt)
        {
            client.RaiseEvent(messageInfo.messageId, messageInfo.data, sendOptions.reliable, encrypt);
        }

        public void SendMessageUnreliable(MessageInfo messageInfo, bool encrypt)
        {
            client.RaiseEvent(messageInfo.messageId, messageInfo.data, false, encrypt);
        }

        public void StartListenOnReceivedMessageEvent(Action<MessageInfo> callback)
        {
            // Uses standard delegate combining: adding the same callback twice makes it fire
            // twice, and each Stop call removes one copy.
            receivedMessage += callback;
        }

        public void StopListenOnReceivedMessageEvent(Action<MessageInfo> callback)
        {
            receivedMessage -= callback;
        }

        public void StartListenOnJoinedGameEvent(Action<PlayerInfo[]> callback)
        {
            joinedGame += callback;
        }

        public void StopListenOnJoinedGameEvent(Action<PlayerInfo[]> callback)
        {
            joinedGame -= callback;
        }

        public void StartListenOnLeftGameEvent(Action callback)
        {
            leftGame += callback;
        }

        public void StopListenOnLeftGameEvent(Action callback)
        {
            leftGame -= callback;
        }

        public void StartListenOnReceivedGameListUpdateEvent(Action callback)
        {
            gameListUpdate += callback;
        }

        public void StopListenOnReceivedGameListUpdateEvent(Action callback)
        {
            gameListUpdate -= callback;
        }

        public void StartListenOnPlayerConnectedEvent(Action<PlayerInfo> callback)
        {
            playerConnected += callback;
        }

        public void StopListenOnPlayerConnectedEvent(Action<PlayerInfo> callback)
        {
            playerConnected -= callback;
        }

        public void StartListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback)
        {
            playerDisconnected += callback;
        }

        public void StopListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback)
        {
            playerDisconnected -= callback;
        }

        public void StartListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback)
        {
            playerInfoChanged += callback;
        }

        public void StopListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback)
        {
            playerInfoChanged -= callback;
        }

        public void StartListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            connected += callback;
        }

        /// <summary>
        /// This overload feeds the ConnectResults event, which is raised alongside the error-code
        /// event on every connect outcome.
        /// </summary>
        public void StartListenOnConnectedToNetworkEvent(Action<ConnectResults> callback)
        {
            connectResult += callback;
        }

        public void StopListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            connected -= callback;
        }

        public void StopListenOnConnectedToNetworkEvent(Action<ConnectResults> callback)
        {
            connectResult -= callback;
        }

        public void StartListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            disconnected += callback;
        }

        public void StopListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            disconnected -= callback;
        }

        public void StartListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback)
        {
            connectionFail += callback;
        }

        public void StopListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback)
        {
            connectionFail -= callback;
        }

        public void StartListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback)
        {
            joinRoomFail += callback;
        }

        public void StopListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback)
        {
            joinRoomFail -= callback;
        }

        public void StartListenOnCreateRoomFailEvent(Action callback)
        {
            createRoomFail += callback;
        }

        public void StopListenOnCreateRoomFailEvent(Action callback)
        {
            createRoomFail -= callback;
        }

        public void StartListenOnJoinedLobbyEvent(Action callback)
        {
            joinedLobby += callback;
        }

        public void StopListenOnJoinedLobbyEvent(Action callback)
        {
            joinedLobby -= callback;
        }

        public void StartListenOnLeftLobbyEvent(Action callback)
        {
            leftLobby += callback;
        }

        public void StopListenOnLeftLobbyEvent(Action callback)
        {
            leftLobby -= callback;
        }

        public void StartListenOnRoomPropertiesChangedEvent(Action<object> callback)
        {
            roomPropertiesChanged += callback;
        }

        public void StopListenOnRoomPropertiesChangedEvent(Action<object> callback)
        {
            roomPropertiesChanged -= callback;
        }

        public void StartListenOnSwitchMasterClientToMeEvent(Action callback)
        {
            switchMasterClientToMe += callback;
        }

        public void StopListenOnSwitchMasterClientToMeEvent(Action callback)
        {
            switchMasterClientToMe -= callback;
        }

        public bool IsConnected()
        {
            return client.IsConnected;
        }

        public bool IsMasterClient()
        {
            return client.IsMasterClient;
        }

        public int GetCurrentPlayerNumberInGame()
        {
            // Gives 0 outside a room rather than failing.
            return client.InRoom ? client.Room.Players.Count : 0;
        }

        public bool ConnectToNetwork()
        {
            // Uses appId, which ReAssignAppId may have replaced since Awake.
            return Connect(null, appId);
        }

        /// <summary>
        /// False when the service refuses the options at once (for example a server address it is not).
        /// </summary>
        public bool ConnectToNetwork(ConnectOptions connectOptions)
        {
            // An empty app id in the options falls back to the current appId. The address passes
            // through as given, with null meaning the default.
            return Connect(connectOptions.serverAddress, string.IsNullOrEmpty(connectOptions.appId) ? appId : connectOptions.appId);
        }

        private bool Connect(string address, string id)
        {
            // Any running retry round ends first, so scheduled reconnects do not race a manual
            // connect.
            StopReconnecting();
            if (!client.Connect(address, id))
            {
                Debug.Log("[PhotonNetworkManager::Connect] Connection refused: " + (address ?? PhotonCloud.Address));
                return false;
            }
            // Stored only after the client accepts the request, so Reconnect always repeats the
            // last accepted target.
            connectAddress = address;
            connectAppId = id;
            return true;
        }

        public void DisconnectFromNetwork()
        {
            StopReconnecting();
            matchmakingUntil = -1f;
            client.Disconnect();
        }

        public void SetPlayerInfo(PlayerInfo playerInfo)
        {
            client.SetPlayer(playerInfo.playerId, playerInfo.playerName);
        }

        public PlayerInfo GetPlayerInfo()
        {
            // Built from the client's local player, so networkId is whatever actor number that
            // player holds at the time.
            return Info(client.LocalPlayer);
        }

        public PlayerInfo GetRemotePlayerInfo(int playerNetworkId)
        {
            // Linear search of the room's players. Gives null outside a room or when no actor
            // number matches.
            Player p = client.InRoom ? client.Room.Players.FirstOrDefault(x => x.ActorNumber == playerNetworkId) : null;
            return p == null ? null : Info(p);
        }

        public int GetPlayerNetworkId(string playerId)
        {
            // The same search by user id; gives -1 when not found, the same value PlayerInfo uses
            // outside a room.
            Player p = client.InRoom ? client.Room.Players.FirstOrDefault(x => x.UserId == playerId) : null;
            return p == null ? -1 : p.ActorNumber;
        }

        public void SetRoomProperties(Dictionary<string, object> roomProperties)
        {
            client.SetRoomProperties(roomProperties);
        }

        public Dictionary<string, object> GetRoomProperties()
        {
            // Returns a copy, so editing it does not change the room; SetRoomProperties does that.
            // Gives null outside a room.
            return client.InRoom ? new Dictionary<string, object>(client.Room.Properties) : null;
        }

        public bool SetGameStatus(bool isLocked)
        {
            return client.SetRoomOpen(!isLocked);
        }

        public PlayerStatus GetPlayerStatus()
        {
            // Maps by name; for example, a client state named Joined becomes PLAYER_STATUS_Joined.
            return (PlayerStatus)Enum.Parse(typeof(PlayerStatus), "PLAYER_STATUS_" + client.State);
        }

        public int GetRoundTripTime()
        {
            return client.RoundTripTime;
        }

        public int GetCurrentPlayerNumberOnServer()
        {
            return client.PlayersOnServer;
        }

        public ServerId GetConnectedServerId()
        {
            // The same name mapping; for example, a server named GameServer becomes
            // SERVER_ID_GameServer.
            return (ServerId)Enum.Parse(typeof(ServerId), "SERVER_ID_" + client.Server);
        }

        /// <summary>
        /// Valid when PhotonServerSettings has an app id.
        /// </summary>
        public bool IsNetworkSettingFilesValid()
        {
            ServerSettings settings = ServerSettings.Read(settingFiles[0]);
            // A missing asset and an empty app id both count as invalid.
            return settings != null && !string.IsNullOrEmpty(settings.appId);
        }

        public bool IsNetworkSettingFilesExist()
        {
            // True only when every name in settingFiles has a file at its path.
            return settingFiles.All(name => File.Exists(ServerSettings.PathOf(name)));
        }

        public void CreateNetworkSettingFilesTemplate()
        {
            // Creates only the missing files, so the template never overwrites existing settings.
            foreach (string name in settingFiles.Where(name => !File.Exists(ServerSettings.PathOf(name))))
            {
                ServerSettings.CreateAsset(name);
                Debug.Log("[PhotonNetworkManager::CreateNetworkSettingFilesTemplate] Created " + ServerSettings.PathOf(name));
            }
        }

        /// <summary>
        /// The Windows player opens the guide; other platforms print its address.
        /// </summary>
        public void OpenNetworkSetupGuide()
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                Application.OpenURL(setupGuideUrl);
            }
            else
            {
                Debug.Log("You can go to " + setupGuideUrl + " to check the setup guide.");
            }
        }

        public bool CheckIsInRoom()
        {
            return client.InRoom;
        }

        public void ApplicationQuit()
        {
            Debug.Log("[PhotonNetworkManager::ApplicationQuit] Disconnecting");
            // Goes through DisconnectFromNetwork, so retries and matchmaking stop as well.
            DisconnectFromNetwork();
        }

        public bool GetRoomUserNumbers(string roomId, out int maxUsers, out int currentUsers)
        {
            Room room = client.FindRoomByName(roomId);
            // Both counts are 0 when no room of that name is found, and the method then returns
            // false.
            maxUsers = room == null ? 0 : room.MaxPlayers;
            currentUsers = room == null ? 0 : room.Players.Count;
            return room != null;
        }

        public PlayerInfo[] GetCurrentPlayerInfoListInGame()
        {
            // Gives an empty array, not null, outside a room.
            return client.InRoom ? client.Room.Players.Select(Info).ToArray() : new PlayerInfo[0];
        }

        /// <summary>
        /// Takes effect at the next connect.
        /// </summary>
        public void ReAssignAppId(string inAppId)
        {
            Debug.Log("[PhotonNetworkManager::ReAssignAppId] " + inAppId);
            appId = inAppId;
        }

        public void ReAssignVoiceAppId(string inVoiceId)
        {
            Debug.Log("[PhotonNetworkManager::ReAssignVoiceAppId] " + inVoiceId);
        }

        /// <summary>
        /// Called by ReconnectHandler off the main thread.
        /// </summary>
        public void NotifyReconnectProgress(int retryCount)
        {
            Debug.Log("[PhotonNetworkManager::NotifyReconnectProgress] Attempt " + retryCount);
        }

        /// <summary>
        /// Called by ReconnectHandler off the main thread; the connect runs on the main thread.
        /// </summary>
        public void Reconnect()
        {
            // Posting to the context captured in Awake moves the connect onto Unity's main thread,
            // where Update drives the client.
            mainThread.Post(_ =>
            {
                // Skipped when the object is gone or the retries were stopped meanwhile.
                if (this && reconnectHandler != null)
                {
                    Debug.Log("[PhotonNetworkManager::Reconnect] Reconnecting to " + (connectAddress ?? PhotonCloud.Address));
                    // Repeats the last accepted address and app id; the result of this call is not
                    // checked here.
                    client.Connect(connectAddress, connectAppId);
                }
            }, null);
        }

        private void StopReconnecting()
        {
            if (reconnectHandler != null)
            {
                // Posted reconnects check for null, so once this is cleared, one that is already
                // queued does nothing.
                reconnectHandler.StopReconnect();
                reconnectHandler = null;
            }
        }
    }
}
