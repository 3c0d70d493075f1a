/*
 * Builds a flat grid in the -1..1 square of the xz plane, plus four side skirts and a base, and
 * drives all of them through shader uniforms each frame. The meshes get huge bounds so culling
 * keeps them drawn wherever the shader moves their vertices. EvaluateHeight and EvaluateNormal
 * compute a noise height and slope on the CPU from the same offset, frequency, scale and time
 * values that are sent as uniforms, and CameraIsUnderwater relies on them. Update advances the
 * scroll offset and noise time, shows or hides the renderers, and pushes the shared uniform set to
 * the surface and every skirt material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Bonobocean : MonoBehaviour
{

    public BonoboMain main;

    public GameObject camera;

    public int xSteps;
    public int zSteps;

    public Shader shader;
    private Material material;
    public Shader skirtShader;

    public Color underwaterBase;
    public float underwaterFalloff;

    private float offset = 0.0f;

    private float noiseTime = 0.0f;

    public bool freezeMotion = false;

    public BonoboLights lights;

    private List<GameObject> skirts = new List<GameObject>();

    /// <summary>
    /// Only the scroll offset restarts; noiseTime keeps running.
    /// </summary>
    public void Reset()
    {
        offset = 0.0f;
    }

    // an infinite skirt base made from two big triangles!
    private static Mesh SkirtBaseMesh() {
        // Corners sit at y = 2, the same height as the top row of the side skirts; triangles 0-1-2
        // and 2-3-0 cover the square.
        List<Vector3> vertices = new List<Vector3> { new Vector3 (-1f, 2.0f, -1f),
                                                     new Vector3 ( 1f, 2.0f, -1f),
                                                     new Vector3 ( 1f, 2.0f,  1f),
                                                     new Vector3 (-1f, 2.0f, 1f) };
        List<int> triangleIndices = new List<int> { 0, 1, 2, 2, 3, 0 };
        Mesh mesh = new Mesh();
        mesh.SetVertices(vertices);
        mesh.triangles = triangleIndices.ToArray();
        mesh.bounds = MeshUtils.InfiniteBounds();
        return mesh;
    }

    private static Mesh SkirtMesh(Vector3 start, Vector3 end, int steps) {
        List<Vector3> vertices = new List<Vector3>();
        for (int zStep = 0; zStep < steps; zStep++)
        {
            // t runs from 0 to 1 over the steps, e.g. steps = 3 gives 0, 0.5 and 1; steps must be
            // at least 2, because with 1 the division is 0/0 and yields NaN.
            Vector3 bottom = Vector3.Lerp(start, end, (float)zStep / (float)(steps - 1));
            bottom.y = 0.0f;
            Vector3 middle = new Vector3(bottom.x, 1.0f, bottom.z);
            Vector3 top = new Vector3(bottom.x, 2.0f, bottom.z);
            // Each step adds three vertices at y 0, 1 and 2, so a vertex index is step * 3 +
            // level.
            vertices.Add(bottom);
            vertices.Add(middle);
            vertices.Add(top);
        }
        List<int> triangleIndices = new List<int>();
        for(int zStep = 0; zStep < steps - 1; zStep++)
        {
            // reusing the variable names a bit, these are the vertices now
            int blBottom = zStep * 3 + 0;
            int blMiddle = zStep * 3 + 1;
            int blTop = zStep * 3 + 2;
            int trBottom = (zStep + 1) * 3 + 0;
            int trMiddle = (zStep + 1) * 3 + 1;
            int trTop = (zStep + 1) * 3 + 2;

            // first triangle
            triangleIndices.Add(blBottom);
            triangleIndices.Add(trMiddle);
            triangleIndices.Add(trBottom);

            // second triangle
            triangleIndices.Add(trMiddle);
            triangleIndices.Add(blBottom);
            triangleIndices.Add(blMiddle);

            // third triangle
            triangleIndices.Add(blMiddle);
            triangleIndices.Add(trTop);
            triangleIndices.Add(trMiddle);

            // fourth triangle
            triangleIndices.Add(trTop);
            triangleIndices.Add(blMiddle);
            triangleIndices.Add(blTop);
        }
        Mesh mesh = new Mesh{ vertices = vertices.ToArray(),
                              triangles = triangleIndices.ToArray(),
                              bounds = MeshUtils.InfiniteBounds() };
        return mesh;
    }

    /// <summary>
    /// Each skirt is a child with its own material instance and an illuminator preset to underwater
    /// lights; parenting with worldPositionStays false leaves its local transform at identity, so
    /// it follows the parent exactly.
    /// </summary>
    private GameObject AddSkirt(Vector3 start, Vector3 end, int steps) {
        Mesh mesh = SkirtMesh(start, end, steps);
        GameObject go = new GameObject();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        Material material = new Material(skirtShader);
        mr.material = material;
        go.transform.SetParent(gameObject.transform, false);
        BonoboIlluminated illuminator = go.AddComponent<BonoboIlluminated>();
        illuminator.lights = lights;
        illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        return go;
    }

    private GameObject AddSkirtBase() {
        Mesh mesh = SkirtBaseMesh();
        GameObject go = new GameObject();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        Material material = new Material(skirtShader);
        mr.material = material;
        go.transform.SetParent(gameObject.transform, false);
        BonoboIlluminated illuminator = go.AddComponent<BonoboIlluminated>();
        illuminator.lights = lights;
        illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        return go;
    }

    public float noiseFrequency;
    public float noiseScale;
    public float noiseTimeScale;
    public float minZ;
    public float back;
    public AnimationCurve front;
    public AnimationCurve width;

    /// <summary>
    /// Uses a 0.5 margin: a camera at y = 1 above a noise height of 0.6 counts as underwater, since
    /// 1 &lt; 1.1.
    /// </summary>
    public bool CameraIsUnderwater() {
        return camera.transform.position.y < EvaluateHeight(camera.transform.position.x,
                                                            camera.transform.position.z) + 0.5f;
    }

    public float EvaluateHeight(float x, float z)
    {
        float3 dnoise = new float3(0f, 0f, 0f);
        // The sample point is (x, 0, z + offset) times noiseFrequency, with noiseTime added to y
        // unscaled; e.g. x = 2, z = 3, offset = 1 and frequency 0.5 give (1, noiseTime, 2).
        float3 p = (new float3(x, 0f, z) + new float3(0f, 0f, offset)) * noiseFrequency;
        p += new float3(0f, noiseTime, 0f);
        float n = BonoboNoise.snoise(p, out dnoise) * noiseScale;
        return n;
    }
    public Vector3 EvaluateNormal(float x, float z) 
    {
        float3 dnoise = new float3(0f, 0f, 0f);
        float3 p = (new float3(x, 0f, z) + new float3(0f, 0f, offset)) * noiseFrequency;
        p += new float3(0f, noiseTime, 0f);
        float n = BonoboNoise.snoise(p, out dnoise);
        // Chain rule: the height is noise times noiseScale, sampled at position times
        // noiseFrequency, so each slope is the noise derivative times both; the normal (-dh/dx, 1,
        // -dh/dz) is (0, 1, 0) on flat ground.
        float dndx = dnoise.x * noiseScale * noiseFrequency;
        float dndz = dnoise.z * noiseScale * noiseFrequency;
        return Vector3.Normalize(new Vector3(-dndx, 1f, -dndz));
    }
    void Start()
    {
        List<Vector3> vertices = new List<Vector3>();
        for(int z = 0; z < zSteps; z++)
        {
            for(int x = 0; x < xSteps; x++)
            {
                // Float division spreads the vertices evenly over -1..1, e.g. xSteps = 5 gives -1,
                // -0.5, 0, 0.5 and 1.
                float xPos = -1f + 2f * x / (xSteps - 1);
                float zPos = -1f + 2f * z / (zSteps - 1);
                vertices.Add(new Vector3(xPos, 0f, zPos));
            }
        }
        List<int> triangleIndices = new List<int>();
        for(int z = 0; z < zSteps - 1; z++)
        {
            for (int x = 0; x < xSteps - 1; x++)
            {
                // Vertices are stored row by row, so the cell's upper neighbours are xSteps
                // further on; each cell becomes two triangles.
                int start = z * xSteps + x;
                int right = z * xSteps + x + 1;
                int startUp = start + xSteps;
                int rightUp = startUp + 1;
                triangleIndices.Add(start);
                triangleIndices.Add(rightUp);
                triangleIndices.Add(right);
                triangleIndices.Add(rightUp);
                triangleIndices.Add(start);
                triangleIndices.Add(startUp);
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangleIndices.ToArray();
        // A 10000-unit box keeps the renderer from being culled.
        float boundsSize = 10000f;
        mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(boundsSize, boundsSize, boundsSize));
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
        mr.material = new Material(shader);

        // fwd, back, left, right, bottom
        skirts.Add(AddSkirt(new Vector3(-1f, 0f, -1f), new Vector3( 1f, 0f, -1f), xSteps));
        skirts.Add(AddSkirt(new Vector3(-1f, 0f,  1f), new Vector3( 1f, 0f,  1f), xSteps));
        skirts.Add(AddSkirt(new Vector3(-1f, 0f, -1f), new Vector3(-1f, 0f,  1f), zSteps));
        skirts.Add(AddSkirt(new Vector3( 1f, 0f, -1f), new Vector3( 1f, 0f,  1f), zSteps));
        skirts.Add(AddSkirtBase());
    }

    private void SetCommonUniforms(Material material) {

            // Front edge and half-width come from animation curves sampled at main.mainProgress;
            // left and right are symmetric about x = 0.
            material.SetFloat("_Front", front.Evaluate(main.mainProgress));
            material.SetFloat("_Back", back);
            material.SetFloat("_Left", -width.Evaluate(main.mainProgress));
            material.SetFloat("_Right", width.Evaluate(main.mainProgress));
            material.SetFloat("_Offset", offset);
            material.SetColor("_UnderwaterBase", underwaterBase);
            material.SetFloat("_UnderwaterFalloff", underwaterFalloff);
            material.SetFloat("_NoiseFrequency", noiseFrequency);
            material.SetFloat("_NoiseScale", noiseScale);
            material.SetFloat("_TimeScale", noiseTimeScale);
            material.SetFloat("_NoiseTime", noiseTime);
            material.SetFloat("_MinZ", minZ);
            material.SetVector("_TerrainSize", new Vector4(main.terrain.front,
                                                           main.terrain.back,
                                                           main.terrain.left,
                                                           main.terrain.right));
            material.SetTexture("_TerrainHeight", main.terrain.heightsTexture);
            material.SetFloat("_TerrainOffset", main.terrain.currentRow / main.terrain.verticalDivisions);
    }

    void Update()
    {
        offset += main.GetSpeed();
        // freezeMotion stops only the noise time; the scroll offset keeps advancing with the main
        // speed.
        if (!freezeMotion)
        {
            noiseTime += noiseTimeScale;
        }

        // The surface and skirts are hidden while minZ is not below the current front value.
        bool enableRenderers = minZ < front.Evaluate(main.mainProgress);

        MeshRenderer mr = GetComponent<MeshRenderer>();
        // Reading .material gives this renderer its own material instance, so these uniforms don't
        // reach other users of the shader.
        Material material = mr.material;
        SetCommonUniforms(material);
        mr.enabled = enableRenderers;

        // Skirts are drawn only when the camera is below twice the noise amplitude and the surface
        // itself is enabled.
        bool enableSkirtRenderers = camera.transform.position.y < noiseScale * 2f;
        foreach(GameObject skirt in skirts) {
            MeshRenderer smr = skirt.GetComponent<MeshRenderer>();
            Material smaterial = smr.material;
            smr.enabled = enableRenderers && enableSkirtRenderers;
            SetCommonUniforms(smaterial);
        }
    }
}
