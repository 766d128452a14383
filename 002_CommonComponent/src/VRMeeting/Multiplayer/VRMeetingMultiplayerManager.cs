using CommonComponent;
using UnityEngine;
using VRMeeting.Events.Multiplayer;

namespace VRMeeting.Multiplayer
{
    /// <summary>
    /// The meeting's own messages between the players of a room.
    /// </summary>
    public class VRMeetingMultiplayerManager : MonoBehaviour
    {
        /// <summary>
        /// App message ids lie in 1001 to 2000 (NetworkMessageIdUtil.IsAppMessage).
        /// </summary>
        public const int PublicNoteMessageId = 1001;

        static VRMeetingMultiplayerManager m_instance;
        public static VRMeetingMultiplayerManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingMultiplayerManager>();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// True in AR rooms, where each user takes a role in the room.
        /// </summary>
        public bool EnableRoomUserRole;

        /// <summary>
        /// After NetworkManager's Start, which picks the back end that takes the listener.
        /// </summary>
        void Start()
        {
            NetworkManager.instance.StartListenOnReceivedMessageEvent(OnReceivedMessage);
        }

        void OnDestroy()
        {
            NetworkManager network = NetworkManager.instance;
            if (null != network)
            {
                network.StopListenOnReceivedMessageEvent(OnReceivedMessage);
            }
        }

        /// <summary>
        /// Tells the other players of the room that this player's public notes changed.
        /// </summary>
        public void SendPublicNoteMessage()
        {
            NetworkManager.instance.SendMessage(new MessageInfo(PublicNoteMessageId, string.Empty), false);
        }

        private void OnReceivedMessage(MessageInfo messageInfo)
        {
            if (messageInfo.messageId == PublicNoteMessageId)
            {
                PlayerInfo sender = NetworkManager.instance.GetRemotePlayerInfo(messageInfo.senderNetworkId);
                Debug.Log("[VRMeetingMultiplayerManager::OnReceivedMessage] Public note from " + sender.playerId);
                EventBus.TriggerEvent(new VRMeetingMultiplayerPublicNoteEvent(sender.playerId));
            }
        }
    }
}
