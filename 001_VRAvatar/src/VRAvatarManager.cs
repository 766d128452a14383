using UnityEngine;

namespace VRAvatar
{
    /// <summary>
    /// The avatar part's scene object; the static avatar utilities run their coroutines on it.
    /// </summary>
    public class VRAvatarManager : MonoBehaviour
    {
        private static VRAvatarManager _instance;

        public static VRAvatarManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<VRAvatarManager>();
                }
                return _instance;
            }
        }
    }
}
