using Newtonsoft.Json;
using UnityEngine;

namespace VRAvatar.AvatarData
{
    public enum AvatarType
    {
        Vrm
    }

    /// <summary>
    /// An avatar record of the avatar service.
    /// </summary>
    public class VRAvatarData
    {
        public VRAvatarData()
        {
        }

        /// <summary>
        /// An id below 0 stands for an avatar that the service does not hold yet.
        /// </summary>
        public VRAvatarData(long id, Texture2D snapshot, Texture2D headIcon, AvatarType avatarType, VRAvatarIndexWithModelData modelData, long updateTime)
        {
            Id = id < 0 ? (long?)null : id;
            Snapshot = snapshot;
            HeadIcon = headIcon;
            AvatarType = avatarType;
            ModelData = modelData;
            UpdateTime = updateTime;
        }

        public long? Id { get; set; }
        public AvatarType AvatarType { get; set; }
        public VRAvatarIndexWithModelData ModelData { get; set; }
        public long UpdateTime { get; set; }
        [JsonIgnore] public Texture2D Snapshot { get; set; }
        [JsonIgnore] public Texture2D HeadIcon { get; set; }
    }

    /// <summary>
    /// The model part of an avatar record: a preset index (-1 for an own model) and its model file.
    /// </summary>
    public class VRAvatarIndexWithModelData
    {
        public VRAvatarIndexWithModelData()
        {
        }

        public VRAvatarIndexWithModelData(int index, string modelUrl)
        {
            Index = index;
            ModelUrl = modelUrl;
        }

        public int Index { get; set; }
        public string ModelUrl { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// The decrypted model file, once downloaded.
        /// </summary>
        [JsonIgnore] public byte[] ModelBytes { get; set; }

        /// <summary>
        /// Prepares the record for a model of the given type.
        /// </summary>
        public void ConstructAvatarData(AvatarType avatarType)
        {
            Format = avatarType.ToString().ToLowerInvariant();
        }
    }
}
