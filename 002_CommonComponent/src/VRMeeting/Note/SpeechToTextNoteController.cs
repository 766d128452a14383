using System;
using UnityEngine;

namespace VRMeeting.Note
{
    /// <summary>
    /// The speech-to-text note window; it listens from the moment it opens.
    /// </summary>
    public class SpeechToTextNoteController : MonoBehaviour
    {
        /// <summary>
        /// Where the note was last closed, relative to the camera rig.
        /// </summary>
        public Vector3 offsetWithCameraRig;

        /// <summary>
        /// True while the note is placed with the genie main menu.
        /// </summary>
        public bool canFollowGenie = true;

        public bool IsOpen { get; private set; }

        public bool IsRecognizing { get; private set; }

        void OnEnable()
        {
            IsOpen = true;
            IsRecognizing = true;
        }

        public void StopRecognizing()
        {
            Debug.Log("[SpeechToTextNoteController::StopRecognizing]");
            IsRecognizing = false;
        }

        public void Close(Action onClosed)
        {
            StopRecognizing();
            IsOpen = false;
            onClosed?.Invoke();
        }
    }
}
