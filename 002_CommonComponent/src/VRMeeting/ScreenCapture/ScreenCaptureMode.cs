/*
 * The two modes a screen capture can be taken in.
 */
namespace VRMeeting.ScreenCapture
{
    public enum ScreenCaptureMode
    {
        NormalMode,
        SelfieMode
    }
}
