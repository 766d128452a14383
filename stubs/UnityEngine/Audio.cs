// Stand-ins for Unity's audio and animation components (Unity engine): AudioClip (samples in
// memory), AudioSource (plays a clip against Time; the spectrum is computed from the clip's samples
// before the play position), Animator (keeps its parameters) and SkinnedMeshRenderer (keeps its
// blendshape weights; no mesh is deformed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular }

    public sealed class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies interleaved samples in, starting at the sample frame offsetSamples.</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        internal float Sample(int frame, int channel)
        {
            return frame < 0 || frame >= samples ? 0f : data[frame * channels + channel];
        }
    }

    public partial class AudioSource : Behaviour
    {
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }

        public bool isPlaying { get { return playing && clip != null && Time.time - startTime < clip.length; } }

        public void Play()
        {
            playing = clip != null;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }

        /// <summary>
        /// Magnitudes of the clip's last 2 * samples.Length sample frames before the play position
        /// (a DFT scaled so that a sine of amplitude A on a bin gives A / 2); zeros when silent.
        /// Rectangular is the window the callers use: the samples are taken unweighted.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying) return;
            int n = samples.Length * 2;
            int end = (int)((Time.time - startTime) * clip.frequency);
            var x = new float[n];
            for (int i = 0; i < n; i++) x[i] = clip.Sample(end - n + i, channel);
            for (int k = 0; k < samples.Length; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double a = -2 * Math.PI * k * i / n;
                    re += x[i] * Math.Cos(a);
                    im += x[i] * Math.Sin(a);
                }
                samples[k] = (float)(Math.Sqrt(re * re + im * im) / n);
            }
        }
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) { blendShapeWeights[index] = value; }

        public float GetBlendShapeWeight(int index) { return blendShapeWeights.TryGetValue(index, out float w) ? w : 0f; }
    }
}
