/*
 * Keeps a low-resolution CPU copy of the tunnel's colours and projects it onto spherical harmonics
 * every frame. Start fixes a jittered grid of sphere directions, each storing its basis values for
 * the first nine coefficients, and creates a blank texture narrowed by downsample. Update first
 * writes the current row by blending the two splat textures at their current rows with splatBlend.
 * It then sums each sample's texel times its basis values into the red, green and blue coefficient
 * arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class TunnelSH : MonoBehaviour
{
    public TunnelTexture tunnelTexture;
    public Texture2D texture;
    public int downsample = 8;
    public int samples = 10;
    public float coefficientScale = 1f;

    private List<SHSample> shSamples;

    public float[] coefficientsR;
    public float[] coefficientsG;
    public float[] coefficientsB;

    // the band l of the spherical harmonic basis for each coefficient index.
    private static int[] lFromIndex =
    {
        0,    1, 1, 1,      2, 2, 2, 2, 2,      3, 3, 3, 3, 3, 3, 3,       4, 4, 4, 4, 4, 4, 4, 4,    4
    };
    // the order m within the band for each coefficient index.
    private static int[] mFromIndex =
    {
        0,    -1, 0, 1,     -2, -1, 0, 1, 2,    -3, -2, -1, 0, 1, 2, 3,    -4, -3, -2, -1, 0, 1, 2, 3, 4
    };

    // see eg http://en.wikipedia.org/wiki/Associated_Legendre_polynomials
    //----------------------------------------------------------------------------
    private static float P(int l, int m, float x)
    {
        // evaluate an Associated Legendre Polynomial P(l,m,x) at x
        float pmm = 1.0f;
        // P(m,m) is built first as the product over i of -(2i-1)·sqrt(1-x²); for example, P(1,1,x)
        // = -sqrt(1-x²).
        if (m > 0)
        {
            float somx2 = Mathf.Sqrt((1.0f - x) * (1.0f + x));
            float fact = 1.0f;
            for (int i = 1; i <= m; i++)
            {
                pmm *= (-fact) * somx2;
                fact += 2.0f;
            }
        }
        if (l == m) return pmm;

        // From P(m,m), P(m+1,m) follows directly, and the loop below steps up one band at a time
        // with the three-term recurrence until it reaches l.
        float pmmp1 = x * (2.0f * m + 1.0f) * pmm;
        if (l == m + 1) return pmmp1;

        float pll = 0.0f;
        for (int i = m + 2; i <= l; ++i)
        {
            pll = ((2.0f * i - 1.0f) * x * pmmp1 - (i + m - 1.0f) * pmm) / (i - m);
            pmm = pmmp1;
            pmmp1 = pll;
        }

        return pll;
    }

    private static int factorial(int n)
    {
        int r = 1;
        // The tables never need more than 8!, which is 40320 and fits in an int.
        for (int i = 1; i <= n; i++) r *= i;
        return r;
    }

    // Normalisation coefficient
    private static float K(int l, int m)
    {
        // Example: K(0,0) = sqrt(1/(4π)) ≈ 0.282.
        float temp = ((2.0f * l + 1.0f) * factorial(l - m)) / (4.0f * Mathf.PI * factorial(l + m));
        return Mathf.Sqrt(temp);
    }

    static float SH(int l, int m, float theta, float phi)
    {
        // return a point sample of a Spherical Harmonic basis function
        // l is the band, range [0..N]
        // m in the range [-l..l]
        // theta in the range [0..Pi]
        // phi in the range [0..2*Pi]
        const float sqrt2 = 1.41421356237309504880f;
        // This is the real form: positive m uses cos(mφ), negative m uses sin(|m|φ), and both are
        // scaled by √2.
        if (m == 0) return K(l, 0) * P(l, m, Mathf.Cos(theta));
        else if (m > 0) return sqrt2 * K(l, m) * Mathf.Cos(m * phi) * P(l, m, Mathf.Cos(theta));
        else return sqrt2 * K(l, -m) * Mathf.Sin(-m * phi) * P(l, -m, Mathf.Cos(theta));
    }

    static float SHFromIndex(int index, float theta, float phi)
    {
        return SH(lFromIndex[index], mFromIndex[index], theta, phi);
    }

    /// <summary>
    /// Nine coefficients use only bands 0 to 2 of the 25 table entries.
    /// </summary>
    static int N_COEFFICIENTS = 9;

    private class SHSample
    {
        public float theta;
        public float phi;
        public Vector3 direction;
        public float textureX;
        public float textureY;
        public List<float> coefficients;
        public SHSample(float theta, float phi)
        {
            this.theta = theta;
            this.phi = phi;

            // The direction uses y as the pole axis, since cos θ goes to y.
            direction = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
            // textureX is the angle around z in the x-y plane, wrapped to 0..1. textureY is 1
            // minus the angle from +z over π. Direction (1,0,0) gives textureX 0 and textureY 0.5.
            textureX = Mathf.Atan2(direction.y, direction.x);
            if (textureX < 0) textureX += 2.0f * Mathf.PI;
            textureX /= 2.0f * Mathf.PI;
            textureY = 1.0f - Mathf.Acos(direction.z) / Mathf.PI;

            coefficients = new List<float>();
            for (int i = 0; i < N_COEFFICIENTS; ++i)
            {
                coefficients.Add(SHFromIndex(i, theta, phi));
            }
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        // Width uses integer division, so 1024 / 8 gives 256 columns, while height stays full.
        texture = new Texture2D(tunnelTexture.width / downsample, tunnelTexture.height);

        List<Color> tempColors = new List<Color>();
        // Transparent black means unwritten rows contribute nothing to the sums.
        for (int i = 0; i < tunnelTexture.width / downsample * tunnelTexture.height; i++) tempColors.Add(new Color(0, 0, 0, 0));
        texture.SetPixels(tempColors.ToArray());
        texture.Apply();

        shSamples = new List<SHSample>();

        for (int i = 0; i < samples; i++)
        {
            for (int j = 0; j < samples; j++)
            {
                // Each cell of a samples × samples grid gets one jittered point, so 10 gives 100
                // directions.
                float x = (i + Random.Range(0f, 1f)) / samples;
                float y = (j + Random.Range(0f, 1f)) / samples;

                // This makes cos θ = 1 - 2x, spreading directions evenly over the sphere's area
                // instead of crowding them at the poles.
                float theta = 2.0f * Mathf.Acos(Mathf.Sqrt(1.0f - x));
                float phi = 2.0f * Mathf.PI * y;

                SHSample shSample = new SHSample(theta, phi);

                shSamples.Add(shSample);
            }
        }

        coefficientsR = new float[N_COEFFICIENTS];
        coefficientsG = new float[N_COEFFICIENTS];
        coefficientsB = new float[N_COEFFICIENTS];
    }

    void Update()
    {
        for (int i = 0; i < texture.width; i++)
        {
            float xRatio = (float)i / texture.width;

            // Splat rows are floats; the cast truncates them to whole rows.
            Color colA = tunnelTexture.splatTextureA.GetPixel((int)(xRatio * tunnelTexture.splatTextureA.width), (int)tunnelTexture.splatRowA);
            Color colB = tunnelTexture.splatTextureB.GetPixel((int)(xRatio * tunnelTexture.splatTextureB.width), (int)tunnelTexture.splatRowB);

            Color newCol = Color.Lerp(colA, colB, tunnelTexture.splatBlend);

            // Only the current row is rewritten. SetPixel changes the CPU copy that GetPixel reads
            // below, so the new row counts in this same frame.
            texture.SetPixel(i, tunnelTexture.currentRow, newCol);
        }

        for (int i = 0; i < N_COEFFICIENTS; ++i)
        {
            coefficientsR[i] = 0;
            coefficientsG[i] = 0;
            coefficientsB[i] = 0;
        }
        // Sphere area divided by sample count: 100 samples give 4π/100 ≈ 0.126 per sample before
        // coefficientScale.
        float weight = 4.0f * Mathf.PI / shSamples.Count * coefficientScale;

        // integrate the cubemap into SH weighted sum
        for (int i = 0; i < shSamples.Count; i++)
        {
            SHSample shSample = shSamples[i];

            float u = shSample.textureX;
            float v = shSample.textureY;

            // Rows are read relative to currentRow and wrapped by height. With v 0.5, height 256
            // and currentRow 200, the read row is (128 + 200) % 256 = 72.
            Color col = texture.GetPixel((int)(u*texture.width), ((int)(v*texture.height) + tunnelTexture.currentRow)%texture.height);

            for (int j = 0; j < N_COEFFICIENTS; ++j)
            {
                coefficientsR[j] += col.r * shSample.coefficients[j] * weight;
                coefficientsG[j] += col.g * shSample.coefficients[j] * weight;
                coefficientsB[j] += col.b * shSample.coefficients[j] * weight;
            }
        }
    }
}
