/*
 * Creates and removes meeting avatars in response to NetworkManager room events. When the local
 * player joins a room, it builds the local avatar, tied to the headset camera, plus one avatar for
 * each other player listed. Later connects and disconnects add or remove entries in
 * OtherPlayersAvatars, and leaving the room clears them all. Each avatar is generated from the
 * same serialized VRM asset and gets a VRMeetingAvatarController, whose LateUpdate keeps the local
 * avatar's head bone on the camera.
 */
using System.Collections.Generic;
using CommonComponent;
using UnityEngine;
using VRAvatar.AvatarCreator;
using VRAvatar.AvatarData;

namespace VRMeeting.Multiplayer
{
    /// <summary>
    /// A meeting participant's avatar.
    /// </summary>
    public class VRMeetingAvatar
    {
        public string userId;
        public VRMeetingAvatarController avatarController;
    }

    /// <summary>
    /// On a generated avatar: its head bone, its user and, for the local player, the rig's head
    /// camera that the avatar follows.
    /// </summary>
    public class VRMeetingAvatarController : MonoBehaviour
    {
        public Transform Head { get; private set; }
        public string UserId { get; private set; }
        public Transform OriginHmd { get; private set; }

        public void Initialize(string userId, Transform originHmd)
        {
            // Needs an AvatarBase on the same object; CreateAvatar adds this controller to the
            // generated avatar's own object.
            Head = GetComponent<AvatarBase>().HeadBone;
            UserId = userId;
            OriginHmd = originHmd;
        }

        /// <summary>
        /// Puts the head where the head camera is, the body turned to the camera's heading.
        /// </summary>
        private void LateUpdate()
        {
            // Remote avatars get a null OriginHmd, so this method never moves them.
            if (OriginHmd != null)
            {
                // Only the camera's yaw is copied, so the body stays upright when the user looks
                // up or down.
                transform.rotation = Quaternion.Euler(0, OriginHmd.eulerAngles.y, 0);
                // This runs after the rotation, so Head.position already reflects it, and shifting
                // by the gap puts the head bone exactly on the camera. For example, with the
                // camera at (0, 1.6, 0) and the head at (0, 1.5, 0.1), the avatar moves by (0,
                // 0.1, -0.1).
                transform.position += OriginHmd.position - Head.position;
            }
        }
    }

    /// <summary>
    /// Keeps the avatars of the room: the local player's, made when it joins a room, and one per
    /// remote player, keyed by user id, added and removed as players join and leave.
    /// </summary>
    public class VRMeetingAvatarManager : MonoBehaviour
    {
        private static readonly string TAG = "VRMeetingAvatarManager";

        /// <summary>
        /// The VRM model the meeting avatars are generated from.
        /// </summary>
        [SerializeField] private TextAsset avatarModel = null;

        private static VRMeetingAvatarManager objMgr = null;
        public static VRMeetingAvatarManager instance
        {
            get
            {
                // Unity's overloaded bool test also treats a destroyed manager as missing, so the
                // lookup runs again in that case.
                if (!objMgr)
                {
                    objMgr = FindObjectOfType(typeof(VRMeetingAvatarManager)) as VRMeetingAvatarManager;
                }
                return objMgr;
            }
        }

        public VRMeetingAvatar SelfAvatar { get; private set; }
        public Dictionary<string, VRMeetingAvatar> OtherPlayersAvatars { get; } = new Dictionary<string, VRMeetingAvatar>();

        /// <summary>
        /// Start, so that the NetworkManager has made its network back end.
        /// </summary>
        private void Start()
        {
            NetworkManager.instance.StartListenOnJoinedGameEvent(OnJoinedGame);
            NetworkManager.instance.StartListenOnLeftGameEvent(OnLeftGame);
            NetworkManager.instance.StartListenOnPlayerConnectedEvent(OnPlayerConnected);
            NetworkManager.instance.StartListenOnPlayerDisconnectedEvent(OnPlayerDisconnected);
        }

        private void OnDestroy()
        {
            if (NetworkManager.instance != null)
            {
                NetworkManager.instance.StopListenOnJoinedGameEvent(OnJoinedGame);
                NetworkManager.instance.StopListenOnLeftGameEvent(OnLeftGame);
                NetworkManager.instance.StopListenOnPlayerConnectedEvent(OnPlayerConnected);
                NetworkManager.instance.StopListenOnPlayerDisconnectedEvent(OnPlayerDisconnected);
            }
        }

        private void OnJoinedGame(PlayerInfo[] players)
        {
            string selfId = NetworkManager.instance.GetPlayerInfo().playerId;
            Debug.Log("[" + TAG + "::OnJoinedGame] " + selfId + " with " + (players.Length - 1) + " other players");
            // Only the local avatar is given the camera to follow.
            SelfAvatar = CreateAvatar(selfId, VRSystem.instance.HmdManager.CameraHeadObj.transform);
            foreach (var player in players)
            {
                // Skips the local player, who is also in the list; that is why the log subtracts
                // one.
                if (player.playerId != selfId)
                {
                    OnPlayerConnected(player);
                }
            }
        }

        private void OnPlayerConnected(PlayerInfo player)
        {
            Debug.Log("[" + TAG + "::OnPlayerConnected] " + player.playerId);
            // The indexer assigns, so a repeated id replaces the stored entry instead of throwing.
            OtherPlayersAvatars[player.playerId] = CreateAvatar(player.playerId, null);
        }

        private void OnPlayerDisconnected(PlayerInfo player)
        {
            Debug.Log("[" + TAG + "::OnPlayerDisconnected] " + player.playerId);
            RemoveAvatar(player.playerId);
        }

        private void OnLeftGame()
        {
            // The keys are copied first because RemoveAvatar removes from the dictionary, and
            // changing it during enumeration would throw.
            foreach (var userId in new List<string>(OtherPlayersAvatars.Keys))
            {
                RemoveAvatar(userId);
            }
            if (SelfAvatar != null)
            {
                Destroy(SelfAvatar.avatarController.gameObject);
                SelfAvatar = null;
            }
        }

        private VRMeetingAvatar CreateAvatar(string userId, Transform originHmd)
        {
            // Every avatar, local or remote, is built from the same serialized VRM bytes, with -1
            // and null in the other fields.
            var modelData = new VRAvatarIndexWithModelData(-1, null) { ModelBytes = avatarModel.bytes };
            var avatarData = new VRAvatarData(-1, null, null, AvatarType.Vrm, modelData, 0);
            // The avatar is generated as a child of this manager's transform, at Lod1 and with
            // NoVrControl.
            var avatarBase = AvatarCreatorManager.Instance.Generator.GenerateAvatar(avatarData, AvatarGenerateLod.Lod1, transform, null, AvatarControlType.NoVrControl);
            var controller = avatarBase.gameObject.AddComponent<VRMeetingAvatarController>();
            controller.Initialize(userId, originHmd);
            return new VRMeetingAvatar { userId = userId, avatarController = controller };
        }

        private void RemoveAvatar(string userId)
        {
            // Ids with no stored avatar, including the local player's, are ignored.
            if (OtherPlayersAvatars.TryGetValue(userId, out VRMeetingAvatar avatar))
            {
                Destroy(avatar.avatarController.gameObject);
                OtherPlayersAvatars.Remove(userId);
            }
        }
    }
}
