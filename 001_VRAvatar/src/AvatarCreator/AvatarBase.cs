using UnityEngine;

namespace VRAvatar.AvatarCreator
{
    /// <summary>
    /// The root of an avatar; HeadBone is its humanoid head.
    /// </summary>
    public class AvatarBase : MonoBehaviour
    {
        [SerializeField] private Transform headBone;

        public Transform HeadBone { get { return headBone; } internal set { headBone = value; } }
    }
}
