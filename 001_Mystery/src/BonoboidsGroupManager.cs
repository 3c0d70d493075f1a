/*
 * Turns controller or mouse input into an attractor point that captured boid groups follow, and
 * otherwise places groups relative to the camera. OnRayUpdated, reached through the ray listener
 * registered in Start, puts the attractor along the controller ray at a pad-controlled distance
 * and keeps it above the terrain. Update handles the mouse path and button release.
 * EnableAttractor and DisableAttractor switch every group's source blend target, the texture
 * crossfade and the trail together, so they must stay paired.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BonoboidsGroupManager : MonoBehaviour, IRayListener
{

    public BonoboMain main;

    public BonoboidsTexture textures;

    public MultiGPUBoids boidSource;

    public Action wavesComplete;
    public Action<int> waveTriggered;

    public Action<float, int> wavesProgress;
    public Action<int> waveCaptured;
    public Action<int> resetWaveCaptured;
    public Action<bool, int> attractorTargeted;

    /// <summary>
    /// Only the first numGroupsActive groups follow the attractor, so this must not exceed
    /// groups.Count.
    /// </summary>
    public int numGroupsActive = 1;

    public GameObject cameraGroup;
    public Vector3 capturedFlockOffset;
    public Vector3 uncapturedFlockOffset;
    public float attractorControlDistance = 20f;
    public bool flockCapturedToCamera = true;
    public bool flockUncapturedFarAway = true;

    public List<BonoboidsGroup> groups;

    public float groupCurlFrequency = 0.02f;
    public float groupCurlScale = 0.2f;

    public float groupFormationCrossfade;

    public bool rayPointerOverFormation;

    public Vector3 attractorPosition;
    public Vector2 normalisedAttractor;
    public BonoboAttractorTrail attractorTrail;
    public SphericalGPUBoids attractorLeaderBoids;

    public Color attractorLightColor = Color.white;
    public float attractorLightIntensity = 0.1f;
    public bool attractorEnabled;

    /// <summary>
    /// Set to sourceBType when the attractor turns on.
    /// </summary>
    MultiGPUBoids.SourceType previousSource = MultiGPUBoids.SourceType.Noisy;
    public float attractorGroupLerpSpeed = 0.01f;
    /// <summary>
    /// Counts calls to getMinHeightAtPosition between fresh terrain samples.
    /// </summary>
    public int terrainUpdateFrameInterval = 5;
    float lastTerrainHeight;
    float currentTerrainHeight;
    int terrainUpdateCount;

    public bool MOUSE_CONTROL_MODE;

    void Awake()
    {
    }

    void Start()
    {
        // If registration throws any exception, mouse control takes over.
        try
        {
            Controller.AddRayListener(this);

        }
        catch (Exception)
        {
            Debug.LogWarning("Controller not found. This may make BonoboidsGroupManager unhappy.");
            MOUSE_CONTROL_MODE = true;
        }
    }

    public void OnRayUpdated(Ray ray)
    {
        // Holding click drives the attractor; releasing it turns the attractor off once.
        if (GvrController.ClickButton)
        {
            if (!rayPointerOverFormation)
            {
                rayPointerOverFormation = true;
            }

            if (!attractorEnabled)
            {
                attractorPosition = Vector3.zero;
                EnableAttractor();
            }

            float dist = attractorControlDistance;
            // This works out to 2 × pad y × distance: with a distance of 20, pad y of 1 gives 40,
            // 0.5 gives 20, and 0 clamps to the minimum of 2.
            dist += (1f - (1f - Controller.PadXY.y) * 2f) * attractorControlDistance;
            dist = Mathf.Max(dist, attractorControlDistance * 0.1f);
            attractorPosition = ray.GetPoint(dist);
            float minHeight = getMinHeightAtPosition(attractorPosition);
            // Lifts the attractor so it stays at or above the smoothed ground height.
            attractorPosition.y = Mathf.Max(minHeight, attractorPosition.y);
            attractorTrail.SetPosition(attractorPosition);
            attractorTrail.SetColour(attractorLightColor);
            CapturedGroupsMoveToAttractor();
        }
        else
        {
            if (attractorEnabled)
            {
                DisableAttractor();
                rayPointerOverFormation = false;
            }
        }
    }

    void EnableAttractor()
    {
        attractorEnabled = true;
        previousSource = boidSource.sourceBType;
        SetBlendOnAllGroups(1f);
        textures.sourceCrossfade = 1f;
        attractorTrail.TrailOn();
    }

    void DisableAttractor()
    {
        attractorEnabled = false;
        main.controllerMode = BonoboMain.ControllerMode.Idle;
        SetBlendOnAllGroups(0f);
        boidSource.sourceBWeight = -0.1f;
        textures.sourceCrossfade = 0f;
        attractorTrail.TrailOff();
    }

    void CapturedGroupsMoveToAttractor()
    {
        // The leader direction comes from group 0 only, rotated by sourceBTransform's local
        // rotation, so groups must not be empty.
        attractorLeaderBoids.attractorDirection = boidSource.sourceBTransform.localRotation * groups[0].motionDirection;
        attractorLeaderBoids.noiseAttractorBlend = 1f - groups[0].stability;

        for (int i = 0; i < numGroupsActive; i++)
        {
            if (groups[i].captured)
            {
                // Each captured group moves a fixed fraction of the remaining distance per call.
                groups[i].transform.position = Vector3.Lerp(groups[i].transform.position, attractorPosition, attractorGroupLerpSpeed);
            }
        }
    }

    void Update()
    {
        if (MOUSE_CONTROL_MODE || main.steering.mouseControl)
        {
            if (Input.GetMouseButton(0))
            {
                if (!attractorEnabled)
                {
                    EnableAttractor();
                    Debug.Log("attractor enabled by mouse");
                }
                    

                // The mouse attractor sits 10 units along world forward from the camera's local
                // position, whatever way the camera faces.
                attractorPosition = Camera.main.transform.localPosition + Vector3.forward * 10f;
                attractorTrail.SetPosition(attractorPosition);
                attractorTrail.SetColour(attractorLightColor);
                CapturedGroupsMoveToAttractor();

            }
            else
            {
                if (attractorEnabled)
                {
                    DisableAttractor();
                        Debug.Log("attractor disabled by mouse");
                }
                    
            }
        }
        else
        {
            if (attractorEnabled)
            {
                // A released controller button is also caught here, not only in OnRayUpdated.
                if (!GvrController.ClickButton)
                {
                    DisableAttractor();
                }
                else
                {
                }
            }
            else
            {
                // update group curliness
                for (int i = 0; i < groups.Count; i++)
                {
                    // Curl settings are pushed to every group only while no attractor is active.
                    groups[i].noiseFrequency = groupCurlFrequency;
                    groups[i].noiseScale = groupCurlScale;
                }
            }
        }

        // While the attractor is off, captured groups ease 1% per frame toward the camera offset,
        // and uncaptured ones jump straight to their far offset.
        if (flockCapturedToCamera && !attractorEnabled)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].captured)
                {
                    groups[i].transform.position = Vector3.Lerp(groups[i].transform.position, Camera.main.transform.position + capturedFlockOffset, 0.01f);
                }
                else
                {
                    if (flockUncapturedFarAway)
                    {
                        groups[i].transform.position = Camera.main.transform.position + uncapturedFlockOffset;
                    }
                }

            }
        }
    }

    public void SetBlendOnAllGroups(float blend)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].sourceBlendTarget = blend;
        }
    }

    public void SetFormationScaleOnAllGroups(float scale)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].formationScaleTarget = scale;
        }
    }

    public void SetBlendFeatherOnAllGroups(float feather)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].blendFeather = feather;
        }
    }

    public bool ShowLaserPointer
    {
        get
        {
            // True while either button is held, whichever control mode is active.
            return GvrController.ClickButton || Input.GetMouseButton(0);
        }
    }

    /// <summary>
    /// Returns the higher of the sands and terrain heights, eased over calls. Each surface is
    /// skipped when its GetMaxZ is not positive or the point lies beyond its maxZ.
    /// </summary>
    float getMinHeightAtPosition(Vector3 basePosition)
    {
        // A fresh sample is taken once the counter passes the interval, and the counter then
        // restarts at 0; with an interval of 5, sampling happens every seventh call.
        if (terrainUpdateCount > terrainUpdateFrameInterval)
        {
            terrainUpdateCount = 0;
            float sandsHeight = 0f;
            float terrainHeight = 0f;
            if (main.sands.GetMaxZ() > 0f)
            {
                sandsHeight = main.sands.EvaluateHeight(basePosition.x, basePosition.z);
            }
            if (main.terrain.GetMaxZ() > 0f)
            {
                float depression = 0f;
                terrainHeight = main.terrain.EvaluateHeight(basePosition.x, basePosition.z, out depression, 4);
            }

            // float.MinValue makes an out-of-range surface lose the Max; if both are out of range,
            // the target height becomes float.MinValue.
            if (basePosition.z > main.sands.maxZ) { sandsHeight = float.MinValue; }
            if (basePosition.z > main.terrain.maxZ) { terrainHeight = float.MinValue; }
            lastTerrainHeight = Mathf.Max(sandsHeight, terrainHeight);
        }
        else
        {
            terrainUpdateCount++;
        }

        // The lerp factor grows with the counter: with an interval of 5, count 1 gives 0.2, and
        // count 6 gives 1.2, which Lerp clamps to 1. Right after a sample the count is 0, so the
        // height holds still for that call.
        currentTerrainHeight = Mathf.Lerp(currentTerrainHeight, lastTerrainHeight,
            (float)terrainUpdateCount / (float)terrainUpdateFrameInterval);
        return currentTerrainHeight;
    }
}
