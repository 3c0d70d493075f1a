/*
 * Steers this object's SmoothFollow target up and down to where the controller ray crosses a plane
 * through its starting position, facing along negative z. Only the height changes, since x and z
 * are taken from the current position. Ray updates arrive only while the component is enabled.
 */
using UnityEngine;

using DG.Tweening;

public class TortanorBreathingFollow : MonoBehaviour, IRayListener
{
    public TortanorBreatheBehaviour breatheBehaviour;
    public float minY;
    public float maxY;

    Ray ray;
    Plane plane;
    SmoothFollow follower;

    void Awake()
    {
        follower = GetComponent<SmoothFollow>();
        plane = new Plane(Vector3.forward * -1f, transform.position);

    }

    private void OnEnable()
    {
        Controller.AddRayListener(this);
    }

    private void OnDisable()
    {
        Controller.RemoveRayListener(this);
    }

    public void OnRayUpdated(Ray ray)
    {
        float rayDist;
        if (plane.Raycast(ray, out rayDist))
        {
            var hitPoint = ray.GetPoint(rayDist);

            var newTargetPos = transform.position;
            // With minY 0 and maxY 2, a hit at y 3.5 gives a target height of 2.
            newTargetPos.y = Mathf.Clamp(hitPoint.y, minY, maxY);

            follower.SetTargetPos(newTargetPos);
        }
    }

    void Update()
    {
        var heightNorm = Mathf.InverseLerp(minY, maxY, transform.position.y);
    }

    public bool ShowLaserPointer
    {
        get
        {
            return false;
        }
    }
}
