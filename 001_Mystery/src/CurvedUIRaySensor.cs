/*
 * Feeds controller rays into CurvedUIInputModule: it is a registered ray listener only while
 * enabled, and each update stores the ray and a button-down flag.
 */
using UnityEngine;

public class CurvedUIRaySensor : MonoBehaviour, IRayListener {

	void OnEnable() {
		Controller.AddRayListener(this);
	}

	void OnDisable() {
		Controller.RemoveRayListener(this);
	}

	public void OnRayUpdated(Ray ray) {
		CurvedUIInputModule.CustomControllerRay = ray;
		CurvedUIInputModule.CustromControllerButtonDown = GvrController.ClickButtonDown || Input.GetKeyDown(KeyCode.Space);

	}

	public bool ShowLaserPointer { get { return true; } }
}
