using System.Collections.Generic;

namespace CommonComponent
{
    public enum NetworkSolution
    {
        NONE, PHOTON, UNET
    }

    public enum NetworkType
    {
        None, Internet, Lan
    }

    /// <summary>
    /// Which server the client is on: none, the master server (connected, in no room) or a game server (in a room).
    /// </summary>
    public enum ServerId
    {
        SERVER_ID_None, SERVER_ID_MasterServer, SERVER_ID_GameServer
    }

    /// <summary>
    /// The states a player passes through from connecting to leaving.
    /// </summary>
    public enum PlayerStatus
    {
        PLAYER_STATUS_Unknown, PLAYER_STATUS_Disconnected, PLAYER_STATUS_Connecting, PLAYER_STATUS_ConnectedToMaster,
        PLAYER_STATUS_JoinedLobby, PLAYER_STATUS_Joining, PLAYER_STATUS_Joined, PLAYER_STATUS_Leaving, PLAYER_STATUS_Disconnecting
    }

    /// <summary>
    /// Cause given by the connection and join events; None on success.
    /// </summary>
    public enum NetworkConnectionErrorCode
    {
        None, ServerUnavailable, ConnectionLost, ClientDisconnect, GameDoesNotExist, GameFull, GameClosed
    }

    public enum ConnectResults
    {
        Success, Failed
    }

    /// <summary>
    /// Room to create: a null name gets a unique one; maxPlayers 0 is no limit.
    /// </summary>
    public class GameOptions
    {
        public string roomName;
        public int maxPlayers;
        public Dictionary<string, object> properties;
    }

    /// <summary>
    /// Room properties a matched room must have (null: any room).
    /// </summary>
    public class SearchOptions
    {
        public Dictionary<string, object> properties;
    }

    /// <summary>
    /// Custom connection: another server address and/or app id (empty: the defaults).
    /// </summary>
    public class ConnectOptions
    {
        public string serverAddress;
        public string appId;
    }

    public class SendOptions
    {
        public bool reliable = true;
    }

    /// <summary>
    /// A message between players; the sender is set on receipt.
    /// </summary>
    public class MessageInfo
    {
        public int messageId;
        public string data;
        public int senderNetworkId = -1;

        public MessageInfo(int messageId, string data)
        {
            this.messageId = messageId;
            this.data = data;
        }
    }

    public class PlayerInfo
    {
        /// <summary>
        /// The field named by OnPlayerInfoChangedEvent.
        /// </summary>
        public enum DataType
        {
            PlayerId, PlayerName
        }

        /// <summary>
        /// Number of the player in its room; -1 outside a room.
        /// </summary>
        public int networkId = -1;
        public string playerId;
        public string playerName;
    }
}
