/*
 * Builds a flat grid mesh for the sands and, each frame, sends the terrain parameters to its
 * material, while EvaluateHeight and EvaluateNormal compute the same kind of noise height field on
 * the CPU for other code to sample. The evaluators share morph and offset with Update, which
 * decays morphSpeed into morph and adds main.GetSpeed() to offset every frame. Later samples
 * therefore see the surface slide along z and drift through the noise. MorphImpulse only sets
 * morphSpeed, so its effect plays out over the following frames.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonoboSands : MonoBehaviour, IGreebleSurface
{

    public BonoboMain main;
    public BonoboGlowWave glowWave;

    public float y;
    public int xSteps;
    public int zSteps;

    public Shader shader;

    private float morph;
    public float morphDissipation = 0.99f;
    public float morphImpulse = 1.0f;
    public float morphGlitchImpulse = 0.01f;

    public float width;
    public float front;
    public float back;

    private float offset;
    private float morphSpeed;

    public float noiseFrequency;
    public float noiseScale;
    public float noiseOffset;

    /// <summary>
    /// Reverses the drift. A negative speed becomes +morphImpulse; anything else, including the
    /// starting zero, becomes -morphImpulse. With 1 and a dissipation of 0.99, morph travels about
    /// 0.99 / (1 - 0.99) = 99 units in all.
    /// </summary>
    public void MorphImpulse()
    {
        if (morphSpeed<0)
            morphSpeed = morphImpulse;
        else
            morphSpeed = -morphImpulse;
    }

    public float maxZ;

    public float colorScale;

    public bool receiveGlowWaves = true;

    public float EvaluateHeight(float x, float z)
    {
        float3 gradient = new float3(0, 0, 0);
        // Offset scrolls the sample point along z before the noiseFrequency scaling. Morph is
        // added afterwards, unscaled, so it moves through the noise on its own axis rather than
        // shifting the pattern.
        float3 noise3 = (new float3(x, 0, z) + new float3(0, 0, offset)) * noiseFrequency;
        noise3 = noise3 + new float3(0, morph, 0);

        float noise = BonoboNoise.snoise(noise3, out gradient) * noiseScale + noiseOffset; //noise
        noise = noise + y;

        return noise;
    }

    public Vector3 EvaluateNormal(float x, float z)
    {
        float3 gradient = new float3(0, 0, 0);
        float3 noise3 = (new float3(x, 0, z) + new float3(0, 0, offset)) * noiseFrequency;
        noise3 = noise3 + new float3(0, morph, 0);
        float noise = BonoboNoise.snoise(noise3, out gradient);

        // By the chain rule, the slope of snoise(p * noiseFrequency) * noiseScale is the noise
        // gradient times both factors. (-dh/dx, 1, -dh/dz) is then the upward normal.
        float ndx = gradient.x * noiseScale * noiseFrequency;
        float ndz = gradient.z * noiseScale * noiseFrequency;

        return Vector3.Normalize(new Vector3(-ndx, 1, -ndz));
    }


    public BonoboNormalColourSettings GetColorSettings()
    {
        //Get the Color Settings at the peak of the Morph from the previous and current stage
        float t = MathfUtils.Smoothstep(0, 0.4f, main.timeInStage);
        return BonoboNormalColourSettings.Lerp(main.GetPreviousStageController().sandColourSettings, main.GetCurrentStageController().sandColourSettings, t);
    }


    void Start()
    {
        var verts = new List<Vector3>();

        for (int z = 0; z < zSteps; z++)
        {
            for (int x = 0; x < xSteps; x++)
            {
                // Spreads vertices evenly over -1..1; for example, xSteps = 3 gives -1, 0 and 1.
                // Both step counts need to be at least 2 for this division.
                float xVal = -1 + 2f * x / (xSteps - 1);
                float zVal = -1 + 2f * z / (zSteps - 1);

                verts.Add(new Vector3(xVal, 0, zVal));
            }
        }

        var triangles = new List<int>();
        for (int z = 0; z < zSteps - 1; z++)
        {
            for (int x = 0; x < xSteps - 1; x++)
            {
                // Vertices were added row by row, so a vertex's index is z * xSteps + x. With
                // xSteps = 3 the first cell uses 0, 1, 3 and 4 and becomes triangles (0, 4, 1) and
                // (4, 0, 3).
                int topLeft = z * xSteps + x;
                int topRight = topLeft + 1;
                int bottomLeft = topLeft + xSteps;
                int bottomRight = bottomLeft + 1;

                triangles.Add(topLeft);
                triangles.Add(bottomRight);
                triangles.Add(topRight);
                triangles.Add(bottomRight);
                triangles.Add(topLeft);
                triangles.Add(bottomLeft);
            }
        }

        Mesh mesh = new Mesh();
        mesh.vertices = verts.ToArray();
        mesh.triangles = triangles.ToArray();
        float bigNumber = 10000;
        // The vertices span only the -1..1 square, and Unity culls by these bounds, so the
        // 10000-unit box keeps that small extent from culling the sands.
        mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(bigNumber, bigNumber, bigNumber));

        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;

        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        mr.material = new Material(shader);
    }

    void Update()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();

        // The sands are drawn only while maxZ is greater than back.
        mr.enabled = maxZ > back;

        morphSpeed = morphSpeed * morphDissipation;
        morph = morph + morphSpeed;
        
        offset += main.GetSpeed();



        Material material = mr.material;

        material.SetFloat("_Morph", morph);
        material.SetFloat("_Y", y);
        material.SetFloat("_Front", front);
        material.SetFloat("_Back", back);
        material.SetFloat("_Left", -width);
        material.SetFloat("_Right", width);
        material.SetFloat("_Offset", offset);
        material.SetFloat("_NoiseScale", noiseScale);
        material.SetFloat("_NoiseOffset", noiseOffset);
        material.SetFloat("_NoiseFrequency", noiseFrequency);
        material.SetFloat("_ColorScale", colorScale);
        material.SetFloat("_MaxZ", maxZ);
        material.SetMatrix("_NormalColourMatrix", GetColorSettings().getMatrix());
        glowWave.SetMaterialParams(material, receiveGlowWaves ? 1 : 0);
    }

    //Interface to permit an outside class to read parameters from the sands simulation
    public float GetMaxZ()
    {
        return maxZ;
    }

    public float GetY()
    {
        return y;
    }

    public float GetFront()
    {
        return front;
    }

    public float GetBack()
    {
        return back;
    }

}
