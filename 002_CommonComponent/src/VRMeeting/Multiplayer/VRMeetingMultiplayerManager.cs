using UnityEngine;

namespace VRMeeting.Multiplayer
{
    /// <summary>
    /// The meeting's own messages between the players of a room.
    /// </summary>
    public class VRMeetingMultiplayerManager : MonoBehaviour
    {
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

        public void SendPublicNoteMessage()
        {
        }
    }
}
