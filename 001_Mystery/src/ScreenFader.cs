using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the screen from black as a scene starts and to black before the next one loads, each
/// over FADE_TIME seconds. FadeOut needs a ScreenFader in the scene.
/// </summary>
public class ScreenFader : MonoBehaviour {
    public static float FADE_TIME = 2f;

    static ScreenFader instance;

    public CanvasGroup overlay;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this) instance = null;
    }

    void Start() {
        StartCoroutine(Fade(1f, 0f, null));
    }

    public static void FadeOut(Action onComplete) {
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.Fade(instance.overlay.alpha, 1f, onComplete));
    }

    IEnumerator Fade(float from, float to, Action onComplete) {
        float duration = FADE_TIME;
        for (float t = 0f; t < duration; t += Time.deltaTime) {
            overlay.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        overlay.alpha = to;
        if (onComplete != null) onComplete();
    }
}
