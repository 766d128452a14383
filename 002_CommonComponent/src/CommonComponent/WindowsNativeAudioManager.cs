/*
 * Reads the channel count of the Windows default playback device through the NAudio Core Audio
 * wrapper and follows Unity audio configuration changes. Init stores the starting count and
 * subscribes to those changes once. Each change re-reads the count and raises
 * AudioOutputDeviceChannelChanged on EventBus only when the count differs from the stored one. The
 * Bluetooth, speaker, headset, VoIP, microphone-list and volume-step members only log a warning,
 * returning false where they return anything, and the two volume getters return fixed numbers.
 */
using UnityEngine;
using NAudio.CoreAudioApi;

namespace CommonComponent
{
    public class WindowsNativeAudioManager : INativeAudioManager
    {
        /// <summary>
        /// Holds the last count read. It is -1 before Init and after any failed query, and that -1
        /// is stored and compared like a real count, so a failure after a good read counts as a
        /// change.
        /// </summary>
        int audioOutputDeviceChannelCount = -1;
        /// <summary>
        /// This guard lets repeated Init calls add the handler only once, so one configuration
        /// change never runs the callback twice.
        /// </summary>
        bool isAudioChangeRegistered = false;
        bool isInited = false;

        public override string GetVersion()
        {
            return "1.0";
        }

        public override void Init()
        {
            // The count is read before subscribing, so the first callback compares against the
            // device present at Init rather than the -1 default.
            audioOutputDeviceChannelCount = GetAudioOutputDeviceChannelCount();
            RegisterAudioConfigurationChanged();
            isInited = true;
        }

