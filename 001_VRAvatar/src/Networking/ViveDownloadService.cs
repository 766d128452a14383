/*
 * Fetches an encrypted model file with the access token, then passes the body and the IV from the
 * response header to AvatarEncryptUtility, whose callback receives the plain bytes or null.
 */
using System;
using UnityEngine;

namespace VRAvatar.Networking
{
    /// <summary>
    /// Downloads avatar model files and decrypts them with the IV their answer carries.
    /// </summary>
    public class ViveDownloadService : MonoBehaviour
    {
        public void DownloadFile(string url, string accessToken, Action<byte[]> onDownloaded, Action<string> onFailed)
        {
            StartCoroutine(WebRequestUtility.Send(WebRequestUtility.Create("GET", url, accessToken), "ViveDownloadService::DownloadFile",
                r => AvatarEncryptUtility.AsyncDecryptBinaryData(r.downloadHandler.data,
                    r.GetResponseHeader(AvatarEncryptUtility.ResponseHeader), data =>
                    {
                        // A null result is turned into a failure, so onDownloaded only receives
                        // decrypted bytes.
                        if (data == null)
                        {
                            Debug.LogError("[ViveDownloadService::DownloadFile] could not decrypt " + url);
                            onFailed("decryption failed");
                            return;
                        }
                        onDownloaded(data);
                    }),
                onFailed));
        }
    }
}
