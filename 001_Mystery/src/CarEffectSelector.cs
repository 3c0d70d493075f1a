/*
 * Runs a touch-driven state machine that follows the controller and lets the user pick effects by
 * sweeping through spawned cubes, or advance a section by holding a side touch. A click locks the
 * touched cubes' effects on through fxChange, and the release turns them off and clears the
 * choice. In the advance state, SetSectionProgress fills a progress ring until sectionAdvance
 * fires at 1.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CarEffectSelector : MonoBehaviour {

	public GameObject source;
	public GameObject controller;
	public GameObject controllerCollider;
	public GameObject colliderIndicator;
	public GameObject progressRing;

	private enum CarEffectState {Idle, EffectsOpen, EffectsLocked, AdvanceOpen}
	CarEffectState state;

	public Action<int, bool> fxChange;
	public Action<bool> sideButtonState;
	public Action sectionAdvance;

	[Range(0, 4)]
	public int numEffects = 4;
	[Range(0, 10)]
	public float radius = 2.0f;
	[Range(0, 10)]
	public float zAmount = 1.0f;

	public List<GameObject> sels = new List<GameObject>();
	public List<int> fx = new List<int>();

	Vector2 centerPosition = new Vector2 (0.5f, 0.5f);
	Vector2 sidePosition = new Vector2 (1.0f, 0.5f);

	[Range(0.0f, 1.0f)]
	public float advanceProgress = 0f;
	/// <summary>
	/// Set once an advance fires so a side touch that is still held cannot reopen the advance
	/// state, and cleared in Idle once the pad is released.
	/// </summary>
	public bool advanceCoolOff = false;

	public bool manualOpen;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (manualOpen) {
			manualOpen = false;
			OpenEffects ();
		}
			
		switch (state) {
		case CarEffectState.Idle:
			if (GvrController.IsTouching) {
				// A touch within 0.1 of the pad center opens the cube ring, while a touch with x
				// below 0.25 or above 0.75 opens the advance state.
				if (Vector2.Distance (GvrController.TouchPos, centerPosition) < 0.1f) {
					OpenEffects ();
				} else if (Math.Abs(GvrController.TouchPos.x - 0.5f) > 0.25f && !advanceCoolOff) {
					sideButtonState.Dispatch (true);
					OpenSectionAdvance ();
				}
			} else {
				advanceCoolOff = false;
			}

			transform.position = controller.transform.position;
			transform.rotation = controller.transform.rotation;
			colliderIndicator.SetActive (false);
			progressRing.SetActive (false);
			advanceProgress = 0;

			break;
		case CarEffectState.AdvanceOpen:
			transform.position = controller.transform.position;
			transform.rotation = controller.transform.rotation;
			progressRing.SetActive (true);
			progressRing.GetComponent<MeshRenderer> ().material.SetFloat ("_Progress", Mathf.Clamp01(advanceProgress));

			if (GvrController.TouchUp || GvrController.ClickButtonUp) {
				sideButtonState.Dispatch (false);
				state = CarEffectState.Idle;
			}

			if (advanceProgress >= 1) {
				state = CarEffectState.Idle;
				sectionAdvance.Dispatch ();
				advanceCoolOff = true;
			}
			break;
		case CarEffectState.EffectsOpen:
			// Only the collider follows the controller here, so the cube ring stays where it
			// spawned while the controller sweeps through it.
			controllerCollider.transform.position = controller.transform.position;
			controllerCollider.transform.rotation = controller.transform.rotation;
			colliderIndicator.SetActive (true);
			if (GvrController.ClickButtonDown) {


				state = CarEffectState.EffectsLocked;

				for(int i = 0; i < fx.Count; i++) {
					fxChange.Dispatch (fx[i], true);
				}

				// Chosen cubes shrink to half of 0.0675 and move to the ring's center axis, and
				// the rest scale to zero and are destroyed.
				for(int i = 0; i < numEffects; i++) {
					if (fx.Contains (i)) {
						sels [i].GetComponent<CarEffectCube> ().AnimateSelect ();
					} else {
						sels [i].GetComponent<CarEffectCube> ().AnimateHide ();
					}
				}

			}
			break;
		case CarEffectState.EffectsLocked:
			
			transform.position = controller.transform.position;
			transform.rotation = controller.transform.rotation;
			colliderIndicator.SetActive (false);

			if (GvrController.ClickButtonUp) {
				for (int i = 0; i < numEffects; i++) {
					if (fx.Contains (i)) {
						sels [i].GetComponent<CarEffectCube> ().AnimateHide ();
					}
				}
				for (int i = 0; i < fx.Count; i++) {
					fxChange.Dispatch (fx[i], false);
				}
				fx.Clear ();
				sels.Clear ();
				state = CarEffectState.Idle;
			}
			break;
		}
	}

	public void SetSectionProgress(float val){
		advanceProgress = Mathf.Clamp01 (val);
	}

	private void OpenEffects ()
	{
		state = CarEffectState.EffectsOpen;
		sels.Clear ();
		Vector3[] positions = new Vector3[numEffects];
		// Cubes start at 45 degrees and step by a full turn divided by numEffects. With 4 effects
		// they sit at 45, 135, 225 and 315 degrees, each radius from center and offset zAmount
		// along local z.
		float currentRadian = 45.0f * Mathf.Deg2Rad;
		float fraction = (Mathf.PI * 2) / numEffects;

		for (int i = 0; i < numEffects; i++) {
			SphericalToCartesian (radius, 0, currentRadian, out positions [i]);
			currentRadian += fraction;

			GameObject cube = GameObject.Instantiate (source, transform);

			var effect = cube.GetComponent<CarEffectCube> ();
			effect.id = i;
			effect.collided += OnCubeCollided;

			cube.SetActive (true);
			cube.transform.localPosition = positions [i] + new Vector3 (0, 0, zAmount);
			cube.transform.rotation = controller.transform.rotation;
			sels.Add (cube);
		}
	}

	private void OpenSectionAdvance() {
		state = CarEffectState.AdvanceOpen;
	}

	public void OnCubeCollided(int id) {
		if (state == CarEffectState.EffectsOpen) {
			fx.Add (id);
		}
	}
	/// <summary>
	/// Polar turns within the x-z plane and elevation lifts toward y. With polar 0, as OpenEffects
	/// passes, the result is x = r cos e, y = r sin e, z = 0, a circle in the x-y plane.
	/// </summary>
	public static void SphericalToCartesian(float radius, float polar, float elevation, out Vector3 outCart)
	{
		float a = radius * Mathf.Cos(elevation);
		outCart.x = a * Mathf.Cos(polar);
		outCart.y = radius * Mathf.Sin(elevation);
		outCart.z = a * Mathf.Sin(polar);
	}
}
