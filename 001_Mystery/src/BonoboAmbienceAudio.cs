/*
 * Eases three ambience loops each frame toward public target levels. Ocean or underwater is chosen
 * by whether main's camera is underwater, and any source below 0.01 volume is stopped, then
 * restarted once raised. A scene load calls FadeOut, which hands volume to 5-second DOTween fades
 * and ends the per-frame control.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;


public class BonoboAmbienceAudio : MonoBehaviour
{
    public BonoboMain main;

	public AudioSource desertAmbience;
	public AudioSource oceanAmbience;
	public AudioSource underwaterAmbience;

	public float desertAmbienceLevel;
	private float _desertAmbienceLevel;
	public float oceanAmbienceLevel;
	private float _oceanAmbienceLevel;
	public float underwaterAmbienceLevel;
	private float _underwaterAmbienceLevel;

	public bool animatorControlled = true;

	void Start()
	{
		// Subscribed in Start, so every scene loaded afterwards triggers the fade-out.
		SceneManager.sceneLoaded += (Scene scene, LoadSceneMode mode) => { FadeOut(); };
	}

	void Update()
	{
		// Once faded out, the sources are left to their fade.
		if (!animatorControlled) return;

		if (animatorControlled)
		{
			// Closes 10% of the remaining gap per frame; from 0 toward 1 that gives 0.1, 0.19,
			// 0.271.
			_desertAmbienceLevel = Mathf.Lerp (_desertAmbienceLevel, desertAmbienceLevel, 0.1f);
			if (!main.cameraIsUnderwater)
			{
				_oceanAmbienceLevel = Mathf.Lerp (_oceanAmbienceLevel, oceanAmbienceLevel, 0.1f);
				// The inactive one of ocean and underwater snaps straight to 0 rather than easing.
				_underwaterAmbienceLevel = 0f;
			} 
			else
			{
				_oceanAmbienceLevel = 0f;
				_underwaterAmbienceLevel = Mathf.Lerp (_underwaterAmbienceLevel, underwaterAmbienceLevel, 0.1f);
			}
		}

		desertAmbience.volume = _desertAmbienceLevel;
		// Below 0.01 counts as silent, so the source is stopped and later restarted with Play.
		if (desertAmbience.volume < 0.01f)
		{
			desertAmbience.Stop ();
		} else
		{
			if (!desertAmbience.isPlaying)
			{
				desertAmbience.Play ();
			}
		}

		oceanAmbience.volume = _oceanAmbienceLevel;
		if (oceanAmbience.volume < 0.01f)
		{
			oceanAmbience.Stop ();
		} else
		{
			if (!oceanAmbience.isPlaying)
			{
				oceanAmbience.Play ();
			}
		}

		underwaterAmbience.volume = _underwaterAmbienceLevel;
		if (underwaterAmbience.volume < 0.01f)
		{
			underwaterAmbience.Stop ();
		} else
		{
			if (!underwaterAmbience.isPlaying)
			{
				underwaterAmbience.Play ();
			}
		}
	}

	public void FadeOut()
	{
		animatorControlled = false;
		desertAmbience.DOFade (0f, 5f);
		oceanAmbience.DOFade (0f, 5f);
		underwaterAmbience.DOFade (0f, 5f);
	}
}
