/*
 * Wraps each meeting web service endpoint as a call that builds its request through Send, which
 * takes the address and token from VRMeetingUserLoginManager. The request runs as a coroutine on
 * that manager. Where a response type is expected, the success text is parsed from JSON; any error
 * string goes to onFailure.
 */
using System;
using Newtonsoft.Json;
using VRAvatar.Networking;

namespace VRMeeting
{
    /// <summary>
    /// Response body of GET /storage, filled by Json.NET by property name.
    /// </summary>
    public class GetUploadedSizeResponseData
    {
        public long UploadedSize { get; set; }
        public long SizeLimit { get; set; }
    }

    /// <summary>
    /// Client of the meeting web service, on behalf of the user VRMeetingUserLoginManager signed in.
    /// </summary>
    public class VrMeetingWebServiceHelper
    {
        public void GetUploadedSize(Action<GetUploadedSizeResponseData> onSuccess, Action<string> onFailure)
        {
            Send("GET", "/storage", null, text => onSuccess(JsonConvert.DeserializeObject<GetUploadedSizeResponseData>(text)), onFailure);
        }

        public void UploadNote(byte[] pngData, int width, int height, bool isPublic, Action onSuccess, Action<string> onFailure)
        {
            // The query is built by concatenation, and a bool prints as True or False. For
            // example, 1920, 1080, true gives /notes?width=1920&height=1080&isPublic=True. The PNG
            // bytes go as the body with content type image/png.
            Send("POST", "/notes?width=" + width + "&height=" + height + "&isPublic=" + isPublic, pngData, text => onSuccess(), onFailure, "image/png");
        }

        public void GetPersonalData(Action<CurrentData> onSuccess, Action<string> onFailure)
        {
            Send("GET", "/personal-data", null, text => onSuccess(JsonConvert.DeserializeObject<CurrentData>(text)), onFailure);
        }

        public void SavePersonalData(CurrentData data, Action onSuccess, Action<string> onFailure)
        {
            // The body is CurrentData serialized to JSON, and the response text is ignored.
            Send("PUT", "/personal-data", WebRequestUtility.Json(data), text => onSuccess(), onFailure);
        }

        public void Logout(Action onSuccess, Action<string> onFailure)
        {
            // Sends an empty body and ignores the response text.
            Send("POST", "/logout", new byte[0], text => onSuccess(), onFailure);
        }

        /// <summary>
        /// Sends the request with the signed-in user's token, on the login manager's coroutines.
        /// </summary>
        private void Send(string method, string path, byte[] body, Action<string> onSuccess, Action<string> onFailure, string contentType = "application/json")
        {
            // Needs a VRMeetingUserLoginManager in the scene. Before sign-in or after logout,
            // AccessToken is an empty string.
            VRMeetingUserLoginManager login = VRMeetingUserLoginManager.instance;
            var request = WebRequestUtility.Create(method, login.WebServiceUrl + path, login.AccessToken, body, contentType);
            // Because the coroutine runs on the login manager, the request stops if that object is
            // disabled or destroyed, and this helper need not be kept alive.
            login.StartCoroutine(WebRequestUtility.Send(request, "VrMeetingWebServiceHelper::Send", r => onSuccess(r.Text()), onFailure));
        }
    }
}
