using UnityEngine;

/// <summary>
/// While enabled, keeps a held flame on the controller ray at the distance it was picked up at.
/// Ray is the last ray the controller handed it.
/// </summary>
public class TortanorRayFollower : MonoBehaviour, IRayListener {
    public Ray Ray { get; private set; }

    float distance;
    bool holding;

    void OnEnable() {
        holding = false;
        Controller.AddRayListener(this);
    }

    void OnDisable() {
        Controller.RemoveRayListener(this);
    }

    public void OnRayUpdated(Ray ray) {
        Ray = ray;
        if (!holding) {
            holding = true;
            distance = Vector3.Distance(ray.origin, transform.position);
        }
        transform.position = ray.GetPoint(distance);
    }

    public bool ShowLaserPointer {
        get { return false; }
    }
}
