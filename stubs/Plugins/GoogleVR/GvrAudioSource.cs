// Stand-in for the Google VR SDK: GvrAudioSource, the spatial audio source. It plays through an
// AudioSource on its GameObject; placing the sound around the listener is the audio engine's work
// and is not done. A one-shot plays the clip from its start.
using UnityEngine;

public class GvrAudioSource : MonoBehaviour {
    AudioSource source;

    AudioSource Source {
        get {
            if (source == null) source = GetComponent<AudioSource>();
            if (source == null) source = gameObject.AddComponent<AudioSource>();
            return source;
        }
    }

    public float volume {
        get { return Source.volume; }
        set { Source.volume = value; }
    }

    public bool isPlaying {
        get { return Source.isPlaying; }
    }

    public void PlayOneShot(AudioClip clip) {
        Source.clip = clip;
        Source.Play();
    }
}
