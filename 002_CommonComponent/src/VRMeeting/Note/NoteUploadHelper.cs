/*
 * Listens for saved screen-capture notes while the component is enabled and sends each one's PNG
 * bytes, width, height and visibility to the meeting web service's note upload. The outcome is
 * only logged, so nothing here reacts to a failed upload.
 */
using CommonComponent;
using UnityEngine;
using VRMeeting.Events.ScreenCapture;

namespace VRMeeting.Note
{
    /// <summary>
    /// Uploads each saved screen-capture note to the meeting web service.
    /// </summary>
    public class NoteUploadHelper : MonoBehaviour
    {
        void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled or destroyed helper no longer
            // gets save events.
            EventBus.StartListeningEvent<ScreenCaptureNoteSaveEvent>(OnScreenCaptureNoteSave);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<ScreenCaptureNoteSaveEvent>(OnScreenCaptureNoteSave);
        }

        private void OnScreenCaptureNoteSave(ScreenCaptureNoteSaveEvent inData)
        {
            Debug.Log("[NoteUploadHelper::OnScreenCaptureNoteSave] " + inData.pngData.Length + " bytes");
            // A new service helper is made per upload; a failure is logged and the note is not
            // sent again.
            new VrMeetingWebServiceHelper().UploadNote(inData.pngData, inData.width, inData.height, inData.isPublic,
                () => Debug.Log("[NoteUploadHelper::OnScreenCaptureNoteSave] Uploaded"),
                error => Debug.LogError("[NoteUploadHelper::OnScreenCaptureNoteSave] Upload failed: " + error));
        }
    }
}
