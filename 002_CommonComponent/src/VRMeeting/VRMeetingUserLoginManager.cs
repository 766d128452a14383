using System;
using CommonComponent.Networking;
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

        private AccountProfile profile;

        public string AccessToken { get { return null == profile ? string.Empty : profile.AccessToken; } }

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
                this.profile = profile;
                SocialManager.instance.SetLoggedType(eLoginType.byAccount);
                VRMeetingDataManager.instance.PersonalSavedData.LoadDataFromServer(() => onDone?.Invoke(true));
            });
        }

        /// <summary>
        /// Set when the user signs out from their own personal office; the next-room state logs out.
        /// </summary>
        public bool SignOutFromSelfPersonalOffice { get; set; }

        /// <summary>
        /// Called once LogoutUser has ended the session.
        /// </summary>
        public Action ConfirmedLogoutCallback { get; set; }

        /// <summary>
        /// Sign-out page of the Microsoft sign-in, opened in a new browser to clear its cookie.
        /// </summary>
        [SerializeField]
        private string msSignOutUrl;

        /// <summary>
        /// Ends the signed-in session on the meeting web service, then calls ConfirmedLogoutCallback.
        /// </summary>
        public void LogoutUser()
        {
            new VrMeetingWebServiceHelper().Logout(OnLoggedOut, error =>
            {
                Debug.LogError("[VRMeetingUserLoginManager::LogoutUser] " + error);
                OnLoggedOut();
            });
        }

        private void OnLoggedOut()
        {
            Debug.Log("[VRMeetingUserLoginManager::LogoutUser] Logged out");
            profile = null;
            ConfirmedLogoutCallback?.Invoke();
        }

        /// <summary>
        /// Opens the Microsoft sign-out page in a new browser, which clears the sign-in cookie, then calls onCleared.
        /// </summary>
        public void ClearMSSignInCookie(Action onCleared)
        {
            Application.OpenURL(msSignOutUrl);
            onCleared?.Invoke();
        }
    }
}
