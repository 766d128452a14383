using System;
using System.Collections.Generic;
using UnityEngine;
using CommonComponent.LogManager;
using UnityEngine.Networking;

namespace CommonComponent
{
    /// <summary>
	/// Serializable class used to cache discover server in LAN
	/// </summary>
    [Serializable]
    public class DiscoveredServerData
    {
        /// <summary>
        /// Manager who control server on launch an IP and Port
        /// </summary>
        public string networkAddress;
        /// <summary>
        /// Port number
        /// </summary>
        public int networkPort;
        /// <summary>
        /// Last time when the server was been found
        /// </summary>
        public float lastSeen;
        /// <summary>
        /// Set alongside the address and port for each discovered server; this file does not read
        /// it.
        /// </summary>
        public int broadcastKey;
        public string broadcastData;
    }

    /// <summary>
    /// Network manage class. Use for serialized call.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Instance of networkManager
        /// </summary>
	    private static NetworkManager objMgr;

        /// <summary>
        /// Solution for internet
        /// </summary>
        public NetworkSolution solutionForInternet;

        /// <summary>
        /// Solution for LAN
        /// </summary>
        public NetworkSolution solutionForLan;

        /// <summary>
        /// Server address of China
        /// </summary>
        private string chinaServerAddress;

        /// <summary>
        /// Photon server address of China (old)
        /// </summary>
        public const string chinaPhotonServerAddress = "photon-prod.china-server.example";

        /// <summary>
        /// Shared settings for photon network manager
        /// </summary>
        [SerializeField]
        private GameObject photonNetworkManagerPrefab;

        /// <summary>
        /// Shared settings for unity network manager
        /// </summary>
        [SerializeField]
        private GameObject unityNetworkManagerPrefab;

        /// <summary>
        /// Current NetworkManager
        /// </summary>
        private INetworkManager currentNetworkManager = null;

        /// <summary>
        /// Network manager instances by network type
        /// </summary>
        private Dictionary<NetworkType, INetworkManager> networkManagerImpl = new Dictionary<NetworkType, INetworkManager>();

        /// <summary>
        /// Current network type
        /// </summary>
        private NetworkType currentNetworkType = NetworkType.None;

        /// <summary>
        /// Network manager version
        /// </summary>
        public string Version { get { return "0.22"; } }

        /// <summary>
        /// Instance pf network manager
        /// </summary>
        public static NetworkManager instance
        {
            // Finds the manager in the scene on first access and caches it; it returns null when
            // none exists, so callers must check.
            get
            {
                // The Unity null check also treats a destroyed manager as missing, so the scene is
                // searched again after destruction.
                if (!objMgr)
                {
                    objMgr = FindObjectOfType(typeof(NetworkManager)) as NetworkManager;
                }
                return objMgr;
            }
        }

