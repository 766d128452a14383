using System;
using UnityEngine;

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

        public string WebServiceUrl { get { return webServiceUrl; } }

        public string AccessToken { get; private set; }
    }
}
