using CommonComponent;

namespace VRMeeting.Users
{
    /// <summary>
    /// A user in the room; Profile is the player's network information.
    /// </summary>
    public class User
    {
        public PlayerInfo Profile { get; }

        public User(PlayerInfo profile)
        {
            Profile = profile;
        }
    }
}
