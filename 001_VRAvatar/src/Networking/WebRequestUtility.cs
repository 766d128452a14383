/*
 * Shared request plumbing for the avatar clients. Create builds a UnityWebRequest with a buffered
 * download, an optional raw body and a bearer token. Send is a coroutine that waits for the
 * request and then calls exactly one of its two callbacks.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Networking;

namespace VRAvatar.Networking
{
    /// <summary>
    /// Builds and sends the requests of the avatar clients.
    /// </summary>
    internal static class WebRequestUtility
    {
        /// <summary>
        /// CamelCase naming turns properties such as ModelUrl into modelUrl in everything
        /// serialized with these settings.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonOptions = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        internal static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, JsonOptions));
        }

        internal static UnityWebRequest Create(string method, string url, string accessToken, byte[] body = null, string contentType = "application/json")
        {
            // Without a body no upload handler is attached, as for the GET and DELETE requests.
            var request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(),
                body == null ? null : new UploadHandlerRaw(body) { contentType = contentType });
            // A null or empty token sends no Authorization header, as happens for the login
            // request.
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.SetRequestHeader("Authorization", "Bearer " + accessToken);
            }
            return request;
        }

        /// <summary>
        /// Sends the request; a failed one hands its error and answer to onFailed.
        /// </summary>
        internal static IEnumerator Send(UnityWebRequest request, string tag, Action<UnityWebRequest> onSuccess, Action<string> onFailed)
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                // The message joins the error with the answer body so that the service's own
                // explanation reaches onFailed.
                string message = request.error + " " + request.Text();
                Debug.LogWarning($"[{tag}] {request.method} {request.url} failed: {message}");
                onFailed(message);
                yield break;
            }
            onSuccess(request);
        }
    }
}
