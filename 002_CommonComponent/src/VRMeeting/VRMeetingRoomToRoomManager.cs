using CommonComponent;

namespace VRMeeting
{
    /// <summary>
    /// A move from a personal office straight to another room, and the user's own office to come
    /// back to.
    /// </summary>
    public class VRMeetingRoomToRoomManager : ManagerComponent<VRMeetingRoomToRoomManager>
    {
        public bool IsRoomToRoom { get; set; }
        public FileRoomData NextFileRoomData { get; set; }
        public FileRoomData SelfPersonalOfficeFileRoomData { get; set; }
    }

    /// <summary>
    /// Flags of the app flow shared between scenes.
    /// </summary>
    public static class VRMeetingAppFlowSupportingData
    {
        /// <summary>
        /// The room-to-room move goes straight to another user's personal office.
        /// </summary>
        public static bool IsDirectlyPersonalOffice { get; set; }
    }
}
