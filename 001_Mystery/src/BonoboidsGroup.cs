/*
 * Holds per-group state that other components read and steer. They set target values, and Update
 * eases the public read-only blend, crossfade and formation scale toward those targets by a fixed
 * fraction each frame. Update also measures how far the transform moved since the last frame and
 * exposes motionDirection and a stability value. Stability drops at once with fast motion and
 * recovers slowly.
 */
using UnityEngine;
using System;

public class BonoboidsGroup : MonoBehaviour
{

    public GameObject debugBox;

    public Vector3 wobbleAmount;
    public Vector3 wobbleSpeed;
    public float wobbleStrength;

    public bool captured;
    public float formationScaleTarget;
    public float formationStrength = 1f;
    float _formationScale;
    public float formationScale { get { return _formationScale; } }


    [Header("Used in multiGPUBoids 0 : Source A, 1 : Source B")]
    public float sourceBlendTarget;
    float _sourceBlend;

    public float sourceBlend { get { return _sourceBlend; } }

    float textureCrossfadeTarget;
    float _textureCrossfade;

    public float noiseFrequency;
    public float noiseScale;
    [Header("Used in multiGPUBoids 0 : as sourceBlend, > 0 : feather sourceA/B within individual boids in group")]
    public float blendFeather;


    public float textureCrossfade { get { return _textureCrossfade; } }

    public float spin;

    public bool hardReset;

    public Vector3 motionDirection = Vector3.zero;
    public float stability = 1f;
    

    float seed;

    Vector3 lastPosition = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        // Random phase in [0, 2π), chosen once per group.
        seed = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
    }

    public void SetCaptured()
    {
        captured = true;
        formationScaleTarget = 1f;
    }

    // Update is called once per frame
    void Update()
    {
        // update our values
        if (_sourceBlend < sourceBlendTarget)
        {
            // The blend rises ten times faster than it falls: each frame it closes 1% of the gap
            // going up and 0.1% going down, so the rate depends on frame rate.
            _sourceBlend = Mathf.Lerp(_sourceBlend, sourceBlendTarget, 0.01f);
        }
        else
        {
            _sourceBlend = Mathf.Lerp(_sourceBlend, sourceBlendTarget, 0.001f);
        }
        _textureCrossfade = Mathf.Lerp(_textureCrossfade, textureCrossfadeTarget, 0.01f);
        _formationScale = Mathf.Lerp(_formationScale, formationScaleTarget, 0.01f);

        // update motionDirection
        motionDirection = (transform.position - lastPosition).normalized;
        // Movement per frame passes through a smoothstep from 0 to 2 units, so moving 2 or more
        // gives speed 1 and instability 0.
        float speed = MathfUtils.Smoothstep(0f, 2f, Vector3.Distance(transform.position, lastPosition));
        float instability = Mathf.Clamp01((1f - speed));
        // Stability drops instantly but recovers 10% of the gap per frame: 0.2 moving toward an
        // instability of 1 becomes 0.28.
        if (stability > instability)
        {
            stability = instability;
        }
        else
        {
            stability = Mathf.Lerp(stability, instability, 0.1f);
        }
        lastPosition = transform.position;
    }
}
