/*
 * Contract for a multiplayer back end. Lobby and room calls report through a bool whether the
 * request was taken, and message sending comes in reliable and unreliable forms. Each connection,
 * room and player event has a Start/Stop pair for adding and removing a listener. Further queries
 * cover connection, room and player state. A caller registers listeners before connecting or
 * joining so that the matching events reach it, and removes the same delegate with the Stop call
 * when done. The setting-file checks and the setup guide support first-time configuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// A network back end; NetworkManager forwards every call to the one of the current network type.
    /// </summary>
    public interface INetworkManager
    {
        bool JoinLobby(string lobbyName);
        bool LeaveLobby(string lobbyName);
        bool CreateGame(GameOptions options);
        bool JoinGame(string gameName);
        bool JoinOrCreateRoom(GameOptions gameOptions, SearchOptions searchOptions);
        void ShutdownRoom();
        void LeaveGame();
        /// <summary>
        /// Auto matchmaking runs over time. CancelAutoMatchmaking ends a search that has not yet
        /// finished.
        /// </summary>
        bool StartAutoMatchmaking(GameOptions gameOptions, SearchOptions searchOptions);
        bool CancelAutoMatchmaking();

        /// <summary>
        /// networkObject receives the local instance, and parentPath names the scene object to
        /// parent it under; an empty path means none.
        /// </summary>
        bool InstantiateNetworkObject(string prefabName, out GameObject networkObject, bool isAvatar, string parentPath);

        /// <summary>
        /// encrypt asks the back end to encrypt the payload. In PhotonNetworkManager this overload
        /// sends reliably, the SendOptions overload lets the caller choose, and the Unreliable call
        /// sends unreliably.
        /// </summary>
        void SendMessage(MessageInfo messageInfo, bool encrypt);
        void SendMessage(MessageInfo messageInfo, SendOptions sendOptions, bool encrypt);
        void SendMessageUnreliable(MessageInfo messageInfo, bool encrypt);
        void StartListenOnReceivedMessageEvent(Action<MessageInfo> callback);
        void StopListenOnReceivedMessageEvent(Action<MessageInfo> callback);

        void StartListenOnJoinedGameEvent(Action<PlayerInfo[]> callback);
        void StopListenOnJoinedGameEvent(Action<PlayerInfo[]> callback);
        void StartListenOnLeftGameEvent(Action callback);
        void StopListenOnLeftGameEvent(Action callback);
        void StartListenOnReceivedGameListUpdateEvent(Action callback);
        void StopListenOnReceivedGameListUpdateEvent(Action callback);
        void StartListenOnPlayerConnectedEvent(Action<PlayerInfo> callback);
        void StopListenOnPlayerConnectedEvent(Action<PlayerInfo> callback);
        void StartListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback);
        void StopListenOnPlayerDisconnectedEvent(Action<PlayerInfo> callback);
        /// <summary>
        /// The listener gets the player's network id, which field changed and the new value.
        /// </summary>
        void StartListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback);
        void StopListenOnPlayerInfoChangedEvent(Action<int, PlayerInfo.DataType, object> callback);
        /// <summary>
        /// The two overloads differ in what the listener receives: one gets an error code, which is
        /// None on success, and the other a Success or Failed result.
        /// </summary>
        void StartListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback);
        void StartListenOnConnectedToNetworkEvent(Action<ConnectResults> callback);
        void StopListenOnConnectedToNetworkEvent(Action<NetworkConnectionErrorCode> callback);
        void StopListenOnConnectedToNetworkEvent(Action<ConnectResults> callback);
        void StartListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback);
        void StopListenOnDisconnectedFromNetworkEvent(Action<NetworkConnectionErrorCode> callback);
        void StartListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback);
        void StopListenOnConnectionFailEvent(Action<NetworkConnectionErrorCode> callback);
        /// <summary>
        /// A join failure also passes a string; the Photon back end passes the room name.
        /// </summary>
        void StartListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback);
        void StopListenOnJoinRoomFailEvent(Action<NetworkConnectionErrorCode, string> callback);
        void StartListenOnCreateRoomFailEvent(Action callback);
        void StopListenOnCreateRoomFailEvent(Action callback);
        void StartListenOnJoinedLobbyEvent(Action callback);
        void StopListenOnJoinedLobbyEvent(Action callback);
        void StartListenOnLeftLobbyEvent(Action callback);
        void StopListenOnLeftLobbyEvent(Action callback);
        void StartListenOnRoomPropertiesChangedEvent(Action<object> callback);
        void StopListenOnRoomPropertiesChangedEvent(Action<object> callback);
        void StartListenOnSwitchMasterClientToMeEvent(Action callback);
        void StopListenOnSwitchMasterClientToMeEvent(Action callback);

        bool IsConnected();
        bool IsMasterClient();
        /// <summary>
        /// Player count of the current room; the Photon back end gives 0 outside a room.
        /// </summary>
        int GetCurrentPlayerNumberInGame();
        bool ConnectToNetwork();
        bool ConnectToNetwork(ConnectOptions connectOptions);
        void DisconnectFromNetwork();
        void SetPlayerInfo(PlayerInfo playerInfo);
        PlayerInfo GetPlayerInfo();
        /// <summary>
        /// Look-ups by network id or by player id. Outside a room the Photon back end gives null
        /// and -1.
        /// </summary>
        PlayerInfo GetRemotePlayerInfo(int playerNetworkId);
        int GetPlayerNetworkId(string playerId);
        void SetRoomProperties(Dictionary<string, object> roomProperties);
        Dictionary<string, object> GetRoomProperties();
        /// <summary>
        /// Passing true for isLocked closes the room to new joiners.
        /// </summary>
        bool SetGameStatus(bool isLocked);
        PlayerStatus GetPlayerStatus();
        int GetRoundTripTime();
        int GetCurrentPlayerNumberOnServer();
        ServerId GetConnectedServerId();

        bool IsNetworkSettingFilesValid();
        bool IsNetworkSettingFilesExist();
        void CreateNetworkSettingFilesTemplate();
        void OpenNetworkSetupGuide();

        bool CheckIsInRoom();
        void ApplicationQuit();
        /// <summary>
        /// In the Photon back end, both out values are 0 and the return is false when no room has
        /// that id.
        /// </summary>
        bool GetRoomUserNumbers(string roomId, out int maxUsers, out int currentUsers);
        PlayerInfo[] GetCurrentPlayerInfoListInGame();
    }
}
