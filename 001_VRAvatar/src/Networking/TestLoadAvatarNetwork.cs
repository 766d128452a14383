/*
 * A scene component that exercises avatar networking from end to end. Start initializes the data
 * manager with the two services and logs in. The login callback stores the account profile and
 * requests the avatar list, and when that succeeds it downloads the current avatar's data and
 * builds it at generateLod. Update maps keys A to F to uploads, snapshot and head-icon downloads,
 * device registration and a two-step VRM upload, each refused while no access token is held. Most
 * results are only logged, and downloaded images are also written as PNG files.
 */
using System.IO;
using UnityEngine;
using VRAvatar;
using VRAvatar.AvatarCreator;
using VRAvatar.AvatarData;

namespace VRAvatar.Networking
{
    public class TestLoadAvatarNetwork : MonoBehaviour
    {
        /// <summary>
        /// Scene references and login credentials set in the Inspector, all of which Start uses.
        /// </summary>
        public LoginHandler loginHandler;
        public AvatarDataManager avatarDataManager;
        public ViveServerAvatarService serverAvatarService;
        public ViveDownloadService downloadService;
        public string email;
        public string password;

        /// <summary>
        /// Level of detail passed to GenerateAvatar once the current avatar's data arrives.
        /// </summary>
        public AvatarGenerateLod generateLod = AvatarGenerateLod.Lod1;

        /// <summary>
        /// Replaced in OnLoggedIn even when login gave no token; every key handler reads its
        /// AccessToken.
        /// </summary>
        private AccountProfile accountProfile = new AccountProfile();

        /// <summary>
        /// Init runs before DoLogin so the manager is ready before the login callback chain calls
        /// GetAvatarList and DownloadAvatarData on it.
        /// </summary>
        private void Start()
        {
            avatarDataManager.Init(serverAvatarService, downloadService);
            loginHandler.DoLogin(email, password, OnLoggedIn);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                // Without a token this returns from Update altogether, so no later key is checked
                // that frame.
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                avatarDataManager.UploadCurrentAvatarData(accountProfile.AccessToken, () =>
                {
                    Debug.LogError("===UploadCurrentAvatarData Success.");
                }, msg =>
                {
                    Debug.LogError("===UploadCurrentAvatarData Failed: " + msg);
                });
            }

            if (Input.GetKeyDown(KeyCode.B))
            {
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                avatarDataManager.UploadCurrentAvatarAsActivated(accountProfile.AccessToken, () =>
                {
                    Debug.LogError("===UploadCurrentActivatedAvatarById Success.");
                }, msg =>
                {
                    Debug.LogError("===UploadCurrentActivatedAvatarById Failed: " + msg);
                });
            }

            if (Input.GetKeyDown(KeyCode.C))
            {
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                // Uses CurrentAvatarData's id, so CurrentAvatarData must be set before pressing C;
                // key E relies on it in the same way.
                avatarDataManager.DownloadAvatarSnapshot(accountProfile.AccessToken,
                    avatarDataManager.CurrentAvatarData.Id.Value, texture =>
                    {
                        Debug.LogError("===DownloadAvatarSnapshot Success.");
                        var pngData = texture.EncodeToPNG();
                        // A relative path, so the file lands in the process's working directory; E
                        // writes _HeadIcon.png the same way.
                        File.WriteAllBytes("_Snapshot.png", pngData);
                    }, dataString =>
                    {
                        Debug.LogError("===DownloadAvatarSnapshot Failed: " + dataString);
                    });
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                loginHandler.RegisterDeviceAsync(accountProfile.AccessToken);
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                avatarDataManager.DownloadAvatarHeadIcon(accountProfile.AccessToken,
                    avatarDataManager.CurrentAvatarData.Id.Value, texture =>
                    {
                        Debug.LogError("===DownloadAvatarHeadIcon Success.");
                        var pngData = texture.EncodeToPNG();
                        File.WriteAllBytes("_HeadIcon.png", pngData);
                    }, dataString =>
                    {
                        Debug.LogError("===DownloadAvatarHeadIcon Failed: " + dataString);
                    });
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                if (string.IsNullOrEmpty(accountProfile.AccessToken))
                {
                    Debug.LogError("Login Failed");
                    return;
                }

                // Builds a new VRM entry with id -1 and an empty detail record. The file upload is
                // tied to the vrAvatarData returned on success, not to this object.
                var detailData = new VRAvatarIndexWithModelData(-1, "");
                detailData.ConstructAvatarData(AvatarType.Vrm);

                var dataEntity = new VRAvatarData(
                    -1L,
                    null,
                    null,
                    AvatarType.Vrm,
                    detailData,
                    0L);

                avatarDataManager.UploadAvatarCustomData(accountProfile.AccessToken, dataEntity,
                    vrAvatarData =>
                    {
                        Debug.LogError("===UploadAvatarCustomData Success. Avatar ID: " + vrAvatarData.Id.Value);

                        // Points to a VRM folder beside the folder that holds
                        // Application.dataPath, which in the Editor is the project root. If the
                        // file is missing, ReadAllBytes throws inside this callback.
                        string vrmFilePath = Directory.GetParent(Application.dataPath) + "/VRM/ViveSyncAvatar.vrm";

                        Debug.LogError(vrmFilePath);

                        var avatarData = File.ReadAllBytes(vrmFilePath);

                        avatarDataManager.UploadAvatarVRMData(accountProfile.AccessToken, vrmFilePath, vrAvatarData,

                            avatarData, fullData =>
                            {
                                Debug.LogError("===UploadAvatarVRMData Success. Avatar ID: " + fullData.Id.Value);
                            },
                            dataString =>
                            {
                                Debug.LogError("===UploadAvatarVRMData Failed: " + dataString);
                            });
                    }, OnUploadAvatarCustomDataFailed);
            }

            // Local function used as the failure callback of the first upload step only; the file
            // upload step has its own inline handler.
            void OnUploadAvatarCustomDataFailed(string dataString)
            {
                Debug.LogError("===UploadAvatarCustomData Failed: " + dataString);
            }
        }

        /// <summary>
        /// The profile is stored before the token check, so a failed login still replaces the
        /// previous profile.
        /// </summary>
        private void OnLoggedIn(AccountProfile accountProfile)
        {
            this.accountProfile = accountProfile;

            if (string.IsNullOrEmpty(accountProfile.AccessToken))
            {
                Debug.LogError("Login Failed");
                return;
            }

            avatarDataManager.GetAvatarList(
                accountProfile.AccessToken,
                OnAvatarListLoaded, false, false);
        }

        /// <summary>
        /// Only a Success status continues the chain; any other status ends it silently, with
        /// nothing logged.
        /// </summary>
        private void OnAvatarListLoaded(AvatarDataManager.RequestStatus status, string msg)
        {
            if (status == AvatarDataManager.RequestStatus.Success)
            {
                avatarDataManager.DownloadAvatarData(
                accountProfile.AccessToken,
                avatarDataManager.CurrentAvatarData.Id.Value,
                (avatarDataStatus, avatarData, mmsg) =>
                {
                    if (avatarDataStatus == AvatarDataManager.RequestStatus.Success)
                    {
                        AvatarCreatorManager.Instance.Generator.GenerateAvatar(avatarData, generateLod, null, null,
                            AvatarControlType.NoVrControl);
                    }
                }, true);
            }
        }
    }
}
