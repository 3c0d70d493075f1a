/*
 * On wake, sets this object's camera far clip plane to defaultFarClipPlane.
 */
using UnityEngine;

public class CameraFarReset : MonoBehaviour {
	
	public float defaultFarClipPlane;

	void Awake() {
		GetComponent<Camera>().farClipPlane = defaultFarClipPlane;
	}
}
