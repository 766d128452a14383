using UnityEngine;

namespace VRMeeting.LobbyPrefabs
{
    /// <summary>
    /// Prefabs of the lobby stage; none is read yet.
    /// </summary>
    public class LobbyPrefabSettings : ScriptableObject
    {
    }
}
