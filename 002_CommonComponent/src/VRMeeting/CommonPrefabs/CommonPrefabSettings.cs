using UnityEngine;

namespace VRMeeting.CommonPrefabs
{
    /// <summary>
    /// Prefabs shared by every stage; none is read yet.
    /// </summary>
    [CreateAssetMenu(menuName = "VRMeeting/CommonPrefabSettings")]
    public class CommonPrefabSettings : ScriptableObject
    {
    }
}
