/*
 * Extends ModelPrefabSettings with an isSkinnedMesh flag, default true, creatable as an asset from
 * the Create menu.
 */
using UnityEngine;

namespace VRAvatar.Model
{

    [CreateAssetMenu(menuName = "VRAvatar/HairModelPrefabSettings", fileName = "VRAvatarHairModelPrefabSettings")]
    public class HairModelPrefabSettings: ModelPrefabSettings
    {
        public bool isSkinnedMesh = true;
    }
}
