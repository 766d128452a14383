using UnityEngine;

namespace VRMeeting.CommonPrefabs
{
    /// <summary>
    /// Prefabs shared by every stage; none is read yet.
    /// </summary>
    public class CommonPrefabSettings : ScriptableObject
    {
    }
}
