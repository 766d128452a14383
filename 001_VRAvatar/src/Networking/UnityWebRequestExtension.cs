/*
 * Extension that returns a request's downloaded text, or an empty string when the request has no
 * download handler.
 */
using UnityEngine.Networking;

namespace VRAvatar.Networking
{
    public static class UnityWebRequestExtension
    {
        public static string Text(this UnityWebRequest request)
        {
            if (request.downloadHandler != null)
            {
                return request.downloadHandler.text;
            }
            else
            {
                return "";
            }
        }
    }
}
