/*
 * While tracking, copies a controller object's pose (position plus offset) onto this object each
 * frame and feeds the sky texture to the material's _MatCap slot.
 */
using UnityEngine;

public class MenuCustomController : MonoBehaviour {

	public Material targetMaterial;
	public Sky sourceSky;

	public GameObject controller;

	public Vector3 offset;

	private bool tracking = true;

	// Use this for initialization
	void Start () {
		Controller.HideControllerModel();
	}

	public void Hide() {
		tracking = false;
		// Update returns early once tracking is false, so nothing undoes this 100000-unit shift
		// along -x.
		transform.position += Vector3.left * 100000f;
	}

	// Update is called once per frame
	void Update () {
		if(!tracking)
			return;

		targetMaterial.SetTexture("_MatCap", sourceSky.skyTexture);
		transform.position = controller.transform.position + offset;
		transform.rotation = controller.transform.rotation;
	}
}
