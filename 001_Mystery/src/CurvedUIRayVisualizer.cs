/*
 * Draws the controller ray as a two-point line, with a reticle at the hit point, only while
 * Controller.rayActive is true; the binding is made on enable and removed on disable.
 */
using UnityEngine;

public class CurvedUIRayVisualizer : MonoBehaviour {

	public Controller controller;
	public LineRenderer lineRender;
	public Transform reticle;
	public float maxLength;

	void OnEnable() {
		Controller.rayActive.Bind(OnRayActiveChanged);
	}
	void OnDisable() {
		Controller.rayActive.Unbind(OnRayActiveChanged);

	}


	void OnRayActiveChanged(bool rayIsActive) {
		lineRender.enabled = rayIsActive;
		reticle.gameObject.SetActive(rayIsActive);
	}

	void LateUpdate () {


		if (!Controller.rayActive.Value)
			return;

		Vector3 targetPoint, endPoint;
		var ray = controller.Ray;
		// On a hit the line ends at the hit point and the reticle moves there. Otherwise the line
		// runs maxLength along the ray and the reticle is hidden.
		if (Physics.Raycast(ray, out RaycastHit hit, maxLength)) {
			endPoint = ray.origin;
			targetPoint = hit.point;

			reticle.gameObject.SetActive(true);
			reticle.transform.position = targetPoint;
		} else {
			endPoint = ray.origin;
			targetPoint = ray.origin + (ray.direction * maxLength);

			reticle.gameObject.SetActive(false);
		}	

		lineRender.SetPosition(0, endPoint);
		lineRender.SetPosition(1, targetPoint);

	}
}
