namespace VRMeeting.Events.Multiplayer
{
    /// <summary>
    /// Another player in the room changed its public notes.
    /// </summary>
    public class VRMeetingMultiplayerPublicNoteEvent
    {
        public string senderPlayerId;

        public VRMeetingMultiplayerPublicNoteEvent(string senderPlayerId)
        {
            this.senderPlayerId = senderPlayerId;
        }
    }
}
