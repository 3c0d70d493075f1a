/*
 * Draws pass 0 of the shader into a RenderTexture every frame and also projects the colour
 * returned by ComputeSky onto 16 real spherical harmonic coefficients for each of R, G and B.
 * Start builds a fixed set of 400 stratified random directions and precomputes their basis values.
 * Update reuses those directions to rebuild the coefficients as Monte Carlo sums, so a subclass
 * changes the result by overriding ComputeSky. Update relies on Start having run first, because it
 * reads the material and the samples created there.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sky : MonoBehaviour
{
    public Shader shader;
    protected Material material;
    protected Texture sourceTexture;
    public RenderTexture skyTexture;

    public List<float> coefficientsR;
    public List<float> coefficientsG;
    public List<float> coefficientsB;

    protected class SHSample
    {
        public float theta;
        public float phi;
        public List<float> coefficients;
        public Vector3 direction;

        public SHSample(float theta, float phi)
        {
            this.theta = theta;
            this.phi = phi;
            // Converts the angles to a Cartesian direction with the y component negated; theta = 0
            // points along +z.
            this.direction = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), -Mathf.Sin(theta) * Mathf.Sin(phi), Mathf.Cos(theta));
            this.coefficients = new List<float>();
            for (int i = 0; i < N_COEFFICIENTS; i++)
            {
                coefficients.Add(Sky.SHFromIndex(i, theta, phi));
            }
        }
    }

    /// <summary>
    /// Maps each index to band l and order m; with N_COEFFICIENTS at 16, only indices 0 to 15
    /// (bands 0 to 3) are read.
    /// </summary>
    static int[] lFromIndex = { 0,
        1, 1, 1,
        2, 2, 2, 2, 2,
        3, 3, 3, 3, 3, 3, 3,
        4, 4, 4, 4, 4, 4, 4, 4, 4 };
    static int[] mFromIndex = { 0,
                                -1, 0, 1,
                                -2, -1, 0, 1, 2,
                                -3, -2, -1, 0, 1, 2, 3,
                                -4, -3, -2, -1, 0, 1, 2, 3, 4 };
    static int N_COEFFICIENTS = 16;

    protected List<SHSample> shSamples;

    public int width;

        [Range(0, 1)]
        public float hueShift = 0;

    //Formula to convert component idx to l and m for spherical harmonics:
    //in my opinion, it's clearer if you flip the matrix along x


    //associated Legendre polynomial, evaluated by recurrence in l and m
    static float P(int l, int m, float x)
    {
        // Seeds the recurrence with P(m,m) = (-1)^m (2m-1)!! (1-x²)^(m/2), for example P(1,1,x) =
        // -sqrt(1-x²); m must not be negative, so SH passes |m|.
        float pmm = 1.0f;
        if (m > 0)
        {
            float somx2 = Mathf.Sqrt((1.0f - x) * (1.0f + x));
            float fact = 1.0f;
            for (int i = 1; i <= m; i++)
            {
                pmm *= -fact * somx2;
                fact += 2.0f;
            }
        }
        if (l == m)
        {
            return pmm;
        }
        float pmmp1 = x * (2.0f * m + 1.0f) * pmm;
        if (l == m + 1)
        {
            return pmmp1;
        }
        float pll = 0.0f;
        for (int ll = m + 2; ll <= l; ++ll)
        {
            // Steps upward in l at fixed m, from P(m,m) and P(m+1,m) to P(l,m).
            pll = ((2.0f * ll - 1.0f) * x * pmmp1 - (ll + m - 1.0f) * pmm) / (ll - m);
            pmm = pmmp1;
            pmmp1 = pll;
        }

        return pll;
    }


    static int factorial(int n)
    {
        // For the 16 coefficients in use the largest argument is l+m = 6 (720), far below the
        // point where int overflows, which is 13.
        int result = 1;
        for (int i = 1; i <= n; i++)
        {
            result *= i;
        }
        return result;
    }

    static float K(int l, int m)
    {
        // Normalisation factor; for example, K(0,0) = sqrt(1/(4π)) ≈ 0.282.
        float temp = ((2.0f * l + 1.0f) * factorial(l - m)) / (4.0f * Mathf.PI * factorial(l + m));
        return Mathf.Sqrt(temp);
    }

    static float SH(int l, int m, float theta, float phi)
    {
        const float sqrt2 = 1.41421356237f; //sqrt(2.0f)
        if (m == 0)
        {
            return K(l, 0) * P(l, m, Mathf.Cos(theta));
        }
        else if (m > 0)
        {
            // Real basis: positive m uses cos(mφ) and negative m uses sin(|m|φ), both scaled by
            // √2.
            return sqrt2 * K(l, m) * Mathf.Cos(m * phi) * P(l, m, Mathf.Cos(theta));
        }
        else
        {
            return sqrt2 * K(l, -m) * Mathf.Sin(-m * phi) * P(l, -m, Mathf.Cos(theta));
        }
    }
    public static float SHFromIndex(int index, float theta, float phi)
    {
        return SH(lFromIndex[index], mFromIndex[index], theta, phi);
    }

    protected virtual Vector3 ComputeSky(Vector3 ray)
    {
        // Default maps each component of a unit direction from [-1,1] to a colour channel in
        // [0,1].
        return ray * 0.5f + new Vector3(0.5f, 0.5f, 0.5f);
    }


        // Use this for initialization
        protected void Start()
        {
            material = new Material(shader);
            // Gives a 2:1 texture, so a width of 512 gives 256; integer division rounds odd widths
            // down.
            int height = width / 2;
            //these two lines aren't really needed, but Unity expects them to not be NULL when you add them together
            sourceTexture = new Texture();
            skyTexture = new RenderTexture(width, height, 0);
            skyTexture.format = RenderTextureFormat.ARGB32;
            skyTexture.wrapMode = TextureWrapMode.Repeat;

            int n_theta = 20;
            int n_phi = 20;
            shSamples = new List<SHSample>();
            for (int x = 0; x < n_theta; x++)
            {
                for (int y = 0; y < n_phi; y++)
                {
                    // Each of the 20×20 cells gets one jittered point, and theta is chosen so that
                    // cos θ = 1 - 2u is uniform in [-1,1]; u = 0.5 gives θ = π/2, and with uniform
                    // phi the samples spread evenly over the sphere.
                    float u = (x + Random.Range(0.0f, 1.0f)) / n_theta;
                    float v = (y + Random.Range(0.0f, 1.0f)) / n_phi;
                    float theta = 2 * Mathf.Acos(Mathf.Sqrt(1 - u));
                    float phi = 2 * Mathf.PI * v;
                    SHSample sample = new SHSample(theta, phi);
                    shSamples.Add(sample);
                }
            }

            // Created at full length here because Update writes to them by index.
            coefficientsR = new List<float>();
            coefficientsG = new List<float>();
            coefficientsB = new List<float>();
            for (int i = 0; i < N_COEFFICIENTS; i++)
            {
                coefficientsR.Add(0.0f);
                coefficientsG.Add(0.0f);
                coefficientsB.Add(0.0f);
            }
        }

    private void Update()
    {
        Graphics.Blit(sourceTexture, skyTexture, material, 0);

        // Coefficients are reset and summed again from scratch each frame.
        for (int i = 0; i < N_COEFFICIENTS; i++)
        {
            coefficientsR[i] = 0.0f;
            coefficientsG[i] = 0.0f;
            coefficientsB[i] = 0.0f;
        }
        // Monte Carlo weight of 4π/N times 0.4; with 400 samples this is about 0.0126 per sample.
        float inv_N = 4.0f * Mathf.PI / shSamples.Count * 0.4f;
        for (int isample = 0; isample < shSamples.Count; isample++)
        {
            SHSample sample = shSamples[isample];
            // The sky colour is taken in the opposite direction to each sample.
            Vector3 cs = ComputeSky(-sample.direction);
            for (int coef = 0; coef < N_COEFFICIENTS; coef++)
            {
                coefficientsR[coef] += cs.x * sample.coefficients[coef] * inv_N;
                coefficientsG[coef] += cs.y * sample.coefficients[coef] * inv_N;
                coefficientsB[coef] += cs.z * sample.coefficients[coef] * inv_N;
            }
        }
    }
}
