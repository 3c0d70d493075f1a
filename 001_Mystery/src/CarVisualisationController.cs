/*
 * Serializable settings structs for tick emitters, an outer sphere, tunnel textures and
 * hyperspace. CarTunnelTextureSettings is nested inside both the sphere and the hyperspace
 * settings, so one texture layout serves both.
 */
using System;
using DG.Tweening;
using UnityEngine;
using MonsterLove.StateMachine;

#region STRUCTS

[System.Serializable]
public struct CarTickEmitterSettings
{
    public bool active;
    public Gradient tickGradient;
    public float trailTime;
    public float wiggleAmplitude;
    public float wiggleSpeed;
    public Vector3 wiggleDirection;
    public Vector3 tickOrigin;
}

[System.Serializable]
public struct CarOuterSphereSettings
{
    public float radius;
    public CarTunnelTextureSettings texSettings;
    public bool visible;
}

[System.Serializable]
public struct CarTunnelTextureSettings
{
    /// <summary>
    /// Range only limits the Inspector slider; values assigned from code are not clamped.
    /// </summary>
    [Range(0f, 1f)]
    public float alpha;
    public bool splatBlack;
    public bool enableAlphaEnv;

    //blending texture settings
    [Range(0f, 1f)]
    public float blend;
    public float blendLFOSpeed;

    /// <summary>
    /// Two textures, each with its own speed, alongside the blend value and its LFO speed.
    /// </summary>
    public Texture2D texA;
    public Texture2D texB;
    [Range(1f, 10f)]
    public float speedA;
    [Range(1f, 10f)]
    public float speedB;
}

[System.Serializable]
public struct CarHyperspaceSettings
{
    public bool mirror;
    public float tunnelLength;
    [Range(0f, 2f)]
    public float speed;
    [Range(0f, 6.29f)]
    public float angle;
    [Range(0f, 2f)]
    public float angleSpread;
    /// <summary>
    /// Angle LFO settings are held next to the fixed angle and its spread.
    /// </summary>
    public TunnelLFOSettings angleLFOSettings;
    public float radius;
    public float radiusSpread;
    public float length;
    public float width;
    [Range(0f, 1f)]
    public float fogFraction;
    public int everyOther;
    public CarTunnelTextureSettings texSettings;
    public bool visible;
}

#endregion // structs
