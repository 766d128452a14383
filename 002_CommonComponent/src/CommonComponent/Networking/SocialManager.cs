using UnityEngine;

namespace CommonComponent.Networking
{
    /// <summary>
    /// How the current user signed in.
    /// </summary>
    public enum eLoginType
    {
        None,
        byAccount,
        byLocalFile
    }

    /// <summary>
    /// Keeps how the current user signed in; the sign-in records it.
    /// </summary>
    public class SocialManager : ManagerComponent<SocialManager>
    {
        public static SocialManager instance
        {
            get { return Instance; }
        }

        private eLoginType loggedType = eLoginType.None;

        public void SetLoggedType(eLoginType type)
        {
            Debug.Log($"[SocialManager::SetLoggedType] {type}");
            loggedType = type;
        }

        public eLoginType GetLoggedType()
        {
            return loggedType;
        }
    }
}
