/*
 * Plays randomly chosen clips one at a time from random points on a sphere of the given radius
 * around origin, with a randomised pause between them. PlaySpotAfterDelay or PlayNewSpot starts
 * the chain. Update schedules the next spot when the speaker stops, and clearing armed, as FadeOut
 * does, ends the chain at the next PlayNewSpot.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TortanorSpotAudio : MonoBehaviour {

    public List<AudioClip> clips;
    public AudioClip currentClip;
    public GvrAudioSource speaker;
    public Vector3 origin;
    public float radius;
    public float interval;
    public float intervalVariance;
    public bool armed;

    private bool isPlaying;
    private int lastRandomIndex = -1;

	// Use this for initialization
	void Start () {
		
	}

    public void PlaySpotAfterDelay() {
        // The delay is interval plus or minus intervalVariance; for example, 10 ± 2 gives 8 to 12
        // seconds.
        var randomInterval = interval + Random.Range(-intervalVariance, intervalVariance);
        DOVirtual.DelayedCall(randomInterval, () => PlayNewSpot() );
    }

    public void PlayNewSpot() {

        if (armed == false) return;

		// Picks an index different from the last one when there are at least two clips.
		var randomIndex = uniqueRandom (clips.Count,lastRandomIndex);
        lastRandomIndex = randomIndex;
        // An empty list makes uniqueRandom return 0, which lands here.
        if (randomIndex >= clips.Count)
        {
            Debug.LogError("Error picking sample in Tortanor spot audio");
            return;
        }
        var clip = clips[randomIndex];

        // A null entry plays nothing and isPlaying stays false. Update then schedules nothing
        // further until a spot is started again. A single clip plays again each time.
        if ((currentClip == clip && clips.Count > 1) || clip == null) return;
        currentClip = clip;

        var pos = origin + (Random.onUnitSphere * radius);
        speaker.gameObject.transform.localPosition = pos;
        speaker.PlayOneShot(clip);
        isPlaying = true;
    }

	public void FadeOut() {
		armed = false;
		if (speaker != null) {
			// Tweens the volume to 0 over four seconds.
			DOVirtual.Float (speaker.volume, 0f, 4f, (float val) => speaker.volume = val);
		}
	}
	
	// Update is called once per frame
	void Update () {
        // Catches the frame the clip ends; clearing isPlaying means only one next spot is
        // scheduled per clip.
        if (isPlaying && !speaker.isPlaying) {
            isPlaying = false;
            var randomInterval = interval + Random.Range(-intervalVariance, intervalVariance);
            DOVirtual.DelayedCall(randomInterval, () => PlayNewSpot());
        }
	}


	/// <summary>
	/// Redraws until the result differs from lastNumber. With -1, the first draw is always
	/// accepted, and for limits of 0 or 1 it returns 0.
	/// </summary>
	public int uniqueRandom(int upperLimit, int lastNumber){

		if (upperLimit <= 1) {
			return 0;
		}

		int randomNumber = Random.Range (0, upperLimit);

		if (randomNumber != lastNumber) {
			return randomNumber;
		} else {
			return uniqueRandom(upperLimit,lastNumber);
		}
	}
}