        /// <summary>
        /// Prop of chinaServerAddress
        /// </summary>
        public string ChinaServerAddress { get { return chinaServerAddress; } }
        

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        private void Start()
        {
            // Print NetworkManager version
            Debug.Log("NetworkManager version: " + Version);

            // Always set to the constant at start; before Start runs, ChinaServerAddress returns
            // null.
            chinaServerAddress = chinaPhotonServerAddress;

            // Kept across both switches so the LAN setup can reuse an instance already made for
            // the internet one instead of making a second copy of the same prefab.
            INetworkManager photonNetworkManager = null;
            INetworkManager unityNetworkManager = null;

            // Instantiate target network manager for internet
            switch (solutionForInternet)
            {
                case NetworkSolution.PHOTON:
                    {
                        Debug.Log("[NetworkManager] Instantiate PhotonNetworkManager component!!!");

                        // The prefab is parented under this object; if it has no INetworkManager
                        // component the stored entry is null.
                        photonNetworkManager = Instantiate(photonNetworkManagerPrefab, transform).GetComponent<INetworkManager>();
                        // Add throws on a duplicate key; Start runs once, so each network type is
                        // added at most once.
                        networkManagerImpl.Add(NetworkType.Internet, photonNetworkManager);
                        break;
                    }
                case NetworkSolution.UNET:
                    {
                        Debug.Log("[NetworkManager] Instantiate UnityNetworkManager component!!!");

                        unityNetworkManager = Instantiate(unityNetworkManagerPrefab, transform).GetComponent<INetworkManager>();
                        networkManagerImpl.Add(NetworkType.Internet, unityNetworkManager);
                        break;
                    }
                default:
                    {
                        Debug.LogWarning("[NetworkManager] No solution chose for internet!!!");
                        break;
                    }
            }

            // Instantiate target network manager for LAN
            switch (solutionForLan)
            {
                case NetworkSolution.PHOTON:
                    {
                        // Reuses the Photon manager made for the internet when both solutions are
                        // Photon, so one instance serves both network types.
                        if (photonNetworkManager == null)
                        {
                            Debug.Log("[NetworkManager] Instantiate PhotonNetworkManager component!!!");

                            photonNetworkManager = Instantiate(photonNetworkManagerPrefab, transform).GetComponent<INetworkManager>();
                        }

                        // With the same solution for both types, both keys hold the same object,
                        // and switching type keeps the same connection state.
                        networkManagerImpl.Add(NetworkType.Lan, photonNetworkManager);
                        break;
                    }
                case NetworkSolution.UNET:
                    {
                        // Same reuse as above for the UNET manager.
                        if (unityNetworkManager == null)
                        {
                            Debug.Log("[NetworkManager] Instantiate UnityNetworkManager component!!!");

                            unityNetworkManager = Instantiate(unityNetworkManagerPrefab, transform).GetComponent<INetworkManager>();
                        }

                        networkManagerImpl.Add(NetworkType.Lan, unityNetworkManager);
                        break;
                    }
                default:
                    {
                        Debug.LogWarning("[NetworkManager] No solution chose for LAN!!!");
                        break;
                    }
            }
            // Internet is the default type; if no internet solution was set, this logs an error
            // and leaves every call returning its fallback value.
            SetNetworkType(NetworkType.Internet);
        }

        /// <summary>
        /// To change the network type to use corresponding network manager
        /// </summary>
        /// <param name="newType"></param>
        public void SetNetworkType(NetworkType newType)
        {
            // Also runs when the type is unchanged but no manager is set, so a retry after a
            // missing entry looks the manager up again.
            if (currentNetworkType != newType || currentNetworkManager == null)
            {
                // Update current connect type
                currentNetworkType = newType;

                // Clear current network manager in case failure to find corresponding one.
                currentNetworkManager = null;
                // A missing entry leaves currentNetworkManager null, and all calls then return
                // false, 0, -1, null or do nothing.
                if (networkManagerImpl.ContainsKey(currentNetworkType))
                {
                    currentNetworkManager = networkManagerImpl[currentNetworkType];
                }
                else
                {
                    Debug.LogError("[NetworkManager][SetNetworkType] No network manager instance for network type: " + currentNetworkType.ToString());
                }
            }
        }

        /// <summary>
        /// Get the current network type. Normally it is for testing log.
        /// </summary>
        /// <returns>Current network type</returns>
        public NetworkType GetNetworkType()
        {
            return currentNetworkType;
        }

        /// <summary>
        /// Get the solution of given network type.
        /// </summary>
        /// <returns>Network solution</returns>
        public NetworkSolution GetNetworkSolution(NetworkType type)
        {
            // Any type other than Internet or Lan maps to NONE.
            return NetworkType.Internet == type ? solutionForInternet : (type == NetworkType.Lan ? solutionForLan : NetworkSolution.NONE);
        }

