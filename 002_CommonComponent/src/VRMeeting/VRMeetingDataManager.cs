using System;
using CommonComponent;
using UnityEngine;
using VRMeeting.Users;

namespace VRMeeting
{
    /// <summary>
    /// Holds the online users, the signed-in user's saved data and the current session.
    /// </summary>
    public class VRMeetingDataManager : MonoBehaviour
    {
        static VRMeetingDataManager m_instance;
        public static VRMeetingDataManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingDataManager>();
                }
                return m_instance;
            }
        }

        public UsersData UsersData { get; } = new UsersData();
        public PersonalSavedData PersonalSavedData { get; } = new PersonalSavedData();
        public SessionData SessionData { get; } = new SessionData();
    }

    public class UsersData
    {
        /// <summary>
        /// The user among the players of the current room, or null.
        /// </summary>
        public User GetOnlineUser(string playerId)
        {
            foreach (PlayerInfo player in NetworkManager.instance.GetCurrentPlayerInfoListInGame())
            {
                if (player.playerId == playerId)
                {
                    return new User(player);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The signed-in user's settings, kept by the meeting web service.
    /// </summary>
    public class PersonalSavedData
    {
        public CurrentData CurrentData = new CurrentData();

        public void LoadDataFromServer(Action onDone)
        {
            new VrMeetingWebServiceHelper().GetPersonalData(data =>
            {
                CurrentData = data;
                onDone?.Invoke();
            }, error =>
            {
                Debug.LogError("[PersonalSavedData::LoadDataFromServer] " + error);
                onDone?.Invoke();
            });
        }

        public void SaveDataToServer()
        {
            new VrMeetingWebServiceHelper().SavePersonalData(CurrentData,
                () => Debug.Log("[PersonalSavedData::SaveDataToServer] Saved"),
                error => Debug.LogError("[PersonalSavedData::SaveDataToServer] " + error));
        }
    }

    public class CurrentData
    {
        public Setting setting { get; set; } = new Setting();
    }

    public class Setting
    {
        /// <summary>
        /// True while the user is to be asked to enable facial tracking.
        /// </summary>
        public bool facialTracking { get; set; } = true;
    }

    public class SessionData
    {
        public FileRoomData FileRoomData { get; private set; }

        public void SetFileRoomData(FileRoomData fileRoomData)
        {
            FileRoomData = fileRoomData;
        }

        public void ClearSessionData()
        {
            FileRoomData = null;
        }
    }

    /// <summary>
    /// A room to load: customScene names its scene.
    /// </summary>
    public class FileRoomData
    {
        public string customScene;
    }
}
