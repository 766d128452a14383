/*
 * An event with no fields; raising it is the whole request.
 */
namespace VRMeeting.Events.RoomDataEvents
{
    public class RequestRoomDataEvent
    {
    }
}
