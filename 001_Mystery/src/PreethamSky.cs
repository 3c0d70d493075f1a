using UnityEngine;

/// <summary>
/// The sky by Preetham's analytic daylight model: the Perez distribution for the sun at zenith
/// angle sunTheta and azimuth sunPhi (radians) through a haze of the given turbidity. Each frame it
/// hands these to the sky shader, gives Sky the model's colour to project onto the spherical
/// harmonics, scaled by coefficientsScale, and keeps the sky's mean colour, hue shifted, in
/// averagedSky.
/// </summary>
public class PreethamSky : Sky {
    public float sunTheta = 1f;
    public float sunPhi;
    public float turbidity = 2f;
    public float sunScale = 1f;
    public float skyboxBrightness = 1f;
    public float coefficientsScale = 1f;

    public Color averagedSky;

    // Perez coefficients A to E of luminance Y and chromaticity x and y, each a + b * turbidity.
    static readonly float[,] perezY = { { 0.1787f, -1.4630f }, { -0.3554f, 0.4275f }, { -0.0227f, 5.3251f }, { 0.1206f, -2.5771f }, { -0.0670f, 0.3703f } };
    static readonly float[,] perezX = { { -0.0193f, -0.2592f }, { -0.0665f, 0.0008f }, { -0.0004f, 0.2125f }, { -0.0641f, -0.8989f }, { -0.0033f, 0.0452f } };
    static readonly float[,] perezYc = { { -0.0167f, -0.2608f }, { -0.0950f, 0.0092f }, { -0.0079f, 0.2102f }, { -0.0441f, -1.6537f }, { -0.0109f, 0.0529f } };

    // Zenith chromaticity: rows for turbidity squared, turbidity and 1; columns for theta cubed,
    // squared, theta and 1.
    static readonly float[,] zenithX = { { 0.00166f, -0.00375f, 0.00209f, 0f }, { -0.02903f, 0.06377f, -0.03202f, 0.00394f }, { 0.11693f, -0.21196f, 0.06052f, 0.25886f } };
    static readonly float[,] zenithY = { { 0.00275f, -0.00610f, 0.00317f, 0f }, { -0.04214f, 0.08970f, -0.04153f, 0.00516f }, { 0.15346f, -0.26756f, 0.06670f, 0.26688f } };

    Vector3 SunDirection {
        get { return new Vector3(Mathf.Sin(sunTheta) * Mathf.Cos(sunPhi), Mathf.Cos(sunTheta), Mathf.Sin(sunTheta) * Mathf.Sin(sunPhi)); }
    }

    Color skySum;

    // Update asks for the sky along each of its sample directions once a frame; the colours are
    // summed here for their mean, and handed on scaled for the harmonics.
    protected override Vector3 ComputeSky(Vector3 ray) {
        Color c = SkyColor(ray);
        skySum += c;
        return new Vector3(c.r, c.g, c.b) * coefficientsScale;
    }

    void LateUpdate() {
        material.SetVector("_SunDirection", SunDirection);
        material.SetFloat("_Turbidity", turbidity);
        material.SetFloat("_SunScale", sunScale);
        material.SetFloat("_Brightness", skyboxBrightness);
        material.SetFloat("_HueShift", hueShift);

        float h, s, v;
        Color.RGBToHSV(skySum * (1f / shSamples.Count), out h, out s, out v);
        averagedSky = Color.HSVToRGB((h + hueShift) % 1f, s, v);
        skySum = Color.black;
    }

    /// <summary>
    /// The model's linear RGB looking along direction (y up), with the zenith's luminance at
    /// skyboxBrightness; below the horizon it is the horizon's.
    /// </summary>
    Color SkyColor(Vector3 direction) {
        Vector3 sun = SunDirection;
        float cosTheta = Mathf.Max(direction.normalized.y, 0.01f);
        float gamma = Mathf.Acos(Mathf.Clamp(Vector3.Dot(direction.normalized, sun), -1f, 1f));
        float theta = sunTheta;

        float luminance = skyboxBrightness * Perez(perezY, cosTheta, gamma) / Perez(perezY, 1f, theta);
        float x = Zenith(zenithX, theta) * Perez(perezX, cosTheta, gamma) / Perez(perezX, 1f, theta);
        float y = Zenith(zenithY, theta) * Perez(perezYc, cosTheta, gamma) / Perez(perezYc, 1f, theta);
        if (y <= 0f) return Color.black;

        float X = x / y * luminance, Z = (1f - x - y) / y * luminance;
        return new Color(
            Mathf.Max(0f, 3.2406f * X - 1.5372f * luminance - 0.4986f * Z),
            Mathf.Max(0f, -0.9689f * X + 1.8758f * luminance + 0.0415f * Z),
            Mathf.Max(0f, 0.0557f * X - 0.2040f * luminance + 1.0570f * Z));
    }

    float Perez(float[,] k, float cosTheta, float gamma) {
        float a = k[0, 0] * turbidity + k[0, 1], b = k[1, 0] * turbidity + k[1, 1], c = k[2, 0] * turbidity + k[2, 1];
        float d = k[3, 0] * turbidity + k[3, 1], e = k[4, 0] * turbidity + k[4, 1];
        float cosGamma = Mathf.Cos(gamma);
        return (1f + a * Mathf.Exp(b / cosTheta)) * (1f + c * Mathf.Exp(d * gamma) + e * cosGamma * cosGamma);
    }

    float Zenith(float[,] m, float theta) {
        float t = turbidity, result = 0f;
        float[] ts = { t * t, t, 1f };
        float[] thetas = { theta * theta * theta, theta * theta, theta, 1f };
        for (int row = 0; row < 3; row++) {
            for (int col = 0; col < 4; col++) result += ts[row] * m[row, col] * thetas[col];
        }
        return result;
    }
}
