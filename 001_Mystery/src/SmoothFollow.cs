using UnityEngine;

/// <summary>
/// Eases its position toward the last target set, closing smoothing times the gap per second;
/// until a target is set it stays where it is.
/// </summary>
public class SmoothFollow : MonoBehaviour {
    public float smoothing = 10f;

    protected Vector3 target;
    bool hasTarget;

    public void SetTargetPos(Vector3 worldPos) {
        target = worldPos;
        hasTarget = true;
    }

    void Update() {
        if (hasTarget) transform.position = Vector3.Lerp(transform.position, target, smoothing * Time.deltaTime);
    }
}
