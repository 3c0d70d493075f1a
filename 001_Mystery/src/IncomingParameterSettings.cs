/*
 * Serializable settings for drum hits and build progress. A drum hit names a channel and sets
 * tunnel alpha and particle and line sizes. It has bool flags that pick what it triggers or
 * resets.
 */
using UnityEngine;

[System.Serializable]
public struct CarDrumHitSettings
{
    public int channel;
    [Range(0f, 1f)]
    public float tunnelAlpha;
    /// <summary>
    /// The Inspector slider for particle size runs from 0 to 100.
    /// </summary>
    [Range(0f, 100)]
    public float particleSize;
    public float lineSize;
    public bool triggerKick;
    public bool triggerHoop;
    public bool triggerDali;
    public bool triggerFluid;
    public float fluidImpulseMagnitude;
    public bool rotateDali;
    public bool triggerLaser;
    public bool resetTunnelSplatRow;
    public bool resetSkyboxSplatRow;
    [Header("n.b this only works on drum hits")]
    public int beatInterval;
}

[System.Serializable]
public struct CarBuildProgressSettings
{
    public bool rotateTunnel;
    public float scaleTunnel;
    public float scaleTunnelLength;
    public float particleNormalFeather;
}
