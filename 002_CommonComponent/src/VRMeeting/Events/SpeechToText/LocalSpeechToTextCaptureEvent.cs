/*
 * An event with no fields; only its type carries meaning.
 */
namespace VRMeeting.Events.SpeechToText
{
    public class LocalSpeechToTextCaptureEvent
    {
    }
}
