using UnityEngine;
using VRMeeting.ScreenCapture;

namespace VRMeeting.Events.ScreenCapture
{
    /// <summary>
    /// A screen capture taken; NoteDevice turns it into a PNG note.
    /// </summary>
    public class ScreenCaptureEvent
    {
        public RenderTexture renderTexture;
        public ScreenCaptureMode screenCaptureMode;

        public ScreenCaptureEvent(RenderTexture renderTexture, ScreenCaptureMode screenCaptureMode)
        {
            this.renderTexture = renderTexture;
            this.screenCaptureMode = screenCaptureMode;
        }
    }

    /// <summary>
    /// A captured note to save: its PNG bytes, size, visibility and pose.
    /// </summary>
    public class ScreenCaptureNoteSaveEvent
    {
        public byte[] pngData;
        public int width;
        public int height;
        public bool isPublic;
        public Vector3 position;
        public Quaternion rotation;

        public ScreenCaptureNoteSaveEvent(byte[] pngData, int width, int height, bool isPublic, Vector3 position, Quaternion rotation)
        {
            this.pngData = pngData;
            this.width = width;
            this.height = height;
            this.isPublic = isPublic;
            this.position = position;
            this.rotation = rotation;
        }
    }
}
