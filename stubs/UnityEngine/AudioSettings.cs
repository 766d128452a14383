// Stand-in for UnityEngine.AudioSettings (Unity engine): the audio configuration change callback,
// raised by the host when the output device changes.
namespace UnityEngine
{
    public sealed partial class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        static AudioSettings()
        {
            EngineHost.OnReset += () => OnAudioConfigurationChanged = null;
        }

        /// <summary>Host side: the audio output configuration changed.</summary>
        public static void RaiseConfigurationChanged(bool deviceWasChanged)
        {
            OnAudioConfigurationChanged?.Invoke(deviceWasChanged);
        }
    }
}
