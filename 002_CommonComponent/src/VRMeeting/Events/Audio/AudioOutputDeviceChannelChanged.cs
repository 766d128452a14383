namespace VRMeeting.Events.Audio
{
    /// <summary>
    /// Raised when the default output device's channel count changes; -1 means no device or a
    /// failed read.
    /// </summary>
    public class AudioOutputDeviceChannelChanged
    {
        public readonly int ChannelCount;

        public AudioOutputDeviceChannelChanged(int channelCount)
        {
            ChannelCount = channelCount;
        }
    }
}
