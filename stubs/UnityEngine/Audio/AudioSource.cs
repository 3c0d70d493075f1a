// Stand-in for the Unity engine: AudioSource, and the audio pass that the engine's audio thread
// runs: each playing source hands its block (the clip's samples at the play position, zeros
// without a clip) through OnAudioFilterRead of the behaviours on its GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine {

    /// <summary>
    /// The mute and volume properties are only stored, and the shown code never uses them to scale
    /// or silence the block handed to the filters, whereas in Unity they change what the source
    /// plays.
    /// </summary>
    public sealed class AudioSource : Behaviour {
        const int OutputChannels = 2;
        static readonly Dictionary<Type, MethodInfo> filters = new Dictionary<Type, MethodInfo>();
        float volumeValue = 1f;
        double pendingFrames;

        static AudioSource() => World.AudioPass += RunAudioPass;

        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool mute { get; set; }
        public float time { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }

        public void Play() {
            time = 0f;
            isPlaying = true;
        }

        public void Stop() {
            time = 0f;
            isPlaying = false;
        }

        static void RunAudioPass(float deltaTime) {
            foreach (GameObject go in World.GameObjects.ToArray())
                if (go && go.activeInHierarchy)
                    foreach (AudioSource source in go.GetComponents<AudioSource>())
                        if (source.isPlaying && source.enabled) source.Render(deltaTime);
        }

        void Render(float deltaTime) {
            pendingFrames += deltaTime * (double)AudioSettings.outputSampleRate;
            int frames = (int)pendingFrames;
            pendingFrames -= frames;
            var block = new float[frames * OutputChannels];
            double step = clip != null ? (double)clip.frequency / AudioSettings.outputSampleRate : 0;
            double position = clip != null ? time * (double)clip.frequency : 0;
            for (int i = 0; clip != null && i < frames; i++) {
                int frame = (int)(position + i * step);
                if (frame >= clip.samples) break;
                for (int c = 0; c < OutputChannels; c++) block[i * OutputChannels + c] = clip.Sample(frame, c);
            }
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>()) {
                MethodInfo filter = Filter(mb.GetType());
                if (filter != null && mb.isActiveAndEnabled) Messages.Invoke(mb, filter, new object[] { block, OutputChannels });
            }
            time += (float)frames / AudioSettings.outputSampleRate;
            // Without a loop, a clip stops at its end.
            if (clip != null && time * clip.frequency >= clip.samples) Stop();
        }

        static MethodInfo Filter(Type type) {
            if (filters.TryGetValue(type, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(float[]), typeof(int) }, null);
            return filters[type] = m;
        }
    }
}
