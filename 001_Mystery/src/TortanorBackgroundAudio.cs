using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The cave's ambience: plays from the scene's start with its spot sounds, and FadeOut fades them
/// all before the experience is left. FadeOut needs one in the scene.
/// </summary>
public class TortanorBackgroundAudio : MonoBehaviour {
    static TortanorBackgroundAudio instance;

    public AudioSource ambience;
    public List<TortanorSpotAudio> spots;
    public float fadeTime = 3f;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this) instance = null;
    }

    void Start() {
        ambience.Play();
        foreach (TortanorSpotAudio spot in spots) spot.PlaySpotAfterDelay();
    }

    public static void FadeOut() {
        instance.ambience.DOFade(0f, instance.fadeTime);
        foreach (TortanorSpotAudio spot in instance.spots) spot.FadeOut();
    }
}