        #region INetworkManagement interface implement
        /// <summary>
        /// Join the lobby by name of that lobby.
        /// If the lobby does not exist, creating on will be created with given name. 
        /// Lobby is for holding the rooms. User could search and discovery room. Also move the room
        /// in lobby by given room name.
        /// </summary>
        /// <param name="lobbyName"></param>
        /// <returns>Result to return if user succeeds to joined in given lobby.</returns>
        public bool JoinLobby(string lobbyName)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.JoinLobby(lobbyName);
        }

        /// <summary>
        /// Leave the lobby by given lobbyname
        /// Only leave the lobby the user is in, or return false when fails.
        /// </summary>
        /// <param name="lobbyName">Lobby name that user want to leave</param>
        /// <returns>Result to return if user leaves from target lobby is success or not.</returns>
        public bool LeaveLobby(string lobbyName)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.LeaveLobby(lobbyName);
        }

        /// <summary>
        /// Create a game(room) to hold a meeting.
        /// </summary>
        /// <param name="options">Option to configure room.</param>
        /// <returns>Result to return if user succeeds to create a new room.</returns>
        public bool CreateGame(GameOptions options)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.CreateGame(options);
        }

        /// <summary>
        /// Join the room by name which are listed in lobby.
        /// </summary>
        /// <param name="gameName"></param>
        /// <returns>Result to return if user succeeds to join the room.</returns>
        public bool JoinGame(string gameName)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.JoinGame(gameName);
        }

        /// <summary>
        /// Call to join a random room or create one if none.
        /// The call can change room properties to find rooms. 
        /// </summary>
        /// <param name="searchOption">Search room options</param>
        /// <returns>Result to return if user succeeeds to join a new room or create one.</returns>
        public bool JoinOrCreateRoom(GameOptions gameOptions, SearchOptions searchOption)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.JoinOrCreateRoom(gameOptions, searchOption);
        }

        /// <summary>
        /// Shutdown the room when user is a master client.
        /// </summary>
        public void ShutdownRoom()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.ShutdownRoom();
            }
        }

        /// <summary>
        /// Finish to occupy and leave current game(room).
        /// </summary>
        public void LeaveGame()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.LeaveGame();
            }
        }

        /// <summary>
        /// Find a room and auto join in.
        /// </summary>
        /// <param name="gameOptions"></param>
        /// <param name="searchOptions"></param>
        /// <returns>Result to return if user succeed to initiate auto match orders.</returns>
        public bool StartAutoMatchmaking(GameOptions gameOptions, SearchOptions searchOptions)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.StartAutoMatchmaking(gameOptions, searchOptions);
        }

        /// <summary>
        /// Cancel the auto matchmaking request.
        /// </summary>
        /// <returns>Result to return if user succeeds to cancel auto match orders.</returns>
        public bool CancelAutoMatchmaking()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.CancelAutoMatchmaking();
        }
        #endregion

        #region INetworkObjectSyncFunction interface implement
        /// <summary>
        /// Create target network object from prefab.
        /// </summary>
        /// <param name="prefabName">Prefab to create</param>
        /// <param name="networkObject">Created target network object parameter.</param>
        /// <param name="isAvatar">Set true to instantiated as a avatar object?</param>
        /// <param name="parentPath">Scene path that created object to attach on.</param>
        /// <returns>Result to return if user succeeds to create target object.</returns>
        public bool InstantiateNetworkObject(string prefabName, out GameObject networkObject, bool isAvatar = false, string parentPath = "")
        {
            // The out value must be set on every path; it stays null when no manager is selected.
            networkObject = null;
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.InstantiateNetworkObject(prefabName, out networkObject, isAvatar, parentPath);
        }
        #endregion


        #region INetworkMessageFunction interface implement
        /// <summary>
        /// Call to send message. Reliable by default.
        /// </summary>
        /// <param name="messageInfo">Message to be sent.</param>
        /// <param name="encrypt">Decide to encrypt mesage or not.</param>
        public void SendMessage(MessageInfo messageInfo, bool encrypt)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.SendMessage(messageInfo, encrypt);
            }
        }

        /// <summary>
        /// Call to send message via given sendOptions
        /// </summary>
        /// <param name="messageInfo">Message to be sent.</param>
        /// <param name="sendOptions">To decide to sent message as reliable or not.</param>
        /// <param name="encrypt">Decide to encrypt mesage or not.</param>
        public void SendMessage(MessageInfo messageInfo, SendOptions sendOptions, bool encrypt)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.SendMessage(messageInfo, sendOptions, encrypt);
            }
        }

        /// <summary>
        /// Call to send unreliable message.
        /// </summary>
        /// <param name="messageInfo">Message to be sent.</param>
        /// <param name="encrypt">Decide to encrypt mesage or not.</param>
        public void SendMessageUnreliable(MessageInfo messageInfo, bool encrypt)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.SendMessageUnreliable(messageInfo, encrypt);
            }
        }

        /// <summary>
        /// To listen received message event
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnReceivedMessageEvent(Action<MessageInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnReceivedMessageEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen received message event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnReceivedMessageEvent(Action<MessageInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnReceivedMessageEvent(callback);
            }
        }
        #endregion

        #region INetworkUpdateEvent
        /// <summary>
        /// To start listen OnJoinedGameEvent events
        /// OnJoinedGameEvent must be called in complation of JoinGame()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnJoinedGameEvent(Action<PlayerInfo[]> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnJoinedGameEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnJoinedGameEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnJoinedGameEvent(Action<PlayerInfo[]> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnJoinedGameEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnLeftGameEvent events.
        /// OnLeftGameEvent must be called in complation of LeaveGame()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnLeftGameEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnLeftGameEvent(callback);
            }
        }

        /// <summary>
        /// To start stop listen OnLeftGameEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnLeftGameEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnLeftGameEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnReceivedGameListUpdateEvent event.
        /// OnReceivedGameListUpdateEvent must be called in complation of GetGameList()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnReceivedGameListUpdateEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnReceivedGameListUpdateEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnReceivedGameListUpdateEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnReceivedGameListUpdateEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnReceivedGameListUpdateEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnPlayerConnectedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnPlayerConnectedEvent(Action<PlayerInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnPlayerConnectedEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnPlayerConnectedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnPlayerConnectedEvent(Action<PlayerInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnPlayerConnectedEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnPlayerDisconnectedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnPlayerDisconnectedEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnPlayerDisconnectedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnPlayerDisconnectedEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnPlayerInfoChangedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnPlayerInfoChangedEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnPlayerInfoChangedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnPlayerInfoChangedEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnConnectedToNetworkEvent event
        /// OnConnectedToNetworkEvent must be called in complation of ConnectToNetwork()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnConnectedToNetworkEvent(callback);
            }
        }

        /// <summary>
        /// Ignore this event.
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnConnectedToNetworkEvent(Action<ConnectResults> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnConnectedToNetworkEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnConnectedToNetworkEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnConnectedToNetworkEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnConnectedToNetworkEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnConnectedToNetworkEvent(Action<ConnectResults> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnConnectedToNetworkEvent(callback);
            }
        }
        /// <summary>
        /// To start listen OnDisconnectedFromNetworkEvent event
        /// OnDisconnectedFromNetworkEvent must be called in complation of DisconnectFromNetwork()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnDisconnectedFromNetworkEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnDisconnectedFromNetworkEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnDisconnectedFromNetworkEvent(callback);
            }
        }


        /// <summary>
        /// To start listen OnConnectionFailEvent event
        /// OnConnectionFailEvent must be called before OnDisconnectedFromNetworkEvent() event or
        /// not to remind the disconnect event is triggered by network failure.
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnConnectionFailEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnConnectionFailEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnConnectionFailEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnJoinRoomFailedEvent event
        /// OnJoinRoomFailedEvent must be called in complation of JoinGame
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnJoinRoomFailEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnJoinRoomFailedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnJoinRoomFailEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnCreateRoomFailedEvent event
        /// OnCreateRoomFailedEvent must be called in complation of CreateGame()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnCreateRoomFailEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnCreateRoomFailEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnCreateRoomFailedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnCreateRoomFailEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnCreateRoomFailEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnJoinedLobbyEvent event
        /// OnJoinedLobbyEvent must be called in complation of JoinLobby()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnJoinedLobbyEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnJoinedLobbyEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnJoinedLobbyEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnJoinedLobbyEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnJoinedLobbyEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnLeftLobbyEvent event
        /// OnLeftLobbyEvent must be called in complation of LeaveLobby()
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnLeftLobbyEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnLeftLobbyEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnLeftLobbyEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnLeftLobbyEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnLeftLobbyEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnRoomPropertiesChangedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnRoomPropertiesChangedEvent(Action<object> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnRoomPropertiesChangedEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnRoomPropertiesChangedEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnRoomPropertiesChangedEvent(Action<object> callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnRoomPropertiesChangedEvent(callback);
            }
        }

        /// <summary>
        /// To start listen OnSwitchMasterClientToMeEvent event
        /// OnSwitchMasterClientToMeEvent is called when local player becomes master client
        /// </summary>
        /// <param name="callback"></param>
        public void StartListenOnSwitchMasterClientToMeEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StartListenOnSwitchMasterClientToMeEvent(callback);
            }
        }

        /// <summary>
        /// To stop listen OnSwitchMasterClientToMeEvent event
        /// </summary>
        /// <param name="callback"></param>
        public void StopListenOnSwitchMasterClientToMeEvent(Action callback)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.StopListenOnSwitchMasterClientToMeEvent(callback);
            }
        }
        #endregion

        #region INetworkManager interface

        /// <summary>
	    /// Is local network manager in connection or not.
	    /// Connect online is an optional item since sometimes user just wants jump within a room.
        /// </summary>
        /// <returns>Result to return if is connected with network or not.</returns>
        public bool IsConnected()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.IsConnected();
        }

        /// <summary>
        /// Is player become a MasterClient?
        /// MasterClient is way to synchronize instantiated object between players in current room.
        /// </summary>
        /// <returns>Result to return if current player is a master client or not.</returns>
        public bool IsMasterClient()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.IsMasterClient();
        }

        /// <summary>
        /// Get the number of players of now locating in current game(room)
        /// </summary>
        /// <returns>Current Player number in current game(room)</returns>
        public int GetCurrentPlayerNumberInGame()
        {
            if (currentNetworkManager == null)
            {
                return 0;
            }

            return currentNetworkManager.GetCurrentPlayerNumberInGame();
        }

        /// <summary>
        /// Call this method to connect into network.
        /// </summary>
        public bool ConnectToNetwork()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.ConnectToNetwork();
        }

        /// <summary>
        /// Call this method to disconnect from network.
        /// </summary>
        public void DisconnectFromNetwork()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.DisconnectFromNetwork();
            }
        }

        /// <summary>
        /// Call this method to set player infomation.
        /// </summary>
        /// <param name="playerInfo">Local player information</param>
        public void SetPlayerInfo(PlayerInfo playerInfo)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.SetPlayerInfo(playerInfo);
            }
        }

        /// <summary>
        /// Get the local player information.
        /// </summary>
        /// <returns>Local player information</returns>
        public PlayerInfo GetPlayerInfo()
        {
            if (currentNetworkManager == null)
            {
                return null;
            }

            return currentNetworkManager.GetPlayerInfo();
        }

        /// <summary>
        /// Get a remote player information according to his player network ID.
        /// </summary>
        /// <param name="playerNetworkId"></param>
        /// <returns>Target player information</returns>
        public PlayerInfo GetRemotePlayerInfo(int playerNetworkId)
        {
            if (currentNetworkManager == null)
            {
                return null;
            }

            return currentNetworkManager.GetRemotePlayerInfo(playerNetworkId);
        }

        /// <summary>
        /// Get the playerNetworkId of an exiting player.
        /// </summary>
        /// <param name="playerId">Player ID of the player who in game(room) list.</param>
        /// <returns>Player network ID</returns>
        public int GetPlayerNetworkId(string playerId)
        {
            if (currentNetworkManager == null)
            {
                return -1;
            }

            return currentNetworkManager.GetPlayerNetworkId(playerId);
        }

        /// <summary>
        /// Set the room properties such as RoomState.
        /// Not all solution support that API.
        /// </summary>
        /// <param name="roomProperties">Keys and values of the room properties to be set. (Like RoomState as a key)</param>
        public void SetRoomProperties(Dictionary<string, object> roomProperties)
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.SetRoomProperties(roomProperties);
            }
        }

        /// <summary>
        /// Get current room default properties.
        /// </summary>
        /// <returns>Default room properties</returns>
        public Dictionary<string, object> GetRoomProperties()
        {
            if (currentNetworkManager == null)
            {
                return null;
            }

            return currentNetworkManager.GetRoomProperties();
        }

        /// <summary>
        /// Set the game status
        /// Photon: Closed or Opened room
        /// Unet: Ignore it
        /// </summary>
        /// <param name="isLocked"></param>
        public bool SetGameStatus(bool isLocked)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.SetGameStatus(isLocked);
        }

        /// <summary>
        /// Get the local player status
        /// </summary>
        public PlayerStatus GetPlayerStatus()
        {
            if (currentNetworkManager == null)
            {
                return PlayerStatus.PLAYER_STATUS_Unknown;
            }

            return currentNetworkManager.GetPlayerStatus();
        }

        public bool ConnectToNetwork(ConnectOptions connectOptions)
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            // Falls back to the default connect only when the custom options return false; an
            // exception from the back end is not caught here.
            if (!currentNetworkManager.ConnectToNetwork(connectOptions))
            {
                Debug.Log("[NetworkManager] Fail to connect with custom connection options! Try to connect with default options!");
                // The result of the fallback is returned, so true can mean the default options
                // were used, not the custom ones.
                return currentNetworkManager.ConnectToNetwork();
            }

            return true;
        }

        /// <summary>
        /// This function is for querying network latency
        /// Don't query too frequently. The default property for `QuickResends` is true.
        /// </summary>
        public int GetRoundTripTime()
        {
            if (currentNetworkManager == null)
            {
                // 0 is returned with no manager, so callers cannot tell a missing manager from a
                // zero round trip.
                return 0;
            }

            return currentNetworkManager.GetRoundTripTime();
        }

        /// <summary>
        /// Get the current total number of players on server.
        /// </summary>
        public int GetCurrentPlayerNumberOnServer()
        {
            if (currentNetworkManager == null)
            {
                return 0;
            }

            return currentNetworkManager.GetCurrentPlayerNumberOnServer();
        }

        /// <summary>
        /// Which server we're connected to (master server, game server, etc)
        /// </summary>
        public ServerId GetConnectedServerId()
        {
            if (currentNetworkManager == null)
            {
                return ServerId.SERVER_ID_None;
            }

            return currentNetworkManager.GetConnectedServerId();
        }
        #endregion

        #region INetworkSetupGuide interface
        /// <summary>
        /// Whether configure files (by templates) valid or not.
        /// PhotonConfig:
        ///   (1) If doesn't have log-in account but have photon app id in PhotonServerSettings.asset, then return true.
        ///   (2) Otherwise, return false.
        /// UNET:
        ///   Because UNET don't need app id or account to log-in server, return true directly.
        /// </summary>
        public bool IsNetworkSettingFilesValid()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.IsNetworkSettingFilesValid();
        }

        /// <summary>
        /// Whether configure files (by templates) exist or not.
        /// PhotonConfig: To check files ‘PhotonServerSettings.asset’ and ‘OfflineServerSettings.asset’ exist or not.
        /// UNET: Because UNET don't need app id or account to log-in server, return true directly.
        /// </summary>
        public bool IsNetworkSettingFilesExist()
        {
            if (currentNetworkManager == null)
            {
                return false;
            }

            return currentNetworkManager.IsNetworkSettingFilesExist();

        }

        /// <summary>
        /// Create config files in section 'Assets/Photon Unity Networking/Resources'
        /// PhotonConfig: 
        ///   (1) create ‘PhotonServerSettings.asset’ file if it doesn’t exist.
        ///   (2) create ‘OfflineServerSettings.asset’ file if it doesn’t exist.
        /// UNET: Because UNET don't need setting file, return directly.
        /// </summary>
        public void CreateNetworkSettingFilesTemplate()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.CreateNetworkSettingFilesTemplate();
            }
        }

        /// <summary>
        /// Show network setting tutorial by opening a web page, setup-guide-for-network.md
        /// PhotonConfig:
        ///   Windows: start explorer [url]
        ///   Android: start android.intent.action.VIEW -d [url]
        ///   Not support platform and editor: Print url string.
        ///      "You can go to " + url + " to check the setup guide."
        /// UNET: Because UNET don't need setting up, return directly.
        /// </summary>
        public void OpenNetworkSetupGuide()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.OpenNetworkSetupGuide();
            }
        }
        #endregion

        /// <summary>
        /// this func to know the user is in game room or not
        /// </summary>
        /// <returns>targeted user is in or not</returns>
        public bool CheckIsInRoom()
        {
            if(currentNetworkManager != null)
            {
                return (currentNetworkManager.CheckIsInRoom());
            }
            return false;
        }

        /// <summary>
        /// should be called when app quit. usually called in ProcessLoop class
        /// </summary>
        public void ApplicationQuit()
        {
            if (currentNetworkManager != null)
            {
                currentNetworkManager.ApplicationQuit();
            }
        }

        /// <summary>
        /// get the room user number of target room id
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="maxUsers"></param>
        /// <param name="currentUsers"></param>
        public bool GetRoomUserNumbers(string roomId, out int maxUsers, out int currentUsers)
        {
            // Out values are zeroed first so callers get 0 and 0 when no manager is selected.
            maxUsers = 0;
            currentUsers = 0;
            if(currentNetworkManager != null)
            {
                return(currentNetworkManager.GetRoomUserNumbers(roomId, out maxUsers, out currentUsers));
            }
            return false;
        }

        /// <summary>
        /// get a list of target online room player data
        /// </summary>
        public PlayerInfo[] GetCurrentPlayerInfoListInGame()
        {
            if(currentNetworkManager != null)
            {
                return (currentNetworkManager.GetCurrentPlayerInfoListInGame());
            }
            // An empty array instead of null, so callers can loop over the result without a null
            // check.
            return new PlayerInfo[0];
        }

        /// <summary>
        ///A function to Reassign Application ID
        /// </summary>
        public void ReAssignAppId(string inAppId)
        {
            // Only the Photon back end supports reassigning the app id; for any other back end the
            // call does nothing.
            PhotonNetworkManager photonNetworkManager = currentNetworkManager as PhotonNetworkManager;
            if (null != photonNetworkManager)
            {
                photonNetworkManager.ReAssignAppId(inAppId);
            }
        }
        /// <summary>
        ///A function to Reassign Voice Application ID
        /// </summary>
        public void ReAssignVoiceAppId(string inVoiceId)
        {
            PhotonNetworkManager photonNetworkManager = currentNetworkManager as PhotonNetworkManager;
            if (null != photonNetworkManager)
            {
                photonNetworkManager.ReAssignVoiceAppId(inVoiceId);
            }
        }

    }
}
