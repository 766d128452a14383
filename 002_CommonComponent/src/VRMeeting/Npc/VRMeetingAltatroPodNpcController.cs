/*
 * Drives a pod-style NPC from its audio. Received clips play through an NpcAudioSourceController,
 * and a voice-sent event sets a thinking state that the animator shows until playback begins. Each
 * LateUpdate takes the loudest spectrum bin, scales it by maxVolume and averages it over the last
 * 15 frames. The average blends the speaking visual's material color from c1 toward c2. Update
 * advances the audio controller and then sets the Answer and Think animator flags from playback
 * and the thinking state.
 */
using UnityEngine;
using System.Collections.Generic;
using VRAvatar.Npc;
using CommonComponent;
using VRMeeting.Npc.Event;
using VRMeeting.Assistant;

namespace VRMeeting.Npc
{
    public class VRMeetingAltatroPodNpcController : MonoBehaviour
    {
        private static readonly string TAG = "VRMeetingAltatroPodNpcController";

        private Animator npcAnimator = null;

        private AudioSource npcAudioSource = null;
        private NpcAudioSourceController npcAudioSourceController = null;

        /// <summary>
        /// GetSpectrumData needs a power-of-two sample count; 256 bins are read each frame.
        /// </summary>
        private float[] spectrumSamples = new float[256];
        /// <summary>
        /// Holds at most the last 15 normalized peaks; sumSmoothVolume is kept equal to their
        /// total, so the average is computed without re-summing.
        /// </summary>
        private List<float> smoothVolume = new List<float>();

        //自訂SerializeField
        [SerializeField] private Color c1 = new Color(0.5647059f, 0.9098039f, 1f, 0.23529412f);
        [SerializeField] private Color c2 = new Color(1f, 0.38039216f, 0.38039216f, 0.7058824f);
        /// <summary>
        /// Peak level mapped to full color; louder peaks are clamped to 1.
        /// </summary>
        [SerializeField] private float maxVolume = 0.2f;
        //引用
        [SerializeField] private MeshRenderer speakVisualRenderer = null;

        private bool isThinking = false;

        private float sumSmoothVolume = 0;

      
        private void Awake()
        {
            npcAnimator = gameObject.GetComponent<Animator>();
            
            npcAudioSource = gameObject.GetComponent<AudioSource>();
            // The controller wraps the AudioSource found on this object and is advanced each frame
            // from Update.
            npcAudioSourceController = new NpcAudioSourceController(npcAudioSource);
        }

        private void OnEnable()
        {
            EventBus.StartListeningEvent<NpcReceiveAudioClipEvent>(OnAudioClipReceived);
            EventBus.StartListeningEvent<VoiceSentToServerEvent>(OnUserVoiceSentToServer);
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<NpcReceiveAudioClipEvent>(OnAudioClipReceived);
            EventBus.StopListeningEvent<VoiceSentToServerEvent>(OnUserVoiceSentToServer);
        }

        private void Update()
        {
            npcAudioSourceController?.UpdateController();
            UpdateAnimation();
        }

        private void LateUpdate()
        {
            // 取得聲音數據
            npcAudioSource.GetSpectrumData(spectrumSamples, 0, FFTWindow.Rectangular);
            float value = 0;

            for (int i = 0; i < spectrumSamples.Length; ++i)
            {
                value = Mathf.Max(value, spectrumSamples[i]);
            }
            
            // Example: a peak of 0.1 with maxVolume 0.2 gives 0.5; a peak of 0.3 gives 1.5, which
            // is clamped to 1.
            value = Mathf.Min(value / maxVolume, 1);
            smoothVolume.Add(value);
            sumSmoothVolume += value;
            // Once a sixteenth value is added, the oldest is taken off both the sum and the list,
            // so the window stays at 15 frames.
            if (smoothVolume.Count > 15)
            {
                sumSmoothVolume -= smoothVolume[0];
                smoothVolume.RemoveAt(0);
            }
            
            float percent = sumSmoothVolume / smoothVolume.Count;
            // Example: an average of 0.5 gives a color halfway between c1 and c2; silence over the
            // whole window gives c1.
            speakVisualRenderer.material.SetColor("_Color", c1 * (1 - percent) + c2 * (percent));
        }

        private void UpdateAnimation()
        {
            if (npcAudioSource.isPlaying)
            {
                // Playback clears the thinking state, so Think turns off in the same frame that
                // Answer turns on.
                isThinking = false;
                npcAnimator.SetBool("Answer", true);
            }
            else
            {
                npcAnimator.SetBool("Answer", false);
            }

            if (isThinking)
            {
                npcAnimator.SetBool("Think", true);
            }
            else
            {
                npcAnimator.SetBool("Think", false);
            }
        }

        private void OnAudioClipReceived(NpcReceiveAudioClipEvent theEvent)
        {
            Debug.Log("[" + TAG + "::OnAudioClipReceived]");
            npcAudioSourceController?.PlayAudioClip(theEvent.audioClip);
            isThinking = false;
        }

        private void OnUserVoiceSentToServer(VoiceSentToServerEvent theEvent)
        {
            Debug.Log("[" + TAG + "::OnUserVoiceSentToServer]");
            // Think stays on until a clip arrives or the audio source starts playing.
            isThinking = true;
        }
    }
}
