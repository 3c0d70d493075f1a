using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Changes its text with a fade: the old text fades out, the new one fades in. An empty text
/// stays hidden, and setting the text it already shows or is fading to changes nothing.
/// </summary>
public class SmoothTextChanger : MonoBehaviour {
    public float fadeTime = 0.5f;

    TMP_Text text;
    string targetText;
    Coroutine change;

    void Awake() {
        text = GetComponent<TMP_Text>();
        targetText = text.text;
    }

    public void SetText(string newText) {
        if (newText == targetText) return;
        targetText = newText;
        if (change != null) StopCoroutine(change);
        change = StartCoroutine(Change(newText));
    }

    IEnumerator Change(string newText) {
        yield return Fade(0f);
        text.text = newText;
        if (newText != string.Empty) yield return Fade(1f);
        change = null;
    }

    IEnumerator Fade(float to) {
        float from = text.alpha;
        for (float t = 0f; t < fadeTime; t += Time.deltaTime) {
            text.alpha = Mathf.Lerp(from, to, t / fadeTime);
            yield return null;
        }
        text.alpha = to;
    }
}
