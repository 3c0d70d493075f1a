/*
 * Launches pooled trail-drawing ticks, one per newTick call, each turned to the next dial division
 * and slid linearly toward end over a tempo-derived time. Start fills library with POOL_SIZE
 * inactive copies of tickSource. A tick sits in flying while moving and returns to library when
 * its tween completes. Calls do nothing while armed is false or the pool is empty.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CarClockTick : MonoBehaviour {

	public GameObject tickSource;
	public List<GameObject> library;
	public List<GameObject> flying;

	public float TEMPO = 116;
	public float beats = 8;

	public int POOL_SIZE = 16;
	public int divisions = 12;

	public int divisionIndex = 0;
	public Vector3 start;
	public Vector3 end;

	public Gradient tickGradient;

	public Vector3 rotationAxis = new Vector3(0, 0, 1);
	public bool armed;

	public float trailTime = 2.0f;

	// Use this for initialization
	void Start () {
		library = new List<GameObject> ();
		flying = new List<GameObject> ();
		for (int i = 0; i < POOL_SIZE; i++) {
			GameObject newTick = GameObject.Instantiate (tickSource, transform, false);
			library.Add (newTick);
			newTick.SetActive (false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void newTick() {
		if (!armed) {
			return;
		}

		if (library.Count == 0) {
			return;
		}
		GameObject tick = library [0];
		library.RemoveAt (0);
		flying.Add (tick);
		tick.SetActive (true);

		// With 12 divisions each step is 30 degrees, and even indices gain 180, so indices 0, 1
		// and 2 give 180, 30 and 240 degrees.
		float angle = divisionIndex * (360.0f / divisions);

		if (divisionIndex % 2 == 0) {
			angle += 180;
		}
		tick.transform.localRotation = Quaternion.AngleAxis (angle, rotationAxis);

		divisionIndex++;
		divisionIndex = divisionIndex % divisions;

		var trail = tick.GetComponentInChildren<TrailRenderer> ();
		var col = tickGradient.Evaluate (Random.value);
		trail.material.SetColor ("_Color", col);
		trail.time = trailTime;

		tick.transform.localPosition = start;
		// Seconds per beat times beats: 116 BPM over 8 beats gives about 4.14 s.
		float interval = (60 / TEMPO) * beats;
		tick.transform.DOMove (end, interval, false).OnComplete (() => {
			tick.SetActive (false);
			flying.Remove (tick);
			library.Add (tick);
		}).SetEase (Ease.Linear);
	}
}
