/*
 * Talks to the account service. DoLogin posts the credentials and hands an AccountProfile to its
 * callback on success and on failure alike. RegisterDeviceAsync posts this machine's name and
 * platform and only logs the outcome.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace VRAvatar.Networking
{
    /// <summary>
    /// The signed-in account; AccessToken is empty when the sign-in failed.
    /// </summary>
    public class AccountProfile
    {
        /// <summary>
        /// Defaults to empty so that the profile of a failed sign-in can be told apart by its
        /// token.
        /// </summary>
        public string AccessToken { get; set; } = "";
    }

    /// <summary>
    /// Signs in to the account service and registers this device there.
    /// </summary>
    public class LoginHandler : MonoBehaviour
    {
        [SerializeField] private string serverUrl;

        public void DoLogin(string email, string password, Action<AccountProfile> onLoggedIn)
        {
            // The sign-in itself carries no token, so no Authorization header is set.
            var request = WebRequestUtility.Create("POST", serverUrl + "/account/login", null, WebRequestUtility.Json(new { email, password }));
            // On failure the error message is dropped and the callback gets a fresh profile with
            // an empty token, so callers must check AccessToken.
            StartCoroutine(WebRequestUtility.Send(request, "LoginHandler::DoLogin",
                r => onLoggedIn(JsonConvert.DeserializeObject<AccountProfile>(r.Text())),
                msg => onLoggedIn(new AccountProfile())));
        }

        public async void RegisterDeviceAsync(string accessToken)
        {
            var device = new { deviceName = Environment.MachineName, platform = Application.platform.ToString() };
            var request = WebRequestUtility.Create("POST", serverUrl + "/account/devices", accessToken, WebRequestUtility.Json(device));
            var operation = request.SendWebRequest();
            // Polls without a coroutine; each Task.Yield hands control back before the next check,
            // and the caller gets no result back.
            while (!operation.isDone)
            {
                await Task.Yield();
            }
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("[LoginHandler::RegisterDeviceAsync] device registered: " + request.Text());
            }
            else
            {
                Debug.LogError("[LoginHandler::RegisterDeviceAsync] failed: " + request.error);
            }
        }
    }
}
