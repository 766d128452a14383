using UnityEngine;

namespace VRMeeting.LobbyPrefabs
{
    /// <summary>
    /// Prefabs of the lobby stage; none is read yet.
    /// </summary>
    [CreateAssetMenu(menuName = "VRMeeting/LobbyPrefabSettings")]
    public class LobbyPrefabSettings : ScriptableObject
    {
    }
}
