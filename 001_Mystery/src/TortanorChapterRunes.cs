using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The chapter runes' intro, which plays for introDuration seconds from the scene's start and then
/// raises IntroComplete.
/// </summary>
public class TortanorChapterRunes : MonoBehaviour {
    public float introDuration;

    public event Action IntroComplete;

    IEnumerator Start() {
        yield return new WaitForSeconds(introDuration);
        IntroComplete.Dispatch();
    }
}
