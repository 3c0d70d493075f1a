using UnityEngine;

/// <summary>
/// A stage's settings for one particle or line tunnel.
/// </summary>
[System.Serializable]
public struct ParticleTunnelSettings
{
    public bool visible;
    public float length;
    public float beats;
    public float displacement;
    public bool organFilterToDisplacement;
    public float radiusX;
    public float radiusY;
    public TunnelLFOSettings radiusXSettings;
    public TunnelLFOSettings radiusYSettings;
    [Range(0f, 1f)]
    public float fogFraction;
    public float normalFeather;
    public float particleRadius;
    public float particleMaxScale;
    public float lineenes;
    public float rotation;
    public float rotationSpeed;
    public float sides;
    public int everyOther;
    public CarTunnelTextureSettings texSettings;
}

/// <summary>
/// A stage's settings for one CarLFO.
/// </summary>
[System.Serializable]
public struct TunnelLFOSettings
{
    public CarLFOType type;
    public float lfoSpeed;
    public float amplitude;
}
