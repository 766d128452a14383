/*
 * Wraps the avatar service's REST endpoints in callback methods and tracks which avatar record is
 * current. Init must hand in the server client and download service before any request is made.
 * Each method builds a request with ViveServerAvatarService.Create and sends it through that
 * client's Send coroutine. It converts the answer with ReadAvatar or ToTexture before calling back
 * with success or failure. CurrentAvatarData is set by GetAvatarList, by DownloadAvatarData when
 * asked and by SetAsActivateAvatar, is cleared when that avatar is deleted, and is the record both
 * upload-current methods send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRAvatar.Networking;

namespace VRAvatar.AvatarData
{
    /// <summary>
    /// Keeps the account's current avatar and asks the avatar service for avatars, model files and
    /// images.
    /// </summary>
    public class AvatarDataManager : MonoBehaviour
    {
        public enum RequestStatus
        {
            Success,
            Failed
        }

        private ViveServerAvatarService service;
        private ViveDownloadService downloadService;

        /// <summary>
        /// The activated avatar, else the newest one.
        /// </summary>
        public VRAvatarData CurrentAvatarData { get; private set; }

        public void Init(ViveServerAvatarService serverAvatarService, ViveDownloadService viveDownloadService)
        {
            service = serverAvatarService;
            downloadService = viveDownloadService;
        }

        /// <summary>
        /// Loads the account's avatars, with their snapshot and head-icon images when asked, and
        /// picks the current one.
        /// </summary>
        public void GetAvatarList(string accessToken, Action<RequestStatus, string> onFinished, bool withSnapshots, bool withHeadIcons)
        {
            // The flags enter the query as C# bool text, for example
            // snapshots=True&headIcons=False.
            service.Send(service.Create("GET", $"/avatars?snapshots={withSnapshots}&headIcons={withHeadIcons}", accessToken), r =>
            {
                JToken answer = JToken.Parse(r.Text());
                // Each element is read like a single record, so its images come back as textures
                // when the service included them.
                var avatars = answer["avatars"].Select(ViveServerAvatarService.ReadAvatar).ToList();
                long? activatedId = (long?)answer["activatedId"];
                // Example: ids 3, 7 and 9 with activatedId 7 pick 7; with no activatedId, or one
                // not in the list, the last entry, 9, is picked.
                CurrentAvatarData = avatars.FirstOrDefault(a => a.Id == activatedId) ?? avatars.LastOrDefault();
                // An empty list leaves CurrentAvatarData null and reports failure.
                if (CurrentAvatarData == null)
                {
                    onFinished(RequestStatus.Failed, "no avatar");
                    return;
                }
                onFinished(RequestStatus.Success, avatars.Count + " avatars");
            }, msg => onFinished(RequestStatus.Failed, msg));
        }

        /// <summary>
        /// Downloads the avatar's record and its model file (decrypted into ModelData.ModelBytes).
        /// </summary>
        public void DownloadAvatarData(string accessToken, long avatarId, Action<RequestStatus, VRAvatarData, string> onFinished, bool setAsCurrent)
        {
            service.Send(service.Create("GET", "/avatars/" + avatarId, accessToken), r =>
            {
                // A failed record request passes null to onFinished, while a failed model download
                // still hands back the record that was read.
                VRAvatarData data = ViveServerAvatarService.ReadAvatar(r);
                // The model file is fetched only after the record gives its URL, and the download
                // service decrypts it before this callback runs.
                downloadService.DownloadFile(data.ModelData.ModelUrl, accessToken, bytes =>
                {
                    data.ModelData.ModelBytes = bytes;
                    // CurrentAvatarData changes only once the model bytes are in, so a failed
                    // download leaves it as it was.
                    if (setAsCurrent)
                    {
                        CurrentAvatarData = data;
                    }
                    onFinished(RequestStatus.Success, data, "");
                }, msg => onFinished(RequestStatus.Failed, data, msg));
            }, msg => onFinished(RequestStatus.Failed, null, msg));
        }

        public void UploadCurrentAvatarData(string accessToken, Action onSuccess, Action<string> onFailed)
        {
            UploadCurrentAvatar(accessToken, "", onSuccess, onFailed);
        }

        public void UploadCurrentAvatarAsActivated(string accessToken, Action onSuccess, Action<string> onFailed)
        {
            UploadCurrentAvatar(accessToken, "?activate=true", onSuccess, onFailed);
        }

        private void UploadCurrentAvatar(string accessToken, string query, Action onSuccess, Action<string> onFailed)
        {
            // CurrentAvatarData must be set; ModelBytes is left out because it is marked
            // JsonIgnore, while the images are added as base64.
            byte[] json = ViveServerAvatarService.ToJson(CurrentAvatarData);
            // The caller's query follows the id, for example /avatars/7?activate=true.
            service.Send(service.Create("PUT", "/avatars/" + CurrentAvatarData.Id + query, accessToken, json), r => onSuccess(), onFailed);
        }

        public void DownloadAvatarSnapshot(string accessToken, long avatarId, Action<Texture2D> onSuccess, Action<string> onFailed)
        {
            DownloadImage(accessToken, avatarId + "/snapshot", onSuccess, onFailed);
        }

        public void DownloadAvatarHeadIcon(string accessToken, long avatarId, Action<Texture2D> onSuccess, Action<string> onFailed)
        {
            DownloadImage(accessToken, avatarId + "/headicon", onSuccess, onFailed);
        }

        private void DownloadImage(string accessToken, string path, Action<Texture2D> onSuccess, Action<string> onFailed)
        {
            // These answers are raw image bytes, not the base64 text that records carry.
            service.Send(service.Create("GET", "/avatars/" + path, accessToken),
                r => onSuccess(ViveServerAvatarService.ToTexture(r.downloadHandler.data)), onFailed);
        }

        /// <summary>
        /// Creates the avatar's record; onSuccess gets it with the id the service gave it.
        /// </summary>
        public void UploadAvatarCustomData(string accessToken, VRAvatarData data, Action<VRAvatarData> onSuccess, Action<string> onFailed)
        {
            // The id comes from the service's answer, so this must run before UploadAvatarVRMData,
            // whose path is built from data.Id.
            service.Send(service.Create("POST", "/avatars", accessToken, ViveServerAvatarService.ToJson(data)),
                r => onSuccess(ViveServerAvatarService.ReadAvatar(r)), onFailed);
        }

        /// <summary>
        /// Uploads the avatar's VRM file encrypted, its IV in the header the download reads back.
        /// </summary>
        public void UploadAvatarVRMData(string accessToken, string filePath, VRAvatarData data, byte[] vrmData, Action<VRAvatarData> onSuccess, Action<string> onFailed)
        {
            // A null result means encryption failed; no request is sent and onFailed is called at
            // once.
            byte[] encrypted = AvatarEncryptUtility.AESGCM_Encrypt(vrmData, out string iv);
            if (encrypted == null)
            {
                onFailed("[AvatarDataManager::UploadAvatarVRMData] encryption failed");
                return;
            }
            // Only the file name is sent, escaped: a path ending in "My Avatar.vrm" gives
            // fileName=My%20Avatar.vrm.
            string path = $"/avatars/{data.Id}/vrm?fileName={Uri.EscapeDataString(Path.GetFileName(filePath))}";
            // The octet-stream type replaces the default JSON type because the body is encrypted
            // binary.
            var request = service.Create("PUT", path, accessToken, encrypted, "application/octet-stream");
            // The IV goes under the same header name that ViveDownloadService reads from its
            // answer in order to decrypt.
            request.SetRequestHeader(AvatarEncryptUtility.ResponseHeader, iv);
            service.Send(request, r => onSuccess(ViveServerAvatarService.ReadAvatar(r)), onFailed);
        }

        public void SetAsActivateAvatar(string accessToken, VRAvatarData data, Action<VRAvatarData> onSuccess, Action<string> onFailed)
        {
            service.Send(service.Create("POST", $"/avatars/{data.Id}/activate", accessToken), r =>
            {
                // The service's answer becomes the current avatar, replacing whatever was current
                // before.
                CurrentAvatarData = ViveServerAvatarService.ReadAvatar(r);
                onSuccess(CurrentAvatarData);
            }, onFailed);
        }

        public void DeleteAvatar(string accessToken, VRAvatarData data, Action<string> onSuccess, Action<string> onFailed)
        {
            service.Send(service.Create("DELETE", "/avatars/" + data.Id, accessToken), r =>
            {
                // Only a deleted current avatar is cleared; deleting any other record keeps the
                // current choice.
                if (CurrentAvatarData != null && CurrentAvatarData.Id == data.Id)
                {
                    CurrentAvatarData = null;
                }
                onSuccess(r.Text());
            }, onFailed);
        }
    }
}
