using System;
using System.Text.Json;
using UnityEngine;
using VRAvatar.AvatarData;

namespace VRAvatar.AvatarCreator
{
    public enum AvatarGenerateLod
    {
        Lod1 = 1
    }

    public enum AvatarControlType
    {
        NoVrControl
    }

    /// <summary>Owns the avatar generator; made on first use when the scene holds none.</summary>
    public class AvatarCreatorManager : MonoBehaviour
    {
        private static AvatarCreatorManager instance;

        public static AvatarCreatorManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<AvatarCreatorManager>();
                }
                if (instance == null)
                {
                    instance = new GameObject("AvatarCreatorManager").AddComponent<AvatarCreatorManager>();
                }
                return instance;
            }
        }

        public AvatarGenerator Generator { get; } = new AvatarGenerator();
    }

    /// <summary>Builds an avatar from its VRM (glTF binary) file: the node tree becomes GameObjects
    /// with their names and local transforms, and the humanoid head node its AvatarBase's HeadBone.
    /// Meshes and materials are not built.</summary>
    public class AvatarGenerator
    {
        public AvatarBase GenerateAvatar(VRAvatarData avatarData, AvatarGenerateLod lod, Transform parent, Action<AvatarBase> onGenerated, AvatarControlType controlType)
        {
            JsonElement gltf;
            try
            {
                gltf = ReadGlb(avatarData.ModelData.ModelBytes);
            }
            catch (Exception e)
            {
                Debug.LogError("[AvatarGenerator::GenerateAvatar] not a VRM file: " + e.Message);
                return null;
            }
            var root = new GameObject("Avatar_" + avatarData.Id);
            root.transform.SetParent(parent, false);
            JsonElement nodes = gltf.GetProperty("nodes");
            var built = new Transform[nodes.GetArrayLength()];
            int scene = gltf.TryGetProperty("scene", out JsonElement s) ? s.GetInt32() : 0;
            foreach (JsonElement node in gltf.GetProperty("scenes")[scene].GetProperty("nodes").EnumerateArray())
            {
                Build(nodes, node.GetInt32(), root.transform, built);
            }
            var avatar = root.AddComponent<AvatarBase>();
            int head = HeadNode(gltf);
            avatar.HeadBone = head >= 0 ? built[head] : null;
            Debug.Log($"[AvatarGenerator::GenerateAvatar] avatar {avatarData.Id} generated ({lod}, {controlType}), head bone: {(head >= 0 ? avatar.HeadBone.name : "none")}");
            onGenerated?.Invoke(avatar);
            return avatar;
        }

        private static JsonElement ReadGlb(byte[] glb)
        {
            if (BitConverter.ToUInt32(glb, 0) != 0x46546C67 || BitConverter.ToUInt32(glb, 16) != 0x4E4F534A)
            {
                throw new FormatException("no glTF binary header");
            }
            return JsonDocument.Parse(new ReadOnlyMemory<byte>(glb, 20, BitConverter.ToInt32(glb, 12))).RootElement;
        }

        /// <summary>glTF is right-handed and Unity left-handed: X is mirrored.</summary>
        private static void Build(JsonElement nodes, int index, Transform parent, Transform[] built)
        {
            JsonElement node = nodes[index];
            var t = new GameObject(node.TryGetProperty("name", out JsonElement name) ? name.GetString() : "node" + index).transform;
            t.SetParent(parent, false);
            if (node.TryGetProperty("translation", out JsonElement p))
            {
                t.localPosition = new Vector3(-p[0].GetSingle(), p[1].GetSingle(), p[2].GetSingle());
            }
            if (node.TryGetProperty("rotation", out JsonElement r))
            {
                t.localRotation = new Quaternion(r[0].GetSingle(), -r[1].GetSingle(), -r[2].GetSingle(), r[3].GetSingle());
            }
            if (node.TryGetProperty("scale", out JsonElement sc))
            {
                t.localScale = new Vector3(sc[0].GetSingle(), sc[1].GetSingle(), sc[2].GetSingle());
            }
            built[index] = t;
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Build(nodes, child.GetInt32(), t, built);
                }
            }
        }

        /// <summary>The head node of the VRM humanoid (VRM 1.0 or 0.x), or -1.</summary>
        private static int HeadNode(JsonElement gltf)
        {
            if (!gltf.TryGetProperty("extensions", out JsonElement ext))
            {
                return -1;
            }
            if (ext.TryGetProperty("VRMC_vrm", out JsonElement vrm1))
            {
                return vrm1.GetProperty("humanoid").GetProperty("humanBones").TryGetProperty("head", out JsonElement h) ? h.GetProperty("node").GetInt32() : -1;
            }
            if (ext.TryGetProperty("VRM", out JsonElement vrm0))
            {
                foreach (JsonElement bone in vrm0.GetProperty("humanoid").GetProperty("humanBones").EnumerateArray())
                {
                    if (bone.GetProperty("bone").GetString() == "head")
                    {
                        return bone.GetProperty("node").GetInt32();
                    }
                }
            }
            return -1;
        }
    }
}
