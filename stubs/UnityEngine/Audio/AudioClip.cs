// Stand-in for the Unity engine: AudioClip, sample data held in memory as interleaved frames.
using System;

namespace UnityEngine {

    public sealed class AudioClip : Object {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        // The data is in memory already.
        public bool LoadAudioData() => true;

        // Both copy interleaved frames from the frame offsetSamples on.
        public bool SetData(float[] values, int offsetSamples) {
            int start = offsetSamples * channels;
            Array.Copy(values, 0, data, start, Math.Min(values.Length, data.Length - start));
            return true;
        }

        public bool GetData(float[] values, int offsetSamples) {
            int start = offsetSamples * channels;
            Array.Copy(data, start, values, 0, Math.Min(values.Length, data.Length - start));
            return true;
        }

        // The frame's sample on a channel, for the audio pass.
        internal float Sample(int frame, int channel) => data[frame * channels + Math.Min(channel, channels - 1)];
    }
}
