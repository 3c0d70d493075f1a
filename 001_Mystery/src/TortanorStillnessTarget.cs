/*
 * Drives the stillness ring and rotating graphic from the view model. The visible and showTarget
 * bindings reset the speed cap and fade the ring in and out. Each movement value sets the ring's
 * alpha and width and spins the graphic. When movement falls to 0.1 or below, the spin decelerates
 * steadily so the graphic comes to rest near a quarter-turn plus targetRotation.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TortanorStillnessTarget : MonoBehaviour
{
    public TortanorStillnessVModel model;

    public Transform graphic;

    public float minScale;
    public float maxScale;
    public float minSpeed;
    public float maxSpeed;
    private float _speedLimit;

    private bool targetVisible;

    [Range(0,1)]
    public float DEBUG_VALUE;
    public bool DESIGN_MODE;

    public float targetRotation;

    private float _lockedSpeed;
    private float _lockedDecel;
    public bool speedIsLocked;

    public AnimationCurve targetCurve;

    private TortanorTargetAnimator targetAnimator;

    public TortanorRing ring;

    private void Awake()
    {
        targetAnimator = GetComponentInChildren<TortanorTargetAnimator>();
        model.visible.Bind(OnVisibleChanged);
        model.showTarget.Bind(OnShowTargetChanged);
        ring.material.SetFloat("_Alpha", 0f);
    }

    private void OnVisibleChanged(bool isEnabled)
    {
        if (isEnabled)
        {
            ring.material.SetFloat("_Alpha", 0f);
            // Resetting the cap makes the spin ramp up again from zero after each show or hide.
            _speedLimit = 0f;
        }
        else
        {
            _speedLimit = 0f;
        }
    }

    private void OnShowTargetChanged(bool showTarget)
    {
        if (showTarget && !targetVisible)
        {
            // animate target in
            targetVisible = true;
            ring.material.DOFloat(1, "_Alpha", 2.0f);
            // Steps the ring 0.5 units back, then eases it forward to z = 0 with an overshoot.
            ring.gameObject.transform.localPosition += Vector3.forward * -0.5f;
            ring.gameObject.transform.DOLocalMoveZ(0, 1f).SetEase(Ease.OutBack);
        }
        else if (!showTarget && targetVisible)
        {
            // animate target out
            targetVisible = false;
            ring.material.DOFloat(0, "_Alpha", 2.0f);
        }
    }

    private void OnEnable()
    {
        model.movement.Bind(OnMovementChanged);
    }

    private void OnDisable()
    {
        model.movement.Unbind(OnMovementChanged);
    }

    private void OnMovementChanged(float val)
    {
        // Design mode replaces the live value with the inspector slider. Otherwise the slider
        // mirrors the live value.
        if (DESIGN_MODE)
        {
            val = DEBUG_VALUE;
        }
        else
        {
            DEBUG_VALUE = val;   
        }
       
        ring.material.SetFloat("_Alpha", 1 - val);

        ring.width = Mathf.Lerp(minScale, maxScale, targetCurve.Evaluate(val));

        // Each callback moves the cap 1% of the remaining gap toward maxSpeed. With maxSpeed 100
        // and the cap at 0, that gives 1, then 1.99, and so on.
        _speedLimit = Mathf.Lerp(_speedLimit, maxSpeed, 0.01f);

        if (val > 0.1f)
        {
            float speed = Mathf.Lerp(minSpeed, maxSpeed, val);
            speed = Mathf.Min(speed, _speedLimit);
            graphic.Rotate(0f, speed * Time.deltaTime, 0f);
            speedIsLocked = false;
        }
        else
        {
            // The stop profile is computed once per still period. It is reset only when movement
            // rises above 0.1 again.
            if (!speedIsLocked)
            {
                speedIsLocked = true;
                float curYRotation = graphic.localRotation.eulerAngles.y;
                // For a y rotation of 30 and targetRotation 0, this gives 90 - 30 = 60 degrees
                // left to turn.
                float degreesToStop = 90f - curYRotation % 90f + targetRotation;
                _lockedSpeed = Mathf.Lerp(minSpeed, maxSpeed, val);
                // Constant deceleration from v² = 2ad. For a speed of 20 and 60 degrees, this
                // gives -400 / 120 ≈ -3.33 degrees per second squared.
                _lockedDecel = -_lockedSpeed * _lockedSpeed / (2f * degreesToStop); 
            }
            if (_lockedSpeed > 0f)
            {
                graphic.Rotate(0f, _lockedSpeed * Time.deltaTime, 0f);
                _lockedSpeed += _lockedDecel * Time.deltaTime;
            }
        }
    }
}
