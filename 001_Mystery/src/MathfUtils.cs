using UnityEngine;

/// <summary>
/// Maths as the shaders do it.
/// </summary>
public static class MathfUtils {

    /// <summary>
    /// The shaders' smoothstep: 0 at edge0, 1 at edge1, eased between. Edges may be reversed
    /// (edge0 > edge1) to give a falling ramp.
    /// </summary>
    public static float Smoothstep(float edge0, float edge1, float x) {
        float t = Mathf.Clamp01((x - edge0) / (edge1 - edge0));
        return t * t * (3f - 2f * t);
    }
}
