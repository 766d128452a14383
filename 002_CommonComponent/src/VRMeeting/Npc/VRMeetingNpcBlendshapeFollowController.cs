using UnityEngine;

namespace VRMeeting.Npc
{
    /// <summary>
    /// Opens the NPC's mouth blendshape with the loudness of the clip its AudioSource plays.
    /// </summary>
    public class VRMeetingNpcBlendshapeFollowController : MonoBehaviour
    {
        [SerializeField] private int mouthBlendShapeIndex = 0;
        /// <summary>
        /// A spectrum peak at maxVolume or above opens the mouth fully (weight 100).
        /// </summary>
        [SerializeField] private float maxVolume = 0.2f;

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
            faceRenderer.SetBlendShapeWeight(mouthBlendShapeIndex, Mathf.Min(value / maxVolume, 1) * 100);
        }
    }
}
