/*
 * Drives an NPC avatar's speech audio and eye gaze. Initialize must run first, once the object's
 * AvatarBase has its head bone. It copies the inspector settings into the public properties, makes
 * the audio queue, collects the eye bones with their rest rotations, then raises OnInitialized.
 * Update advances the audio queue and LateUpdate re-aims the eyes from their rest pose each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRAvatar.AvatarCreator;

namespace VRAvatar.Npc
{
    public enum EyeTrackingType
    {
        None,
        Auto,
        Manual
    }

    public enum FacialExpressionType
    {
        None,
        BlendShape
    }

    /// <summary>
    /// NPC avatar: plays its clips and turns the eyes of its head bone toward EyeFocusPosition by
    /// EyeFocusWeight each frame.
    /// </summary>
    public class NpcAvatarController : MonoBehaviour
    {
        private static readonly string TAG = "NpcAvatarController";

        [SerializeField] private EyeTrackingType eyeTrackingType = EyeTrackingType.None;
        [SerializeField] private FacialExpressionType facialExpressionType = FacialExpressionType.None;

        private NpcAudioSourceController audioSourceController;
        /// <summary>
        /// Kept parallel with eyeRestRotations: index i of that list holds the rest pose of eye i.
        /// </summary>
        private readonly List<Transform> eyes = new List<Transform>();
        private readonly List<Quaternion> eyeRestRotations = new List<Quaternion>();

        public Action OnInitialized;

        public EyeTrackingType EyeTrackingType { get; private set; }
        public FacialExpressionType FacialExpressionType { get; private set; }
        public Vector3 EyeFocusPosition { get; set; }
        public float EyeFocusWeight { get; set; }

        public void Initialize()
        {
            EyeTrackingType = eyeTrackingType;
            FacialExpressionType = facialExpressionType;

            // An AudioSource is added when the object has none, so playback always has a source.
            var audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
            audioSourceController = new NpcAudioSourceController(audioSource);

            // The eyes are the head bone's children named as eyes (LeftEye, RightEye).
            var headBone = GetComponent<AvatarBase>().HeadBone;
            // Only direct children of the head are checked, not deeper descendants.
            foreach (Transform child in headBone)
            {
                // The match is case-sensitive, so LeftEye matches but left_eye does not.
                if (child.name.Contains("Eye"))
                {
                    eyes.Add(child);
                    eyeRestRotations.Add(child.localRotation);
                }
            }
            Debug.Log("[" + TAG + "::Initialize] eye tracking: " + EyeTrackingType + ", facial expression: " + FacialExpressionType);
            OnInitialized?.Invoke();
        }

        public void PlayAudioClip(AudioClip clip)
        {
            // Initialize must have run first, because the queue is created there.
            audioSourceController.PlayAudioClip(clip);
        }

        public void StopAudioClip()
        {
            audioSourceController.StopAudioClip();
        }

        private void Update()
        {
            // The null check lets frames before Initialize pass without audio.
            audioSourceController?.UpdateController();
        }

        private void LateUpdate()
        {
            // Running in LateUpdate lets the gaze override the animated pose of the eyes.
            for (int i = 0; i < eyes.Count; ++i)
            {
                // Resetting to the rest rotation first keeps the blend from compounding across
                // frames.
                eyes[i].localRotation = eyeRestRotations[i];
                var direction = EyeFocusPosition - eyes[i].position;
                if (EyeFocusWeight > 0 && direction.sqrMagnitude > 0)
                {
                    // The weight blends from rest toward looking at the target: 0 keeps the rest
                    // pose, 0.5 turns halfway, 1 looks straight at it, and Slerp clamps weights
                    // above 1.
                    eyes[i].rotation = Quaternion.Slerp(eyes[i].rotation, Quaternion.LookRotation(direction), EyeFocusWeight);
                }
            }
        }
    }
}
