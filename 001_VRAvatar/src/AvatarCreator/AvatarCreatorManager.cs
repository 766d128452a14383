/*
 * Turns a downloaded VRM model file into a GameObject hierarchy under a given parent.
 * AvatarCreatorManager is a scene singleton, found or created on first use, that holds one
 * AvatarGenerator. GenerateAvatar parses the file's JSON chunk and builds each node of the chosen
 * scene recursively into a Transform array indexed like the glTF nodes array. It then looks up the
 * VRM humanoid head index in that array to set the AvatarBase's HeadBone. The avatar's
 * ModelData.ModelBytes must already hold the decrypted file.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRAvatar.AvatarData;

namespace VRAvatar.AvatarCreator
{
    public enum AvatarGenerateLod
    {
        /// <summary>
        /// GenerateAvatar writes the lod value only into its log line.
        /// </summary>
        Lod1 = 1
    }

    public enum AvatarControlType
    {
        NoVrControl
    }

    /// <summary>
    /// Owns the avatar generator; made on first use when the scene holds none.
    /// </summary>
    public class AvatarCreatorManager : MonoBehaviour
    {
        private static AvatarCreatorManager instance;

        public static AvatarCreatorManager Instance
        {
            get
            {
                // A manager already in the scene is reused before a new GameObject is made to hold
                // one.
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

        /// <summary>
        /// Each manager owns one generator, made together with the manager.
        /// </summary>
        public AvatarGenerator Generator { get; } = new AvatarGenerator();
    }

    /// <summary>
    /// Builds an avatar from its VRM (glTF binary) file: the node tree becomes GameObjects
    /// with their names and local transforms, and the humanoid head node its AvatarBase's HeadBone.
    /// Meshes and materials are not built.
    /// </summary>
    public class AvatarGenerator
    {
        public AvatarBase GenerateAvatar(VRAvatarData avatarData, AvatarGenerateLod lod, Transform parent, Action<AvatarBase> onGenerated, AvatarControlType controlType)
        {
            // Throws before any GameObject is made when the bytes fail the header check, so a bad
            // file leaves the parent untouched.
            JToken gltf = ReadGlb(avatarData.ModelData.ModelBytes);
            var root = new GameObject("Avatar_" + avatarData.Id);
            // Passing false keeps the root's local transform values instead of preserving its
            // world position.
            root.transform.SetParent(parent, false);
            var nodes = (JArray)gltf["nodes"];
            // Slots are filled by node index as Build reaches them; nodes not reached from the
            // scene's roots stay null.
            var built = new Transform[nodes.Count];
            // The scene index defaults to 0 when the file names no default scene; each of that
            // scene's root nodes becomes a child of the avatar root.
            foreach (JToken node in gltf["scenes"][(int?)gltf["scene"] ?? 0]["nodes"])
            {
                Build(nodes, (int)node, root.transform, built);
            }
            var avatar = root.AddComponent<AvatarBase>();
            // A head index of -1 leaves HeadBone null.
            int head = HeadNode(gltf);
            avatar.HeadBone = head >= 0 ? built[head] : null;
            Debug.Log($"[AvatarGenerator::GenerateAvatar] avatar {avatarData.Id} generated ({lod}, {controlType}), head bone: {(head >= 0 ? avatar.HeadBone.name : "none")}");
            // The callback runs synchronously, before GenerateAvatar returns the same avatar.
            onGenerated?.Invoke(avatar);
            return avatar;
        }

        private static JToken ReadGlb(byte[] glb)
        {
            // In the GLB layout a 12-byte header is followed by the first chunk's length at offset
            // 12 and its type at 16; the first four bytes and that type must both match the given
            // constants, and arrays shorter than 20 bytes make BitConverter throw.
            if (BitConverter.ToUInt32(glb, 0) != 0x46546C67 || BitConverter.ToUInt32(glb, 16) != 0x4E4F534A)
            {
                throw new FormatException("no glTF binary header");
            }
            // The JSON text runs from offset 20 for the length read at offset 12; any chunk after
            // it is not read.
            return JToken.Parse(Encoding.UTF8.GetString(glb, 20, BitConverter.ToInt32(glb, 12)));
        }

        /// <summary>
        /// glTF is right-handed and Unity left-handed: X is mirrored.
        /// </summary>
        private static void Build(JArray nodes, int index, Transform parent, Transform[] built)
        {
            JToken node = nodes[index];
            // Unnamed nodes get "node" plus their index, so unnamed node 5 becomes "node5".
            var t = new GameObject((string)node["name"] ?? "node" + index).transform;
            t.SetParent(parent, false);
            if (node["translation"] is JToken p)
            {
                // Mirroring X: a glTF translation [1, 2, 3] becomes local position (-1, 2, 3).
                t.localPosition = new Vector3(-(float)p[0], (float)p[1], (float)p[2]);
            }
            if (node["rotation"] is JToken r)
            {
                // A rotation mirrored across X keeps x and w and negates y and z: glTF (0.1, 0.2,
                // 0.3, 0.9) becomes (0.1, -0.2, -0.3, 0.9).
                t.localRotation = new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]);
            }
            if (node["scale"] is JToken sc)
            {
                t.localScale = new Vector3((float)sc[0], (float)sc[1], (float)sc[2]);
            }
            built[index] = t;
            // A leaf node has no children entry, so the empty array ends the recursion there.
            foreach (JToken child in node["children"] ?? new JArray())
            {
                Build(nodes, (int)child, t, built);
            }
        }

        /// <summary>
        /// The head node of the VRM humanoid (VRM 1.0 or 0.x), or -1.
        /// </summary>
        private static int HeadNode(JToken gltf)
        {
            JToken ext = gltf["extensions"];
            // VRM 1.0 is checked first: its humanBones is an object keyed by bone name, each entry
            // carrying a node index.
            if (ext?["VRMC_vrm"] is JToken vrm1)
            {
                return vrm1["humanoid"]["humanBones"]["head"] is JToken h ? (int)h["node"] : -1;
            }
            if (ext?["VRM"] is JToken vrm0)
            {
                // VRM 0.x lists bones as an array of bone and node pairs, searched for the entry
                // named head; when none matches the method falls through to -1.
                foreach (JToken bone in vrm0["humanoid"]["humanBones"])
                {
                    if ((string)bone["bone"] == "head")
                    {
                        return (int)bone["node"];
                    }
                }
            }
            return -1;
        }
    }
}
