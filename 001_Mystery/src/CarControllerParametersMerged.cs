/*
 * Serializable structs that set how each car input effect is shown. A CarEffectVisualisation ties
 * one CarInputEffect to static and fluid amounts, then nests separate blocks for the particle
 * tunnel, line tunnel, hyperspace and ticks. In the tunnel and hyperspace blocks, most values sit
 * right after a bool flag with a matching change prefix, so each value is kept as a flag and value
 * pair.
 */
using UnityEngine;

[System.Serializable]
public struct CarEffectVisualisation
{
    public CarInputEffect effect;
    public float staticAmount;
    public float fluidImpulseMagnitude;
    public float fluidDamping;
    public float fluidHeightDamping;

    /// <summary>
    /// Header only puts a labelled heading in the Unity Inspector; it does not change how the field
    /// is serialized.
    /// </summary>
    [Header("Particle Tunnel")]
    public CarEffectVisTunnelParams particleTunnelParams;

    [Header("Line Tunnel")]
    public CarEffectVisTunnelParams lineTunnelParams;

    [Header("Hyperspace")]
    public CarEffectVisHyperspaceParams hyperspaceParams;

    [Header("Ticks")]
    public CarEffectVisTickParams tickParams;

    // Hoops
    public bool armHoops;
    public int hoopBeats;

    // Dali
    public bool armDali;
    public int daliBeats;

    // Ticks
    public bool armTicks;

}

[System.Serializable]
public struct CarEffectVisTickParams
{
    public float wiggleAmplitude;
    public float wiggleSpeed;
    public float trailTime;
}


[System.Serializable]
public struct CarEffectVisTunnelParams
{
    public bool changeRadius;
    /// <summary>
    /// Stored as a Vector2, unlike the single float radius in the hyperspace block.
    /// </summary>
    public Vector2 tunnelRadius;
    public bool changeParticleRadius;
    public float particleRadius;
    public bool changeRotateSpeed;
    public float tunnelRotateSpeed;
    public bool changeDisplacement;
    public float displacement;
    public bool changeSides;
    public float tunnelSides;
    public bool changeLineeness;
    public float lineeness;
    public bool changeNormalFeather;
    public float normalFeather;
    public bool changeEveryOther;
    public int everyOther;
    public bool changeModFraction;
    public bool changeLength;
    public float tunnelLength;
    public bool changeTex;
    /// <summary>
    /// Reuses the texture settings struct that is also nested in the sphere and hyperspace
    /// settings.
    /// </summary>
    public CarTunnelTextureSettings particleTunnelTex;
}

[System.Serializable]
public struct CarEffectVisHyperspaceParams
{
    public bool changeRadius;
    public float radius;
    public bool changeRadiusSpread;
    public float radiusSpread;
    public bool changeAngleSpread;
    public float angleSpread;
    public bool changeWidth;
    public float width;
    public bool changeLength;
    public float length;
    public bool changeTunnelLength;
    public float tunnelLength;
    public bool changeTex;
    public bool controllerToAngle;
    public CarTunnelTextureSettings hyperspaceTex;
}
