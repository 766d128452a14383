/*
 * Turns relative avatar-service paths into authorized requests, runs them as coroutines on this
 * component, and converts avatar records between VRAvatarData and JSON. Records carry their images
 * as base64 PNG strings under snapshot and headIcon in both directions. The other fields follow
 * the camelCase settings on the way out.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using VRAvatar.AvatarData;

namespace VRAvatar.Networking
{
    /// <summary>
    /// Client of the avatar service: avatar records, their model files and images.
    /// </summary>
    public class ViveServerAvatarService : MonoBehaviour
    {
        [SerializeField] private string serverUrl;

        /// <summary>
        /// A request to the avatar service; path is relative to its address.
        /// </summary>
        internal UnityWebRequest Create(string method, string path, string accessToken, byte[] body = null, string contentType = "application/json")
        {
            return WebRequestUtility.Create(method, serverUrl + path, accessToken, body, contentType);
        }

        internal void Send(UnityWebRequest request, Action<UnityWebRequest> onSuccess, Action<string> onFailed)
        {
            // The coroutine runs on this component, so it needs an active GameObject for requests
            // to start.
            StartCoroutine(WebRequestUtility.Send(request, "ViveServerAvatarService::Send", onSuccess, onFailed));
        }

        /// <summary>
        /// The record as the service takes it; its images travel as base64 PNG.
        /// </summary>
        internal static byte[] ToJson(VRAvatarData data)
        {
            // Properties marked JsonIgnore, the two images and ModelBytes, are left out here, and
            // an unset Id is written as null.
            JObject json = JObject.FromObject(data, JsonSerializer.Create(WebRequestUtility.JsonOptions));
            if (data.Snapshot != null)
            {
                json["snapshot"] = Convert.ToBase64String(data.Snapshot.EncodeToPNG());
            }
            if (data.HeadIcon != null)
            {
                json["headIcon"] = Convert.ToBase64String(data.HeadIcon.EncodeToPNG());
            }
            return Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        }

        internal static VRAvatarData ReadAvatar(JToken json)
        {
            // ToObject uses Newtonsoft's default settings, whose case-insensitive matching reads
            // the camelCase keys into the properties.
            var data = json.ToObject<VRAvatarData>();
            data.Snapshot = ToTexture((string)json["snapshot"]);
            data.HeadIcon = ToTexture((string)json["headIcon"]);
            return data;
        }

        internal static VRAvatarData ReadAvatar(UnityWebRequest request)
        {
            return ReadAvatar(JToken.Parse(request.Text()));
        }

        internal static Texture2D ToTexture(string base64Png)
        {
            // A null string, such as a missing image field, gives a null texture rather than an
            // empty one.
            return base64Png == null ? null : ToTexture(Convert.FromBase64String(base64Png));
        }

        internal static Texture2D ToTexture(byte[] png)
        {
            // The 2x2 size is only a start; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(png);
            return texture;
        }
    }
}
