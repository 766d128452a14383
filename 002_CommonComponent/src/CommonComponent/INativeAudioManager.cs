/*
 * Abstract contract for platform audio: device and Bluetooth queries, speaker and VoIP switching,
 * and volume steps. Start calls Init, so a subclass prepares itself when the component first runs.
 */
using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// Platform audio device access; Init runs when the manager starts.
    /// </summary>
    public abstract class INativeAudioManager : MonoBehaviour
    {
        public abstract string GetVersion();
        public abstract void Init();
        public abstract bool IsSupportBluetoothHeadset();
        public abstract bool IsBluetoothHeadsetConnected();
        public abstract bool IsBluetoothMicDevice(string devName);
        public abstract bool IsBluetoothOutputDeviceConnected();
        public abstract bool IsHeadsetOn();
        public abstract bool IsSpeakerOn();
        public abstract bool IsVoipMode();
        public abstract void SetSpeakerOn(bool isOn);
        public abstract void StartVoipMode(bool force = false);
        public abstract void StopVoipMode(bool force = false);
        public abstract void SetForceVoIPParameter(bool force);
        public abstract void ListMicrophoneList();
        public abstract void VolumeDown();
        public abstract void VolumeUp();
        public abstract int GetMaxVolume();
        public abstract int GetVolume();
        public abstract int GetAudioOutputDeviceChannelCount();

        /// <summary>
        /// Virtual. An override that skips base.Start leaves Init uncalled.
        /// </summary>
        protected virtual void Start()
        {
            Init();
        }
    }
}