        /// <summary>
        /// Check current device and platform has Bluetooth audio device routing resource.
        /// </summary>
        public override bool IsSupportBluetoothHeadset()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsSupportBluetoothHeadset] Not implement.");
            return false;
        }

        /// <summary>
        /// Check Bluetooth audio device is connected and as main audio device.
        /// </summary>
        public override bool IsBluetoothHeadsetConnected()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsBluetoothHeadsetConnected] Not implement.");
            return false;
        }

        /// <summary>
        /// Check the audio device name whether Bluetooth device name.
        /// </summary>
        public override bool IsBluetoothMicDevice(string devName)
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsBluetoothMicDevice] Not implement.");
            return false;
        }

        /// <summary>
        /// Check Bluetooth output device is connected
        /// </summary>
        public override bool IsBluetoothOutputDeviceConnected()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsBluetoothOutputDeviceConnected] Not implement.");
            return false;
        }

        /// <summary>
        /// Check Is Wired Headset on.
        /// </summary>
        public override bool IsHeadsetOn()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsHeadsetOn] Not implement.");
            return false;
        }

        /// <summary>
        /// Check is speaker on.
        /// </summary>
        public override bool IsSpeakerOn()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsSpeakerOn] Not implement.");
            return false;
        }

        /// <summary>
        /// Check is current audio Mode as VoIp Mode.
        /// </summary>
        public override bool IsVoipMode()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][IsVoipMode] Not implement.");
            return false;
        }

        /// <summary>
        /// Switch device speaker on or off.
        /// </summary>
        public override void SetSpeakerOn(bool isOn)
        {
            Debug.LogWarning("[WindowsNativeAudioManager][SetSpeakerOn] Not implement.");
        }

        /// <summary>
        /// Call it before start playing voip audio clips
        /// </summary>
        public override void StartVoipMode(bool force = false)
        {
            Debug.LogWarning("[WindowsNativeAudioManager][StartVoipMode] Not implement.");
        }

        /// <summary>
        /// Call it before stop playing voip audio clips
        /// </summary>
        public override void StopVoipMode(bool force = false)
        {
            Debug.LogWarning("[WindowsNativeAudioManager][StopVoipMode] Not implement.");
        }

        /// <summary>
        /// Set Force VoIP parameter
        /// </summary>
        public override void SetForceVoIPParameter(bool force)
        {
            Debug.LogWarning("[WindowsNativeAudioManager][SetForceVoIPParameter] Not implement.");
        }

        public override void ListMicrophoneList()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][ListMicrophoneList] Not implement.");
        }

        public override void VolumeDown()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][VolumeDown] Not implement.");
        }

        public override void VolumeUp()
        {
            Debug.LogWarning("[WindowsNativeAudioManager][VolumeUp] Not implement.");
        }

        /// <summary>
        /// Both volume getters return fixed numbers without querying any device: a maximum of 1 and
        /// a current volume of 0.
        /// </summary>
        public override int GetMaxVolume()
        {
            return 1;
        }

        public override int GetVolume()
        {
            return 0;
        }

        public override int GetAudioOutputDeviceChannelCount()
        {
            Debug.Log("[WindowsNativeAudioManager][CheckAudioOutputDevice]");

            // The using declarations dispose the device and the enumerator on every return path.
            // Any exception from the Core Audio calls is logged and becomes -1 instead of reaching
            // Init or the change callback.
            try
            {
                using MMDeviceEnumerator devEnumerator = new MMDeviceEnumerator();

                if (devEnumerator == null)
                {
                    Debug.LogError("[WindowsNativeAudioManager][CheckAudioOutputDevice] enumerator null");
                    return -1;
                }

                using MMDevice audioDev = devEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                // Render with the Multimedia role selects the default playback endpoint, not a
                // capture device.
                if (audioDev == null)
                {
                    Debug.LogError("[WindowsNativeAudioManager][CheckAudioOutputDevice] AudioEndpoint null");
                    return -1;
                }


                Debug.Log(string.Format("[WindowsNativeAudioManager][CheckAudioOutputDevice]" +
                                    "Default audio output device, FriendlyName: {0} ID: ({1} Channels: {2})",
                                    audioDev.FriendlyName,
                                    audioDev.ID,
                                    audioDev.AudioEndpointVolume.Channels.Count));

                // The count is the length of the endpoint volume's per-channel list, for example 2
                // for a stereo device.
                return audioDev.AudioEndpointVolume.Channels.Count;

            }
            catch (System.Exception ex)
            {
                Debug.LogError("[WindowsNativeAudioManager][CheckAudioOutputDevice] Exception: " + ex.Message);
                return -1;
            }
        }

        private void RegisterAudioConfigurationChanged()
        {
            if (isAudioChangeRegistered == false)
            {
                Debug.Log("[WindowsNativeAudioManager][RegisterAudioConfigurationChanged]");
                // Unity passes a flag saying whether the device itself changed. The callback
                // ignores that flag and re-queries on every notification.
                AudioSettings.OnAudioConfigurationChanged += OnAudioConfigurationChangedCallback;
                isAudioChangeRegistered = true;
            }
        }

        private void UnregisterAudioConfigurationChanged()
        {
            if (isAudioChangeRegistered == true)
            {
                Debug.Log("[WindowsNativeAudioManager][UnregisterAudioConfigurationChanged]");
                AudioSettings.OnAudioConfigurationChanged -= OnAudioConfigurationChangedCallback;
                isAudioChangeRegistered = false;
            }
        }

        /// <summary>
        /// For example, with 2 stored, a new default device reporting 6 stores 6 and raises the
        /// event with 6. A later change that still reads 6 raises nothing.
        /// </summary>
        private void OnAudioConfigurationChangedCallback(bool value)
        {
            int curChannelCount = GetAudioOutputDeviceChannelCount();
            Debug.Log(string.Format("[WindowsNativeAudioManager][OnAudioConfigurationChangedCallback] " +
                "Current output channel count: {0}, previous: {1}",
                curChannelCount, audioOutputDeviceChannelCount));
            if (curChannelCount != audioOutputDeviceChannelCount)
            {
                audioOutputDeviceChannelCount = curChannelCount;
                EventBus.TriggerEvent(new VRMeeting.Events.Audio.AudioOutputDeviceChannelChanged(audioOutputDeviceChannelCount));
            }
        }

        private void OnApplicationQuit()
        {
            // Unsubscribing removes the static Unity event's reference to this instance, and the
            // flag makes a second unregister harmless.
            UnregisterAudioConfigurationChanged();
        }
    }
}
