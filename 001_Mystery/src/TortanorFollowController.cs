using UnityEngine;

/// <summary>
/// Flies a flame to the point it is sent to, easing as SmoothFollow does, and tells how near it is.
/// </summary>
public class TortanorFollowController : SmoothFollow {

    public float SqrDistToTarget {
        get { return (target - transform.position).sqrMagnitude; }
    }

    public void SetTarget(Vector3 worldPos) {
        SetTargetPos(worldPos);
    }
}
