using System;
using UnityEngine;
using VRAvatar.Networking;

namespace VRMeeting
{
    /// <summary>
    /// Signs the meeting user in (through the avatar service's LoginHandler) and keeps the session.
    /// </summary>
    public class VRMeetingUserLoginManager : MonoBehaviour
    {
        static VRMeetingUserLoginManager m_instance;
        public static VRMeetingUserLoginManager instance
        {
            get
            {
                if (null == m_instance)
                {
                    m_instance = FindObjectOfType<VRMeetingUserLoginManager>();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Address of the meeting web service.
        /// </summary>
        [SerializeField]
        private string webServiceUrl;

        [SerializeField]
        private LoginHandler loginHandler;

        public string WebServiceUrl { get { return webServiceUrl; } }

        public AccountProfile Profile { get; private set; }

        public string AccessToken { get { return null == Profile ? string.Empty : Profile.AccessToken; } }

        /// <summary>
        /// Signs in, then loads the user's saved data; onDone tells whether sign-in succeeded.
        /// </summary>
        public void SignIn(string email, string password, Action<bool> onDone)
        {
            loginHandler.DoLogin(email, password, profile =>
            {
                if (string.IsNullOrEmpty(profile.AccessToken))
                {
                    Debug.LogError("[VRMeetingUserLoginManager::SignIn] Failed: " + email);
                    onDone?.Invoke(false);
                    return;
                }
                Debug.Log("[VRMeetingUserLoginManager::SignIn] Signed in: " + email);
                Profile = profile;
                VRMeetingDataManager.instance.PersonalSavedData.LoadDataFromServer(() => onDone?.Invoke(true));
            });
        }
    }
}
