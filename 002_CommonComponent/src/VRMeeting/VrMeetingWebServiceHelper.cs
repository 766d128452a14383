using System;
using Newtonsoft.Json;
using UnityEngine;

namespace VRMeeting
{
    public class GetUploadedSizeResponseData
    {
        public long UploadedSize;
        public long SizeLimit;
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
            Send("POST", "/notes?width=" + width + "&height=" + height + "&isPublic=" + isPublic, pngData, text => onSuccess(), onFailure);
        }

        public void GetPersonalData(Action<CurrentData> onSuccess, Action<string> onFailure)
        {
            Send("GET", "/personal-data", null, text => onSuccess(JsonConvert.DeserializeObject<CurrentData>(text)), onFailure);
        }

        public void SavePersonalData(CurrentData data, Action onSuccess, Action<string> onFailure)
        {
            Send("PUT", "/personal-data", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)), text => onSuccess(), onFailure);
        }

        public void Logout(Action onSuccess, Action<string> onFailure)
        {
            Send("POST", "/logout", new byte[0], text => onSuccess(), onFailure);
        }

        private void Send(string method, string path, byte[] body, Action<string> onSuccess, Action<string> onFailure)
        {
            // MILESTONE: the HTTP part comes with UnityWebRequest.
            Debug.LogError("[VrMeetingWebServiceHelper::Send] " + method + " " + path + ": not connected");
            onFailure("not connected");
        }
    }
}
