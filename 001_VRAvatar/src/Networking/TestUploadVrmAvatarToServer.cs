/*
 * A component whose public methods set an avatar active, delete it, or upload a VRM file for the
 * logged-in account. Start initializes the data manager and logs in. After login the avatar list
 * is requested, and loginSuccessful turns true once that request answers. SetActiveAvatar and
 * DeleteAvatar act on targetAvatarIdToHandle. UploadVrm first creates a new avatar entry and then
 * sends the file bytes to it. Each method stops with a logged error while no access token is held.
 */
using System.IO;
using UnityEngine;
using VRAvatar.AvatarCreator;
using VRAvatar.AvatarData;

namespace VRAvatar.Networking
{
    public class TestUploadVrmAvatarToServer : MonoBehaviour
    {
        public LoginHandler loginHandler;
        public AvatarDataManager avatarDataManager;
        public ViveServerAvatarService serverAvatarService;
        public ViveDownloadService downloadService;
        public string email;
        public string password;
        /// <summary>
        /// Id used by SetActiveAvatar and DeleteAvatar; if left unchanged, the -1 default is sent
        /// as it is.
        /// </summary>
        public int targetAvatarIdToHandle = -1;

        /// <summary>
        /// Becomes true once the avatar list callback runs, whatever its status, and false after a
        /// login that returns no token.
        /// </summary>
        public bool loginSuccessful { get; private set; } = false;

        private AccountProfile accountProfile = new AccountProfile();

        private void Start()
        {
            avatarDataManager.Init(serverAvatarService, downloadService);
            loginHandler.DoLogin(email, password, OnLoggedIn);
        }

        private void OnLoggedIn(AccountProfile accountProfile)
        {
            this.accountProfile = accountProfile;

            if (string.IsNullOrEmpty(accountProfile.AccessToken))
            {
                Debug.LogError("Login Failed");
                loginSuccessful = false;
                return;
            }

            Debug.LogError("Login successful");

            avatarDataManager.GetAvatarList(
                accountProfile.AccessToken,
                OnAvatarListLoaded, false, false);
        }

        /// <summary>
        /// Ignores status and msg, so a failed list request still sets loginSuccessful.
        /// </summary>
        private void OnAvatarListLoaded(AvatarDataManager.RequestStatus status, string msg)
        {
            loginSuccessful = true;
        }

        public void SetActiveAvatar()
        {
            if (string.IsNullOrEmpty(accountProfile.AccessToken))
            {
                Debug.LogError("Login Failed");
                return;
            }

            Debug.LogError("=== Set active. Avatar ID: " + targetAvatarIdToHandle);
            var detailData = new VRAvatarIndexWithModelData(-1, "");
            detailData.ConstructAvatarData(AvatarType.Vrm);

            // Only the id differs from the entry UploadVrm builds, which uses -1; the detail
            // record is an empty VRM one.
            var dataEntity = new VRAvatarData(
                targetAvatarIdToHandle,
                null,
                null,
                AvatarType.Vrm,
                detailData,
                0L);

            avatarDataManager.SetAsActivateAvatar(accountProfile.AccessToken, dataEntity,
                data =>
                {
                    Debug.LogError("=== Set active avatar " + targetAvatarIdToHandle + " succeed");
                }, msg =>
                {
                    Debug.LogError("=== Set active avatar " + targetAvatarIdToHandle + " failed: " + msg);
                });
        }

        public void DeleteAvatar()
        {
            if (string.IsNullOrEmpty(accountProfile.AccessToken))
            {
                Debug.LogError("Login Failed");
                return;
            }

            Debug.LogError("=== Delete avatar. Avatar ID: " + targetAvatarIdToHandle);
            var detailData = new VRAvatarIndexWithModelData(-1, "");
            detailData.ConstructAvatarData(AvatarType.Vrm);

            var dataEntity = new VRAvatarData(
                targetAvatarIdToHandle,
                null,
                null,
                AvatarType.Vrm,
                detailData,
                0L);

            // Both callbacks receive a message string, and the success callback logs it too.
            avatarDataManager.DeleteAvatar(accountProfile.AccessToken, dataEntity,
                msg =>
                {
                    Debug.LogError("=== Delete avatar " + targetAvatarIdToHandle + " succeed: " + msg);
                }, msg =>
                { Debug.LogError("===Delete avatar " + targetAvatarIdToHandle + "failed: " + msg); }
                );
        }

        /// <summary>
        /// vrmFilePath is read only after UploadAvatarCustomData succeeds, so a bad path surfaces
        /// as an exception inside that success callback.
        /// </summary>
        public void UploadVrm(string vrmFilePath)
        {
            if (string.IsNullOrEmpty(accountProfile.AccessToken))
            {
                Debug.LogError("Login Failed");
                return;
            }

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
                    Debug.LogError("=== UploadAvatarCustomData Success. Avatar ID: " + vrAvatarData.Id.Value);

                    Debug.LogError(vrmFilePath);

                    var avatarData = File.ReadAllBytes(vrmFilePath);

                    // The file is tied to the vrAvatarData returned by the first step, not to the
                    // local dataEntity with id -1.
                    avatarDataManager.UploadAvatarVRMData(accountProfile.AccessToken, vrmFilePath, vrAvatarData,
                        avatarData, fullData =>
                        {
                            Debug.LogError("=== UploadAvatarVRMData Success. Avatar ID: " + fullData.Id.Value);
                        },
                        dataString =>
                        {
                            Debug.LogError("=== UploadAvatarVRMData Failed: " + dataString);
                        });
                }, OnUploadAvatarCustomDataFailed);
            void OnUploadAvatarCustomDataFailed(string dataString)
            {
                Debug.LogError("=== UploadAvatarCustomData Failed: " + dataString);
            }
        }
    }
}
