using UnityEngine;

namespace VRAvatar.Model
{
    /// <summary>
    /// Settings asset of an avatar model prefab.
    /// </summary>
    public class ModelPrefabSettings : ScriptableObject
    {
    }
}
