/*
 * Turns controller ray updates into a steering target and, each frame, eases the camera group
 * toward it within set limits. The camera tilts by its vertical movement, and the player avatar is
 * placed alongside. OnRayUpdated adds a step to target based on where the ray points. Update
 * clamps target back into the limits, so the next step starts from a legal position. If Controller
 * registration throws, mouseControl is switched on instead.
 */
using UnityEngine;
using System;

public class BonoboSteer : MonoBehaviour, IRayListener
{
    public BonoboMain main;

    public GameObject cameraGroup;
    public GameObject playerAvatar;

    public BonoboBorderGrid borderGrid;
    private float borderGridZPosition;
    private Material borderGridMaterial;

    public bool IS_STEERING = false;

    [SOIgnoreAttribute]
    public Vector3 target = Vector3.zero;

    public float instantaneousLerpStrength;
    private float previousInstantaneousYLimit;

    public float tiltScale;
    [SOIgnoreAttribute]
    public float pitch;
    [SOIgnoreAttribute]
    public float roll;
    [SOIgnoreAttribute]

    public float yaw;
    [Range(0f, 1f)]
    [SOIgnoreAttribute]
    public float normalisedHeight;

    public bool freezeY;
    public bool freezeX;

    public bool mouseControl;

    public Vector3 avatarCameraOffset = Vector3.zero;
    public Vector3 avatarLookTargetOffset = Vector3.zero;
    public Vector3 avatarLookTargetScale = Vector3.one;
    private Vector3 avatarLookAt = Vector3.zero;

    [SOIgnoreAttribute]
    public float terrainMinCurveFraction = 0.2f;
    [SOIgnoreAttribute]
    public float terrainMaxCurveFraction = 0.9f;

    [Range(0f, 100f)]
    public float xLimit = 50.0f;

    [Range(2f, 100f)]
    public float yLimitHigh = 50.0f;
    [Range(0f, 100f)]
    public float yLimitLow = 50.0f;

    public float temporaryYLimitLow = -500f;

    // the lerp factor between current position and target position of the camera
    [Range(0f, 1f)]
    public float cameraLerpStrength = 0.1f;
    // the lerp factor between current position of target and derired position of target based on steering input
    public Vector3 steeringUpdateStrength = Vector3.one;
    /// <summary>
    /// Scales each steering step; eased toward 1, or toward 0.75 while the boid attractor is
    /// enabled.
    /// </summary>
    private float _steeringModeSmoothingScale = 1.0f;

    public float steeringRayDistance = 10.0f;

    public Vector3 steeringVec = Vector3.zero;

    public Vector3 previousSteeringDirection = Vector3.zero;

    public float terrainAvoidHeight = 2;

    // Use this for initialization
    private void Start()
    {
        try {
            Controller.AddRayListener(this);
        } catch (Exception) {
            Debug.LogWarning("Controller not found. This may make BonoboidsGroupManager unhappy.");
            this.mouseControl = true;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(this.avatarLookAt, 1);
    }

    public void OnRayUpdated(Ray ray)
    {

        // Each call covers 10% of the remaining gap, so mode changes blend in over several
        // updates.
        if (!main.boidGroups.attractorEnabled)
        {
            _steeringModeSmoothingScale = Mathf.Lerp(_steeringModeSmoothingScale, 1.0f, 0.1f);
        }
        else
        {
            _steeringModeSmoothingScale = Mathf.Lerp(_steeringModeSmoothingScale, 0.75f, 0.1f);
        }


        Vector3 rayPoint = ray.GetPoint(steeringRayDistance);

        rayPoint -= cameraGroup.transform.position;

        steeringVec = target;

        // The ray point's offset from the camera group, divided by steeringRayDistance, gives a
        // direction component of roughly -1..1. It is scaled here to the x range and the larger of
        // the y limits.
        steeringVec.x = (rayPoint.x / steeringRayDistance) * xLimit;
        steeringVec.y = (rayPoint.y / steeringRayDistance) * Mathf.Max(Mathf.Abs(yLimitHigh), Mathf.Abs(yLimitLow)); 

        float distFromYLimit = 0.01f;
        if (steeringVec.y > 0)
        {
            distFromYLimit = Mathf.Abs(target.y - yLimitHigh);
        }
        else
        {
            distFromYLimit = Mathf.Abs(target.y - yLimitLow);
        }
        distFromYLimit = Mathf.Max(0.01f, distFromYLimit);     
        // Steps toward a limit shrink within 5 units of it. Two units below yLimitHigh, an upward
        // step is scaled by 2 / 5 = 0.4. The 0.01 floor still leaves a tiny step at or past the
        // limit.
        if (distFromYLimit < 5)
        {
            steeringVec.y *= (distFromYLimit / 5);
        }
        

        float distFromXLimit = 0.01f;

        if (steeringVec.x > 0)
        {
            distFromXLimit = xLimit - target.x;
        }
        else
        {
            distFromXLimit = target.x + xLimit;
        }
        distFromXLimit = Mathf.Max(0.01f, distFromXLimit);        
        if ( distFromXLimit < 5)
        {
            steeringVec.x *= (distFromXLimit / 5);
        }


        if (freezeX)
        {
            steeringVec.x = 0;
        }
        if (freezeY)
        {
            steeringVec.y = 0;
        }

        // steeringVec is a per-update increment, so target accumulates steps rather than jumping
        // to the ray.
        target += Vector3.Scale(steeringVec, steeringUpdateStrength) * _steeringModeSmoothingScale;
    }


    // Update is called once per frame
    private void Update()
    {
        Vector3 euler = GvrController.Orientation.eulerAngles;

        IS_STEERING = true;

        Vector3 constrainedTarget = target;
        constrainedTarget.x = Mathf.Clamp(constrainedTarget.x, -xLimit, xLimit);

        constrainedTarget.y = Mathf.Clamp(constrainedTarget.y, yLimitLow, yLimitHigh);
        // temporaryYLimitLow takes precedence over yLimitLow whenever it is the higher of the two.
        constrainedTarget.y = Mathf.Max(constrainedTarget.y, temporaryYLimitLow);
        target = constrainedTarget;

        borderGrid.steerPosition = constrainedTarget; 

        instantaneousLerpStrength = cameraLerpStrength;
        // The camera closes cameraLerpStrength of the remaining gap each frame; for example, 0.1
        // of a 10-unit gap is 1 unit.
        Vector3 newPos = Vector3.Lerp(cameraGroup.transform.localPosition, target,instantaneousLerpStrength);

        //Should really be pitch, not y but we don't wanna go full pitch
        float deltaSteering = newPos.y - cameraGroup.transform.localPosition.y;

        // Setting the reducedMotion preference to 1 keeps the camera level.
        if (PlayerPrefs.GetInt("reducedMotion") == 1)
        {
            deltaSteering = 0;
        }
        //Signed angle
        cameraGroup.transform.localRotation = Quaternion.AngleAxis(deltaSteering * tiltScale, new Vector3(1, 0, 0));

        cameraGroup.transform.localPosition = newPos;
        // 0 at yLimitLow and 1 at yLimitHigh, clamped between.
        normalisedHeight = Mathf.InverseLerp(yLimitLow, yLimitHigh, target.y);

        playerAvatar.transform.position = cameraGroup.transform.position + this.avatarCameraOffset;
        this.avatarLookAt = Vector3.Scale(target, this.avatarLookTargetScale) + this.avatarLookTargetOffset;
        playerAvatar.transform.LookAt(this.avatarLookAt);
    }

    public bool ShowLaserPointer
    {
        get
        {
            return false;
        }
    }
}
