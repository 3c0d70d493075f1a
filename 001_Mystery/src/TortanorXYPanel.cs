/*
 * Keeps one trigger within a square of half-size maxOffset around this panel's origin and maps its
 * local offset to and from a 0..1 value per axis, where -maxOffset gives 0 and +maxOffset gives 1.
 * Horizontal and Vertical modes hold the other axis at its centre. SetValue drives the trigger
 * through the same follower the ray uses. Hide deactivates the panel 3 seconds later unless Show
 * is called first.
 */
using System.Collections.Generic;

using UnityEngine;

using System;
using DG.Tweening;
using MonsterLove.Data;
using MonsterLove.StateMachine;

/// <summary>
/// Drag surface for one trigger. While the trigger is Selected, the controller ray is projected
/// onto a plane facing the camera, clamped, and passed to the trigger's SmoothFollow. Every frame,
/// until the follower has come to rest after a release, the trigger's actual position is reported
/// through Changed as 0..1 per axis.
/// </summary>
public class TortanorXYPanel : MonoBehaviour, IRayListener
{
    public Modes mode;
    public Vector2 initValue;
    public float maxOffset;

    public Transform cameraTransform;


    public event Action<Vector2> Changed;

    TortanorTrigger trigger;
    SmoothFollow follower;
    Plane plane;

    Vector3 origin;
    /// <summary>
    /// Follower position from the previous frame, used by Update to detect that the trigger has
    /// stopped moving.
    /// </summary>
    Vector3 restPosition;

    List<Tween> tweens = new List<Tween>();

    public enum Modes
    {
        Horizontal,
        Vertical,
        XY
    }

    void Awake()
    {
        trigger = GetComponentInChildren<TortanorTrigger>();

        follower = trigger.GetComponent<SmoothFollow>();

        origin = transform.position;

        // The plane faces the camera, and the panel's forward points away from the camera, so
        // local x and y lie in that plane.
        var normal = cameraTransform.position - transform.position;

        normal.Normalize();
        plane = new Plane(normal, origin);

        transform.forward = normal * -1f;

        // Sets the position directly instead of through the follower, so the trigger starts at
        // initValue without gliding there.
        SetValueImmediate(initValue);

        trigger.state.Bind(OnStateChanged);
        this.enabled = trigger.state.Value == TortanorTrigger.States.Selected;
    }

    /// <summary>
    /// Selecting enables the panel, which also adds the ray listener through OnEnable. Update
    /// disables it once the trigger is no longer Selected and the follower has come to rest.
    /// </summary>
    void OnStateChanged(TortanorTrigger.States state)
    {
        if (state == TortanorTrigger.States.Selected) this.enabled = true;
    }

    void OnEnable()
    {
        Controller.AddRayListener(this);
    }

    void OnDisable()
    {
        Controller.RemoveRayListener(this);
    }

    public void OnRayUpdated(Ray ray)
    {
        float rayDist;
        if (trigger.state.Value == TortanorTrigger.States.Selected && plane.Raycast(ray, out rayDist))
        {
            var hitPoint = ray.GetPoint(rayDist);

            var originTS = (transform.position);

            // Clamping is done in panel-local space as a per-axis box. For example, with maxOffset
            // 0.5 a hit at local (0.8, -0.2) becomes (0.5, -0.2), and Horizontal mode then makes
            // it (0.5, 0).
            var possibleNewPos = transform.InverseTransformPoint(hitPoint);

            possibleNewPos.x = Mathf.Clamp(possibleNewPos.x, -maxOffset, maxOffset);
            possibleNewPos.y = Mathf.Clamp(possibleNewPos.y, -maxOffset, maxOffset);

            switch (mode)
            {
                case Modes.Horizontal:
                    possibleNewPos.y = 0;
                    break;
                case Modes.Vertical:
                    possibleNewPos.x = 0;
                    break;
            }

            var possibleNewPosWS = transform.TransformPoint(possibleNewPos);

            follower.SetTargetPos(possibleNewPosWS);
        }
    }

    /// <summary>
    /// Broadcasts before checking for rest, so the final resting position is still reported in the
    /// frame the panel turns itself off.
    /// </summary>
    void Update()
    {
        BroadcastChange();
        if (trigger.state.Value != TortanorTrigger.States.Selected && follower.transform.position == restPosition) this.enabled = false;
        restPosition = follower.transform.position;
    }

    void SetValueImmediate(Vector2 value)
    {
        var newPos = new Vector3();

        // With maxOffset 0.5, a value of (0.25, 1) gives local (-0.25, 0.5) in XY mode and (-0.25,
        // 0) in Horizontal mode.
        if (mode != Modes.Vertical)
            newPos.x = Mathf.Lerp(-maxOffset, maxOffset, value.x);
        if (mode != Modes.Horizontal)
            newPos.y = Mathf.Lerp(-maxOffset, maxOffset, value.y);

        trigger.transform.localPosition = newPos;
    }

    /// <summary>
    /// Uses the same mapping as SetValueImmediate but moves the trigger through its follower so
    /// that it glides. It then reports the follower's current position, not the new target.
    /// </summary>
    public void SetValue(Vector2 value)
    {
        var newPos = new Vector3();

        if (mode != Modes.Vertical)
            newPos.x = Mathf.Lerp(-maxOffset, maxOffset, value.x);
        if (mode != Modes.Horizontal)
            newPos.y = Mathf.Lerp(-maxOffset, maxOffset, value.y);

        follower.SetTargetPos(transform.TransformPoint(newPos));

        BroadcastChange();
    }

    void BroadcastChange()
    {
        // Reads where the trigger actually is, so the values lag the target while it moves.
        // InverseLerp clamps each axis to 0..1, and a centred axis reads 0.5.
        var triggerPosInSelfSpace = transform.InverseTransformPoint(follower.transform.position);
        Vector2 triggerPosNormalized;

        triggerPosNormalized.x = Mathf.InverseLerp(-maxOffset, maxOffset, triggerPosInSelfSpace.x);
        triggerPosNormalized.y = Mathf.InverseLerp(-maxOffset, maxOffset, triggerPosInSelfSpace.y);


        Changed.Dispatch(triggerPosNormalized);
    }

    public bool ShowLaserPointer
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Cancels any pending deactivation from an earlier Hide, so a quick hide followed by a show
    /// leaves the panel active.
    /// </summary>
    public void Show()
    {
        GetComponentInChildren<TortanorTrigger>().Show();

        for (int i = 0; i < tweens.Count; i++)
        {
            Tween tween = tweens[i];
            tween.Kill();
        }
        tweens.Clear();
    }

    public void Hide()
    {
        // The true argument finds the trigger even when its object is inactive.
        GetComponentInChildren<TortanorTrigger>(true).Hide();

        // Each Hide queues its own delayed call, and all of them are killed by the next Show.
        tweens.Add(DOVirtual.DelayedCall(3f, () =>
        {
            gameObject.SetActive(false);
        }));
    }
}
