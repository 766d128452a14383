using UnityEngine;

namespace CommonComponent.Networking
{
    /// <summary>How the current user signed in.</summary>
    public enum eLoginType
    {
        None,
        byAccount,
        byLocalFile
    }

    /// <summary>Keeps how the current user signed in; the sign-in records it.</summary>
    public class SocialManager : MonoBehaviour
    {
        public static SocialManager instance
        {
            get
            {
                if (!socialManager)
                {
                    socialManager = FindObjectOfType(typeof(SocialManager)) as SocialManager;

                    if (!socialManager)
                    {
                        Debug.LogError("There need to be one active SocialManager script on a GameObject in your scene.");
                    }
                }
                return socialManager;
            }
        }

        private static SocialManager socialManager;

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
