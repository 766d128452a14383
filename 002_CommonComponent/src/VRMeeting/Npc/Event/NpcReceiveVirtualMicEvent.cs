/*
 * Event carrying a virtual microphone clip, played by VRMeetingNpcController through its avatar.
 */
using UnityEngine;

namespace VRMeeting.Npc.Event
{
    public class  NpcReceiveVirtualMicEvent
    {
        public AudioClip audioClip;

        public NpcReceiveVirtualMicEvent(AudioClip audioClip)
        {
            this.audioClip = audioClip;
        }
    }
}
