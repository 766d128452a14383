/*
 * Event carrying an audio clip for NPC controllers on the event bus to play.
 */
using UnityEngine;

namespace VRMeeting.Npc.Event
{
    public class  NpcReceiveAudioClipEvent
    {
        public AudioClip audioClip;

        public NpcReceiveAudioClipEvent(AudioClip audioClip)
        {
            this.audioClip = audioClip;
        }
    }
}
