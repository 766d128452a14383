using UnityEngine;

namespace VRMeeting.Npc
{
    /// <summary>
    /// Opens the NPC's mouth blendshape with the loudness of the clip its AudioSource plays.
    /// </summary>
    public class VRMeetingNpcBlendshapeFollowController : MonoBehaviour
    {
        private static readonly int MouthBlendShapeIndex = 0;
        /// <summary>
        /// A spectrum peak at MaxVolume or above opens the mouth fully (weight 100).
        /// </summary>
        private static readonly float MaxVolume = 0.2f;

        private AudioSource npcAudioSource;
        private SkinnedMeshRenderer faceRenderer;
        private float[] spectrumSamples = new float[256];

        private void Awake()
        {
            npcAudioSource = GetComponent<AudioSource>();
            faceRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        private void LateUpdate()
        {
            npcAudioSource.GetSpectrumData(spectrumSamples, 0, FFTWindow.Rectangular);
            float value = 0;
            for (int i = 0; i < spectrumSamples.Length; ++i)
            {
                value = Mathf.Max(value, spectrumSamples[i]);
            }
            faceRenderer.SetBlendShapeWeight(MouthBlendShapeIndex, Mathf.Min(value / MaxVolume, 1) * 100);
        }
    }
}
