/*
 * Builds a flat grid of triangles over x and z in -1..1 at start, then animates it by handing wave
 * parameters to a shader every frame. Start creates the mesh, a material from shader, and
 * WAVE_COUNT MenuGerstnerWave entries. Update advances each phase and uploads all waves, plus the
 * sky texture, through a MaterialPropertyBlock. The shown code never moves a vertex, so the mesh
 * stays at y = 0.
 */
using UnityEngine;
using System.Collections.Generic;

using Random = UnityEngine.Random;

/// <summary>
/// Parameters for one wave. Only phase changes after construction, in MenuOcean.Update.
/// </summary>
internal class MenuGerstnerWave {
    public Vector2 D;
    public float omega;
    public float Q;
    public float amplitude;
    public float phase;
    public float speed;

    public MenuGerstnerWave(Vector2 D, float omega, float Q, float amplitude, float phase, float speed) {
        this.D = D;
        this.omega = omega;
        this.Q = Q;
        this.amplitude = amplitude;
        this.phase = phase;
        this.speed = speed;
    }
}

public class MenuOcean : MonoBehaviour {

    /// <summary>
    /// Update indexes waves up to this count, so it must not grow after Start has filled the list.
    /// </summary>
    public static int WAVE_COUNT = 10;

    public int xSteps;
    public int zSteps;
    private float left = -1, right = 1, bottom = -1, top = 1;

    public Sky sky;

    public Shader shader;
    private Material material;

    List<MenuGerstnerWave> waves;

    /// <summary>
    /// theta lies in 0..π, so the result is a unit vector whose y is never negative.
    /// </summary>
    static Vector2 randomDirection() {
        float theta = Random.Range(0f, Mathf.PI);
        return new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
    }

    // Use this for initialization
    void Start () {
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        Mesh m = new Mesh();
        mf.mesh = m;

        material = new Material(shader);
        MeshRenderer mSharedMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        mSharedMeshRenderer.material = material;

        List<Vector3> vertList = new List<Vector3>();
        List<Vector2> uvList = new List<Vector2>();

        // The grid has (zSteps - 1) * (xSteps - 1) cells, and each cell is two triangles with six
        // unshared vertices. With xSteps = 4, the first cell spans x -1 to -0.5.
        for (int z = 0; z < zSteps - 1; z++) {
            float z0 = (top - bottom) * z / zSteps + bottom;
            float z1 = (top - bottom) * (z + 1) / zSteps + bottom;

            for (int x = 0; x < xSteps - 1; x++) {
                float x0 = (right - left) * x / xSteps + left;
                float x1 = (right - left) * (x + 1) / xSteps + left;

                Vector3 a, b, c, d;
                bool z_row_even = z % 2 == 0;
                // Vertex rows at even z indices sit on the grid, and rows at odd indices are
                // shifted by diff. With xSteps = 4, diff is 0.5 * 2 / 4 = 0.25. Adjacent cell rows
                // therefore share edge positions.
                float diff = 0.5f * (right - left) / xSteps;

                if (z_row_even) {
                    a = new Vector3(x0, 0, z0);
                    b = new Vector3(x1, 0, z0);
                    c = new Vector3(x0 + diff, 0, z1);
                    d = new Vector3(x1 + diff, 0, z1);

                    vertList.Add(a);
                    vertList.Add(c);
                    vertList.Add(b);
                    vertList.Add(b);
                    vertList.Add(c);
                    vertList.Add(d);
                } else {
                    a = new Vector3(x0 + diff, 0, z0);
                    b = new Vector3(x1 + diff, 0, z0);
                    c = new Vector3(x0, 0, z1);
                    d = new Vector3(x1, 0, z1);

                    vertList.Add(a);
                    vertList.Add(c);
                    vertList.Add(d);
                    vertList.Add(b);
                    vertList.Add(a);
                    vertList.Add(d);
                }

                Vector3 avg1 = z_row_even ? (a + b + c) / 3 : (a + c + d) / 3, avg2 = z_row_even ? (b + d + c) / 3 : (b + a + d) / 3;
                // All three vertices of a triangle get its centroid's (x, z) as UV, so UV lookups
                // are constant across each triangle.
                for (int i = 0; i < 3; ++i) uvList.Add(new Vector3(avg1.x, avg1.z));
                for (int i = 0; i < 3; ++i) uvList.Add(new Vector3(avg2.x, avg2.z));
            }
        }

        // Vertices are already in triangle order, so the index list is simply 0..n-1.
        List<int> trisList = new List<int>();
        for (int i = 0; i < vertList.Count; i++) {
            trisList.Add(i);
        }

        m.vertices = vertList.ToArray();
        m.triangles = trisList.ToArray();
        m.uv = uvList.ToArray();

        waves = new List<MenuGerstnerWave>();

        for (int i = 0; i < WAVE_COUNT; ++i) {
            // Every wave shares omega, Q and amplitude. Only direction, starting phase (0..10) and
            // speed (0.5..2) are random.
            MenuGerstnerWave newWave = new MenuGerstnerWave(randomDirection(), 60, 1.5f, 0.002f, Random.Range(0f, 10f), Random.Range(0.5f, 2f));
            waves.Add(newWave);
        }

        // Fills the property block before the first rendered frame. This also advances each phase
        // by one Time.deltaTime.
        Update();
    }

    // Update is called once per frame
    public void Update() {
        for (int i = 0; i < WAVE_COUNT; ++i) {
            MenuGerstnerWave w = waves[i];
            // At speed 1.5 and 60 fps, phase grows by 0.025 per frame.
            w.phase += w.speed * Time.deltaTime;
        }

        MaterialPropertyBlock mProp = new MaterialPropertyBlock();

        List<float> mx = new List<float>();
        List<float> my = new List<float>();
        List<float> womega = new List<float>();
        List<float> wQ = new List<float>();
        List<float> wamplitude = new List<float>();
        List<float> wphase = new List<float>();
        // The six arrays are parallel: entry i of each belongs to waves[i], and the shader reads
        // them under these names.
        for (int i = 0; i < WAVE_COUNT; ++i) {
            MenuGerstnerWave w = waves[i];
            mx.Add(w.D.x);
            my.Add(w.D.y);
            womega.Add(w.omega);
            wQ.Add(w.Q);
            wamplitude.Add(w.amplitude);
            wphase.Add(w.phase);
        }

        mProp.SetFloatArray("Dx", mx.ToArray());
        mProp.SetFloatArray("Dy", my.ToArray());
        mProp.SetFloatArray("omega", womega.ToArray());
        mProp.SetFloatArray("Q", wQ.ToArray());
        mProp.SetFloatArray("amplitude", wamplitude.ToArray());
        mProp.SetFloatArray("phase", wphase.ToArray());
        mProp.SetTexture("_Sky", sky.skyTexture);

        gameObject.GetComponent<MeshRenderer>().SetPropertyBlock(mProp);
    }


}
