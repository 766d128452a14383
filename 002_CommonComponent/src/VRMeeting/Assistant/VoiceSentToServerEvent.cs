namespace VRMeeting.Assistant
{
    /// <summary>
    /// Raised once the user's voice has been sent to the assistant server.
    /// </summary>
    public class VoiceSentToServerEvent
    {
    }
}
