/*
 * Fades the target AudioSource's volume when the component starts, if autoFade is set. iTween
 * tweens a value from 0 to 1 when fadeDirection is true, or from 1 to 0 otherwise, over fadeTime
 * seconds with a cubic ease-in. onFadeUpdate writes each tweened value to the volume.
 */
using System.Collections;
using UnityEngine;

public class HeavyFade : MonoBehaviour {

	public AudioSource target;
	public bool fadeDirection = true;
	public float fadeTime = 2;
	public bool autoFade = true;

	// Use this for initialization
	void Start () {
		if (autoFade) {
			if (fadeDirection) {
				fadeIn ();
			} else {
				fadeOut ();
			}
		}
	}

	void fadeIn () {
		Hashtable tweenSettings = new Hashtable();
		tweenSettings.Add("from", 0.0);
		tweenSettings.Add("to", 1.0);
		tweenSettings.Add("time", fadeTime);
		tweenSettings.Add("onupdatetarget", gameObject);
		tweenSettings.Add("easetype", iTween.EaseType.easeInCubic);
		// iTween finds this callback by its name on the onupdatetarget object, so renaming
		// onFadeUpdate stops the volume from changing.
		tweenSettings.Add("onupdate", "onFadeUpdate" );
		iTween.ValueTo(gameObject, tweenSettings);
	}

	void fadeOut () {
		Hashtable tweenSettings = new Hashtable();
		tweenSettings.Add("from", 1.0);
		tweenSettings.Add("to", 0.0);
		tweenSettings.Add("time", fadeTime);
		tweenSettings.Add("onupdatetarget", gameObject);
		tweenSettings.Add("easetype", iTween.EaseType.easeInCubic); 
		tweenSettings.Add("onupdate", "onFadeUpdate" );
		iTween.ValueTo(gameObject, tweenSettings);
	}

	void onFadeUpdate (float val) {
		target.volume = val;
	}
}
