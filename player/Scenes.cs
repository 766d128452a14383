// The scenes of the host example, built as a Unity scene holds them: GameObjects, their components
// with serialized fields set, prefab references loaded from Resources; server fields point at the stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Object = UnityEngine.Object;
using CommonComponent;
using CommonComponent.LogManager;
using Servers;
using UnityEngine;
using Valve.VR;
using VRAvatar;
using VRAvatar.AvatarCreator;
using VRAvatar.Npc;
using VRAvatar.AvatarData;
using VRAvatar.Networking;
using VRMeeting;
using VRMeeting.Dialog;
using VRMeeting.Menu;
using VRMeeting.Multiplayer;
using VRMeeting.NewLobby;
using VRMeeting.Note;
using VRMeeting.Npc;

namespace Player
{
    /// <summary>
    /// Scenes are built in two steps: Obj and Add create inactive objects and fill in their fields,
    /// and Load then switches them all on together. The roots list is shared by every builder here
    /// and is left empty after each Load.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Holds the objects made since the last Load, in the order they were made. Meeting also
        /// adds its prefab copies here, so Load covers them as well.
        /// </summary>
        private static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>A scene object, inactive until the scene is loaded (Awake once every field is set).</summary>
        private static GameObject Obj(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        /// <summary>
        /// A field name that T does not declare gives a null FieldInfo, and SetValue then throws.
        /// Private fields declared on a base class of T are not found either. A string given for a
        /// field whose type derives from UnityEngine.Object is loaded as a Resources path of that
        /// type: ("avatarModel", "VRMeeting/Avatars/MeetingAvatar") assigns the loaded asset. A
        /// string for a string field, such as serverUrl, is stored as it is.
        /// </summary>
        private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                FieldInfo f = typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                f.SetValue(component, value is string path && typeof(Object).IsAssignableFrom(f.FieldType) ? Resources.Load(path, f.FieldType) : value);
            }
            return component;
        }

        /// <summary>
        /// worldPositionStays is false, so localPosition is measured from the parent. The child is
        /// not put in roots; it is active in the hierarchy only once its parent is.
        /// </summary>
        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// Objects are activated in roots order, so objects created earlier in a builder wake
        /// first.
        /// </summary>
        private static void Load()
        {
            foreach (GameObject go in roots) go.SetActive(true);
            roots.Clear();
        }

        /// <summary>The avatar network test scene; typed "upload [file]", "activate ID", "delete ID" reach the upload tool.</summary>
        public static Func<string, bool> Avatar(StandInServer server)
        {
            Account account = server.Accounts.Values.First();
            // The model must sit in a VRM folder beside the executable; SeedAvatar's ReadAllBytes
            // throws if it is missing.
            string vrm = Path.Combine(AppContext.BaseDirectory, "VRM", "ViveSyncAvatar.vrm");
            SeedAvatar(server, account.Email, vrm);
            Add<VRAvatarManager>(Obj("VRAvatarManager"));
            GameObject network = Obj("AvatarNetwork");
            // One login handler, avatar service and download service on AvatarNetwork serve both
            // test objects.
            var login = Add<LoginHandler>(network, ("serverUrl", server.BaseUrl));
            var service = Add<ViveServerAvatarService>(network, ("serverUrl", server.BaseUrl));
            var download = Add<ViveDownloadService>(network);
            (string, object)[] Tool(GameObject go) => new (string, object)[] { ("loginHandler", login), ("avatarDataManager", Add<AvatarDataManager>(go)),
                ("serverAvatarService", service), ("downloadService", download), ("email", account.Email), ("password", account.Password) };
            GameObject test = Obj("TestLoadAvatarNetwork"), upload = Obj("TestUploadVrmAvatarToServer");
            // Tool runs once per object, so each test object gets its own AvatarDataManager while
            // sharing the three network components.
            Add<TestLoadAvatarNetwork>(test, Tool(test));
            var tool = Add<TestUploadVrmAvatarToServer>(upload, Tool(upload));
            // Load runs after SeedAvatar, so the seeded avatar is already stored when the test
            // components wake.
            Load();
            // With no argument, upload uses the seeded VRM path. For activate and delete,
            // int.Parse throws on an ID that is not a number.
            var commands = new Dictionary<string, Action<string>>
            {
                ["upload"] = file => tool.UploadVrm(file ?? vrm),
                ["activate"] = id => { tool.targetAvatarIdToHandle = int.Parse(id); tool.SetActiveAvatar(); },
                ["delete"] = id => { tool.targetAvatarIdToHandle = int.Parse(id); tool.DeleteAvatar(); },
            };
            return line =>
            {
                // The line splits into at most two words: "upload my model.vrm" gives the command
                // "upload" and the argument "my model.vrm", so a file path can contain spaces. A
                // false result tells Host to log the line as an unknown command.
                string[] words = line.Split(' ', 2);
                if (!commands.TryGetValue(words[0], out Action<string> run)) return false;
                run(words.Length > 1 ? words[1] : null);
                return true;
            };
        }

        /// <summary>The account's activated avatar: the VRM encrypted as the clients upload it, with snapshot and head-icon images.</summary>
        private static void SeedAvatar(StandInServer server, string email, string vrm)
        {
            var image = new Texture2D(8, 8);
            // Fills all 64 pixels of the 8×8 image with one colour. The same PNG, as Base64,
            // serves as both snapshot and head icon.
            image.SetPixels32(Enumerable.Repeat(new Color32(90, 140, 200, 255), 64).ToArray());
            string png = Convert.ToBase64String(image.EncodeToPNG());
            // A random 12-byte nonce and a 16-byte tag are used. The cipher buffer has the same
            // length as the model, as AES-GCM needs.
            byte[] model = File.ReadAllBytes(vrm), iv = RandomNumberGenerator.GetBytes(12), tag = new byte[16], cipher = new byte[model.Length];
            // The key comes from the AVATAR_AES_KEY environment variable, which Host fills with 32
            // random bytes (AES-256) if it is unset; 16 is the tag size in bytes.
            using (var aes = new AesGcm(Convert.FromBase64String(Environment.GetEnvironmentVariable("AVATAR_AES_KEY")), 16)) aes.Encrypt(iv, model, cipher, tag);
            AvatarRecord avatar = server.AddAvatar(email, new JsonObject
            {
                ["avatarType"] = 0, ["modelData"] = new JsonObject { ["index"] = -1 }, ["snapshot"] = png, ["headIcon"] = png
            });
            lock (server.Gate)
            {
                // Stores the ciphertext followed by the tag: a model of N bytes is kept as N + 16
                // bytes.
                avatar.Model = cipher.Concat(tag).ToArray();
                avatar.ModelIv = Convert.ToBase64String(iv);
                avatar.ModelFileName = Path.GetFileName(vrm);
                server.ActivatedAvatars[email] = avatar.Id;
            }
        }

        /// <summary>The meeting scene, with the stand-in headset "MODEL NUMBER[,TRACKING SYSTEM]" (and two controllers) or "none".</summary>
        public static Func<string, bool> Meeting(StandInServer server, string headset)
        {
            // "none" leaves out the headset and both controllers.
            if (headset != "none")
            {
                // "VIVE_Pro MV,lighthouse" gives the model "VIVE_Pro MV" and the tracking system
                // "lighthouse". Without a comma, tracking falls back to "lighthouse".
                string[] hmd = headset.Split(',');
                OpenVRRuntime.StartHeadset(hmd[0], hmd.Length > 1 ? hmd[1] : "lighthouse");
                OpenVRRuntime.ConnectController(ETrackedControllerRole.LeftHand, "vr_controller_vive_1_5", 1f);
                OpenVRRuntime.ConnectController(ETrackedControllerRole.RightHand, "vr_controller_vive_1_5", 1f);
            }
            // The network manager exists before the meeting scene's managers, which listen to it on Start.
            Add<NetworkManager>(Obj("NetworkManager"), ("solutionForInternet", NetworkSolution.PHOTON), ("solutionForLan", NetworkSolution.PHOTON),
                ("photonNetworkManagerPrefab", "Network/PhotonNetworkManager"));
            GameObject managers = Obj("Managers");
            Add<MainThreadActionManager>(managers);
            Add<LogManager>(managers);
            Add<NetworkStatisticManager>(managers, ("dumpImmediately", false));
            // This one login handler is also passed to the meeting login manager below, whose
            // service URL is the server base plus "/meeting".
            var login = Add<LoginHandler>(managers, ("serverUrl", server.BaseUrl));
            Add<VRMeetingUserLoginManager>(managers, ("webServiceUrl", server.BaseUrl + "/meeting"), ("loginHandler", login),
                ("msSignOutUrl", server.BaseUrl + "/signout"));
            Add<VRMeetingAppLifeCycleManager>(managers);
            Add<VRMeetingDialogManager>(managers);
            Add<VRMeetingControllerModelManager>(managers);
            Add<VRMeetingDataManager>(managers);
            Add<VRMeetingMultiplayerManager>(managers);
            Add<WindowsNativeAudioManager>(managers);
            Add<VRSystem>(Obj("VRSystem"));
            Add<LIVManager>(Obj("LIVManager"));
            // The prefab copies are not deactivated first, unlike Obj's objects; they join roots
            // so that Load handles them too.
            foreach (string prefab in new[] { "UiManager", "VRMeetingPrefabManager", "VRMeetingScreenFaderManager" })
                roots.Add(Object.Instantiate(Resources.Load<GameObject>("Managers/" + prefab)));
            GameObject note = Obj("NoteDevice");
            // The note device stands 1 m to the right, 1.5 m up and 2 m ahead of the origin.
            note.transform.position = new Vector3(1f, 1.5f, 2f);
            Add<NoteDevice>(note);
            Add<NoteDeviceControllerModelHelper>(note);
            Add<VRMeetingAvatarManager>(Obj("VRMeetingAvatarManager"), ("avatarModel", "VRMeeting/Avatars/MeetingAvatar"));
            GameObject spawn = Obj("NpcSpawnPos"), npc = Obj("Npc");
            // The spawn point and the NPC share one position and a 180° yaw, so they face back
            // toward the origin.
            spawn.transform.position = npc.transform.position = new Vector3(0f, 0f, 2.5f);
            spawn.transform.rotation = npc.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Add<VRMeetingNpcSpawnPosController>(spawn);
            // The head sits 1.6 m above the NPC's root. Each eye is 3 cm to its side, 5 cm up and
            // 8 cm forward of the head.
            Transform head = Child(npc.transform, "Head", new Vector3(0f, 1.6f, 0f));
            Child(head, "LeftEye", new Vector3(-0.03f, 0.05f, 0.08f));
            Child(head, "RightEye", new Vector3(0.03f, 0.05f, 0.08f));
            // The face renderer is added with no mesh assigned.
            Add<SkinnedMeshRenderer>(Child(npc.transform, "Face", Vector3.zero).gameObject);
            // headBone receives a Transform rather than a string, so Add assigns it directly
            // without a Resources load.
            Add<AvatarBase>(npc, ("headBone", head));
            Add<AudioSource>(npc);
            Add<NpcAvatarController>(npc, ("eyeTrackingType", EyeTrackingType.Auto), ("facialExpressionType", FacialExpressionType.BlendShape));
            Add<VRMeetingNpcController>(npc);
            GameObject pod = Object.Instantiate(Resources.Load<GameObject>("VRMeeting/Prefabs/Npc/AltatroPod"));
            pod.transform.position = new Vector3(1f, 0f, 2.5f);
            // The pod stands 1 m to the side of the NPC and uses the spawn point's rotation.
            pod.transform.rotation = spawn.transform.rotation;
            roots.Add(pod);
            // Load runs before the calls below, which read the singleton instances of the UI,
            // login and network managers.
            Load();
            // What the application's earlier states (not in this program) do: the UI bundle, sign-in, the network; then the state machine.
            UiManager.Instance.LoadUiAssetBundle();
            Account account = server.Accounts.Values.First();
            // The connection listener is registered inside the sign-in callback and before
            // ConnectToNetwork. The state machine prefab is created only when the connection event
            // arrives.
            VRMeetingUserLoginManager.instance.SignIn(account.Email, account.Password, signedIn =>
            {
                NetworkManager.instance.StartListenOnConnectedToNetworkEvent((NetworkConnectionErrorCode code) =>
                {
                    Debug.Log("[Player] network connected, error code: " + code);
                    Object.Instantiate(Resources.Load<GameObject>("Managers/VRMeetingAppStateMachine"));
                });
                NetworkManager.instance.ConnectToNetwork();
            });
            // A dialog's or menu's buttons call these handlers on click.
            var buttons = new Dictionary<string, Func<bool>>
            {
                ["confirm"] = () => Press<NewLobbyCommonDailogController>(d => d.OnConfirmButtonClicked()) || Press<SRanipalConfirmMessageMenuController>(m => m.OnConfirmButtonClicked())
                    || Press<VRMeetingDialog>(d => d.OnConfirmButton()),
                ["cancel"] = () => Press<NewLobbyCommonDailogController>(d => d.OnCancelButtonClicked()) || Press<SRanipalConfirmMessageMenuController>(m => m.OnCancelButtonClicked()),
            };
            return line =>
            {
                // A known word always returns true, even when nothing is open, so Host does not
                // call it an unknown command. Because || stops at the first success, "confirm"
                // presses only the first open kind, tried in this order: lobby dialog, SRanipal
                // menu, meeting dialog.
                if (!buttons.TryGetValue(line, out Func<bool> press)) return false;
                if (!press()) Debug.LogWarning("[Player] no dialog or menu is open");
                return true;
            };
        }

        /// <summary>Presses a button of the open dialog or menu of this kind; false when none is open.</summary>
        private static bool Press<T>(Action<T> button) where T : Object
        {
            // When several objects of this kind exist, only the one FindObjectOfType returns is
            // pressed.
            T open = Object.FindObjectOfType<T>();
            if (open != null) button(open);
            return open != null;
        }
    }
}
