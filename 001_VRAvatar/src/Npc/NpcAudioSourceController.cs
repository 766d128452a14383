using System.Collections.Generic;
using UnityEngine;

namespace VRAvatar.Npc
{
    /// <summary>
    /// Plays an NPC's clips one after another on its AudioSource: a clip received while another
    /// plays waits for it to end.
    /// </summary>
    public class NpcAudioSourceController
    {
        private readonly AudioSource audioSource;
        private readonly Queue<AudioClip> pendingClips = new Queue<AudioClip>();

        public NpcAudioSourceController(AudioSource audioSource)
        {
            this.audioSource = audioSource;
        }

        public void PlayAudioClip(AudioClip clip)
        {
            pendingClips.Enqueue(clip);
            UpdateController();
        }

        /// <summary>
        /// Stops the clip playing and drops the waiting ones.
        /// </summary>
        public void StopAudioClip()
        {
            pendingClips.Clear();
            audioSource.Stop();
        }

        /// <summary>
        /// Called each frame: starts the next waiting clip once the source is free.
        /// </summary>
        public void UpdateController()
        {
            if (audioSource.isPlaying || pendingClips.Count == 0)
            {
                return;
            }
            audioSource.clip = pendingClips.Dequeue();
            audioSource.Play();
        }
    }
}
