namespace VRMeeting.Users
{
    /// <summary>
    /// A user in the room.
    /// </summary>
    public class User
    {
    }
}
