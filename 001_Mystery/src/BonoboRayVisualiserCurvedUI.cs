/*
 * Draws a two-point line from the controller transform to the first physics hit within maxLength,
 * placing the reticle at the hit, or out to maxLength along the ray with the reticle hidden.
 * Visibility follows the shared rayActive value, bound in OnEnable and unbound in OnDisable.
 */
using UnityEngine;

public class BonoboRayVisualiserCurvedUI : MonoBehaviour
{
    public Controller controller; // retrieves ray from controller
    public LineRenderer lineRender; // LineRenderer to display from controller
    public Transform reticle; // Reticle to display at the end of the line
    public float maxLength;
	public Transform controllerTransform;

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

    void LateUpdate() {
        // While the ray is inactive, the line and reticle stay as OnRayActiveChanged left them.
        if (!Controller.rayActive.Value)
            return;

        Vector3 startPoint;
        Vector3 endPoint;

        Ray ray = this.controller.Ray;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, maxLength))
        {
            startPoint = controllerTransform.position;
            endPoint = hit.point;
            this.reticle.gameObject.SetActive(true);
            this.reticle.transform.position = endPoint;
        }
        else
        {
            startPoint = controllerTransform.position;
            // The end on a miss is measured from ray.origin, while the start is
            // controllerTransform, so the two may come from different points.
            endPoint = ray.origin + (ray.direction * maxLength);
            this.reticle.gameObject.SetActive(false);
        }

        this.lineRender.SetPosition(0, startPoint);
        this.lineRender.SetPosition(1, endPoint);
    }
}
