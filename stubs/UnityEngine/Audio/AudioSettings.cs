// Stand-in for the Unity engine: AudioSettings, the output of the engine's audio system.
namespace UnityEngine {

    public sealed class AudioSettings {
        // The rate at which the audio pass hands blocks to OnAudioFilterRead.
        public static int outputSampleRate => 48000;
    }
}
