using System;
using UnityEngine.AddressableAssets;

namespace VRMeeting
{
    /// <summary>
    /// The stage a prefab settings asset belongs to.
    /// </summary>
    public enum PrefabSourceType
    {
        InitPrefab,
        CommonPrefab,
        LobbyPrefab,
        InMeetingPrefab
    }

    /// <summary>
    /// Where a stage's settings asset is loaded from.
    /// </summary>
    public enum PrefabComponentLoading
    {
        FromResources,
        FromAddressableAssets
    }

    /// <summary>
    /// One stage's settings asset: a Resources path or an addressable reference.
    /// </summary>
    [Serializable]
    public class PrefabObjectInfo
    {
        public PrefabSourceType sourceType;
        public PrefabComponentLoading loadingSetting;
        public string prefabComponentsResourcePath;
        public AssetReference prefabComponentAssets;
    }
}
