/*
 * Decodes a packed binary triangle list into Unity meshes split into spatial chunks, and feeds
 * their material sky lighting data and palette textures every frame. Generate removes existing
 * renderer children. It then calls loadMesh, which uses loadMeshVertices to read per-vertex
 * attributes, drops faces turned away from cameraPosition, and sorts the rest into a
 * splitStep-cubed grid by triangle midpoint. Each resulting mesh goes on its own child object.
 * Start must run before Update: it binds material to the child renderers and creates the two
 * palette textures that Update refills each frame along with the sky coefficients.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SHMesh : MonoBehaviour
{
    public string assetDBPath = "Assets/Scenes/{replace_me}/Models/";
    public string resourceName = string.Empty;
    public string extension = ".bytes";
    public float scale = 1.0f;
    /// <summary>
    /// Number of meshes Generate last produced, which is also the number of child objects it
    /// created.
    /// </summary>
    private int meshCount;
    private List<GameObject> children;
    /// <summary>
    /// When set, loadMesh writes each triangle's indices in reverse order, flipping which side
    /// Unity treats as the front face.
    /// </summary>
    public bool reverseWindingOrder;
    /// <summary>
    /// Colliders are only added while Application.isEditor is true, and each one shares its chunk's
    /// mesh.
    /// </summary>
    public bool generateColliders;

    /// <summary>
    /// One pixel per entry is copied into colorTexture on every Update; the array's length fixes
    /// the texture width chosen in Start.
    /// </summary>
    public Color[] colors;
    public Color[] emissionColors;
    /// <summary>
    /// Indexed by a vertex's type value, so it needs an entry for every type in the loaded data; a
    /// true entry exempts the face from culling and sends it to chunk 0.
    /// </summary>
    public bool[] displacementEnabled;
    public float displacementScale;
    Texture2D colorTexture;
    Texture2D emissionTexture;

    /// <summary>
    /// Axis-aligned bounds of all loaded positions, recomputed on each loadMesh call and used to
    /// size the chunk grid.
    /// </summary>
    private Vector3 globalMin, globalMax;
    /// <summary>
    /// Grid cells per axis; loadMesh builds splitStep cubed grid chunks plus a separate chunk 0.
    /// </summary>
    public int splitStep;

    /// <summary>
    /// A face is culled when the dot product of the unit direction to this point and the face
    /// normal falls below cullThreshold; at 0, faces pointing away are dropped, and higher values
    /// also drop grazing faces.
    /// </summary>
    public Vector3 cameraPosition;
    public float cullThreshold;

    public Material material;
    /// <summary>
    /// One decoded vertex; every triangle owns its three instances, and no vertex is shared between
    /// triangles.
    /// </summary>
    public class MeshVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector3 color;
        /// <summary>
        /// Sixteen slots, but loadMeshVertices fills only the first nine; the rest stay zero.
        /// </summary>
        public float[] coefficients;
        public int type;
        public float noise;
        public float emission0, emission1, emission2;
        public bool displacementEnabled;

        public MeshVertex(Vector3 position_)
        {
            this.position = position_;
        }
    }

    /// <summary>
    /// Reads a planar layout: an int triangle count T, then each attribute for all N = 3T vertices
    /// in turn: position (three floats times scale), normal, nine coefficients, color, int type,
    /// float noise, float emission0, then emission1 and emission2 each read as an int and stored as
    /// a float. Each vertex takes 92 bytes, so one triangle needs 4 + 276 = 280 bytes. Shorter
    /// input makes BitConverter throw.
    /// </summary>
    public static List<MeshVertex> loadMeshVertices(byte[] bytes, float scale) {
        List<MeshVertex> meshVertices = new List<MeshVertex>();

        int index = 0;
        // index is a running byte offset shared by every loop below, so the loop order must match
        // the section order in the data exactly.
        int triangleCount = BitConverter.ToInt32(bytes, index); index += sizeof(int);

        // Vertices
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float x = BitConverter.ToSingle(bytes, index)*scale; index += sizeof(float);
            float y = BitConverter.ToSingle(bytes, index)*scale; index += sizeof(float);
            float z = BitConverter.ToSingle(bytes, index)*scale; index += sizeof(float);

            Vector3 position = new Vector3(x, y, z);
            meshVertices.Add(new MeshVertex(position));
        }

        // Normals
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float x = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            float y = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            float z = BitConverter.ToSingle(bytes, index); index += sizeof(float);

            Vector3 normal = new Vector3(x, y, z);
            meshVertices[vertexID].normal = normal;
        }

        // Coefficients
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float[] coefficients = new float[16];
            for (int i=0; i<9; i++) {
                float f = BitConverter.ToSingle(bytes, index); index += sizeof(float);
                coefficients[i] = f;
            }
            meshVertices[vertexID].coefficients = coefficients;
        }

        // Colors
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float r = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            float g = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            float b = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            Vector3 color = new Vector3(r, g, b);
            meshVertices[vertexID].color = color;
        }

        // Types
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            int type = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            meshVertices[vertexID].type = type;
        }
        // Noise
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float noise = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            meshVertices[vertexID].noise = noise;
        }

    // Emission0, Emission1, Emission2
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float emission0 = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            meshVertices[vertexID].emission0 = emission0;
        }
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            // The int read here is converted implicitly to float.
            float emission1 = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            meshVertices[vertexID].emission1 = emission1;
        }
        for (int vertexID=0; vertexID<triangleCount*3; vertexID++) {
            float emission2 = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            meshVertices[vertexID].emission2 = emission2;
        }
        return meshVertices;
    }

    public List<Mesh> loadMesh(byte[] bytes, float scale) {
        List<MeshVertex> meshVertices = loadMeshVertices(bytes, scale);

        // Starting from the extremes lets the first vertex set both bounds.
        globalMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        globalMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (int vertexID = 0; vertexID < meshVertices.Count; vertexID++)
        {
            int type = meshVertices[vertexID].type;
            // Copies the per-type flag onto the vertex; a type outside the array's range throws
            // here.
            meshVertices[vertexID].displacementEnabled = displacementEnabled[type];

            Vector3 position = meshVertices[vertexID].position;

            globalMin = Vector3.Min(globalMin, position);
            globalMax = Vector3.Max(globalMax, position);
        }

        // Collect vertices by their chunk
        List<List<Vector3>> chunkVerticesList = new List<List<Vector3>>();
        List<List<Vector3>> chunkNormalsList = new List<List<Vector3>>();
        List<List<Vector4>> chunkCoefficients0List = new List<List<Vector4>>();
        List<List<Vector4>> chunkCoefficients1List = new List<List<Vector4>>();
        List<List<Vector4>> chunkCoefficients2List = new List<List<Vector4>>();
        List<List<Vector4>> chunkEmissionList = new List<List<Vector4>>();

        // Slot 0 gathers displacement-enabled faces, and slots 1 to splitStep cubed are grid
        // cells; splitStep 4 gives 65 slots.
        for (int i = 0; i < splitStep * splitStep * splitStep + 1; i++) {
            chunkVerticesList.Add(new List<Vector3>());
            chunkNormalsList.Add(new List<Vector3>());
            chunkCoefficients0List.Add(new List<Vector4>());
            chunkCoefficients1List.Add(new List<Vector4>());
            chunkCoefficients2List.Add(new List<Vector4>());
            chunkEmissionList.Add(new List<Vector4>());
        }

        // Size of one cell along each axis; splitStep must be above zero.
        Vector3 step = (globalMax - globalMin) / splitStep;
        int culled = 0;


        // Assign triangles to chunks
        for (int faceID = 0; faceID < meshVertices.Count/3; faceID++)
        {
            // Vertices come in consecutive threes, so face f uses entries 3f, 3f+1 and 3f+2.
            MeshVertex[] face = new MeshVertex[3] {
                meshVertices[faceID * 3],
                meshVertices[faceID * 3 + 1],
                meshVertices[faceID * 3 + 2]
            };

            // The centroid decides both the view direction for culling and the chunk. The culling
            // test below judges the whole face by its first vertex's type and normal only.
            Vector3 midPoint = (face[0].position + face[1].position + face[2].position) / 3;


            // Cull backfaces if not displacement enabled
            if (!displacementEnabled[face[0].type]
            &&  Vector3.Dot(Vector3.Normalize(cameraPosition - midPoint), face[0].normal) < cullThreshold) {
                // Cull, continue loop
                culled++;
                continue;
            }

            int chunk = 0;
            if (!face[0].displacementEnabled)
            {
                // The offset divided by the cell size gives the cell. Clamp pulls a midpoint lying
                // exactly on globalMax, which would yield splitStep, back into the last cell.
                int x = Mathf.Clamp((int)((midPoint.x - globalMin.x) / step.x), 0, splitStep - 1);
                int y = Mathf.Clamp((int)((midPoint.y - globalMin.y) / step.y), 0, splitStep - 1);
                int z = Mathf.Clamp((int)((midPoint.z - globalMin.z) / step.z), 0, splitStep - 1);
                // Row-major cell index shifted one past slot 0. For example, splitStep 4 and cell
                // (1,2,3) give 3*16 + 2*4 + 1 + 1 = 58, and the full range is 1 to 64.
                chunk = z * splitStep * splitStep + y * splitStep + x + 1;
            }

            for (int k = 0; k < 3; k++)
            {
                MeshVertex vertex = face[k];
                chunkVerticesList[chunk].Add(vertex.position);

                chunkNormalsList[chunk].Add(vertex.normal);

                // Coefficients 0-3 go to UV channel 0 and 4-7 to channel 1. Channel 2 carries
                // coefficient 8 with type and noise in y and z, and channel 3 carries the three
                // emission values.
                chunkCoefficients0List[chunk].Add(new Vector4(
                    vertex.coefficients[0], vertex.coefficients[1], vertex.coefficients[2], vertex.coefficients[3]));
                chunkCoefficients1List[chunk].Add(new Vector4(
                    vertex.coefficients[4], vertex.coefficients[5], vertex.coefficients[6], vertex.coefficients[7]));
                chunkCoefficients2List[chunk].Add(new Vector4(
                    vertex.coefficients[8], vertex.type, vertex.noise, 0));
                chunkEmissionList[chunk].Add(new Vector4(
                    vertex.emission0, vertex.emission1, vertex.emission2, 0));
            }
        }
        // Counts only the faces skipped by the view test above.
        Debug.Log("Backface culled triangles: " + culled);

        // Remove empty chunks
        for (int chunk = splitStep*splitStep*splitStep; chunk >= 1; chunk--) {
            if (chunkVerticesList[chunk].Count == 0) {
                // All six lists are trimmed together so that one index refers to the same chunk in
                // each.
                chunkVerticesList.RemoveAt(chunk);
                chunkNormalsList.RemoveAt(chunk);
                chunkCoefficients0List.RemoveAt(chunk);
                chunkCoefficients1List.RemoveAt(chunk);
                chunkCoefficients2List.RemoveAt(chunk);
                chunkEmissionList.RemoveAt(chunk);
            }
        }

        List<Mesh> meshes = new List<Mesh>();
        for (int chunk=0; chunk<chunkVerticesList.Count; chunk++) {
            Mesh mesh = new Mesh();
            mesh.vertices = chunkVerticesList[chunk].ToArray();
            mesh.normals = chunkNormalsList[chunk].ToArray();
            mesh.SetUVs(0, chunkCoefficients0List[chunk]);
            mesh.SetUVs(1, chunkCoefficients1List[chunk]);
            mesh.SetUVs(2, chunkCoefficients2List[chunk]);
            mesh.SetUVs(3, chunkEmissionList[chunk]);

            List<int> triangleList = new List<int>();
            // Vertices were appended three per face in order, so each triangle is simply i, i+1,
            // i+2, or that order reversed.
            for (int i=0; i<chunkVerticesList[chunk].Count; i+=3)
            {
                if (!this.reverseWindingOrder) {
                    triangleList.Add(i);
                    triangleList.Add(i+1);
                    triangleList.Add(i+2);
                } else {
                    triangleList.Add(i+2);
                    triangleList.Add(i+1);
                    triangleList.Add(i);
                }
            }
            mesh.triangles = triangleList.ToArray();
            meshes.Add(mesh);
        }

        return meshes;
    }
    public void Generate(byte[] bytes)
    {
        Material material = this.material;

        // Destroy previously built meshes
        List<MeshRenderer> spherhamonic_morsels = new List<MeshRenderer>(this.GetComponentsInChildren<MeshRenderer>());
        // Every object under this one that carries a MeshRenderer is destroyed at once, so calling
        // Generate again does not stack a second set of chunks.
        for (int i = 0; i < spherhamonic_morsels.Count; i++)
        {
            DestroyImmediate(spherhamonic_morsels[i].gameObject);
        }

        // Also resets globalMin and globalMax.
        List<Mesh> meshes = loadMesh(bytes, scale);
        meshCount = meshes.Count;

        children = new List<GameObject>();
        for (int meshIndex = 0; meshIndex < meshCount; meshIndex++)
        {
            GameObject meshObject = new GameObject();

            // parent meshObject to gameObject
            meshObject.transform.parent = this.transform;
            meshObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            // The child and its mesh share the name this object's name plus the chunk index; index
            // 0 is the displacement chunk.
            meshObject.name = gameObject.name + meshIndex.ToString();
            meshes[meshIndex].name = meshObject.name;

            // Add self to Spherharmonic objects
            meshObject.tag = "SHMesh";

            children.Add(meshObject);

            // Create Renderer
            MeshRenderer renderer = meshObject.AddComponent<MeshRenderer>();
            renderer.material = material;

            // Create MeshFilter
            MeshFilter filter = meshObject.AddComponent<MeshFilter>();
            filter.mesh = meshes[meshIndex];

            // Create MeshCollider
            if (Application.isEditor && generateColliders)
            {
                // The same Mesh instance serves both rendering and collision.
                MeshCollider meshCollider = meshObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = meshes[meshIndex];
            }
        }
    }
    // Start is called before the first frame update
    List<MeshRenderer> childMeshes;

    public Sky sky;
    void Start()
    {
        // Collected once here; Update reuses this list and indexes its first entry, so at least
        // one child renderer must exist.
        childMeshes = new List<MeshRenderer>(this.GetComponentsInChildren<MeshRenderer>());
        for (int i = 0; i < childMeshes.Count; i++)
        {
            // Assigning through the setter makes all renderers share the one material asset.
            childMeshes[i].material = material;
        }
        if (childMeshes.Count > 0)
        {
            // Reading .material gives this first renderer its own material copy, so the keyword
            // affects only that renderer; this is why Update also writes every value to it
            // directly.
            childMeshes[0].material.EnableKeyword("DISPLACEMENT");
        }

        // Init texture
        {
            // Width equals the palette length and height is 1; pixels are written in Update, not
            // here. Bilinear filtering blends neighbouring palette entries.
            colorTexture = new Texture2D(colors.Length, 1);
            colorTexture.wrapMode = TextureWrapMode.Clamp;
            colorTexture.filterMode = FilterMode.Bilinear;
            colorTexture.Apply();
        }

        // Init emission
        {
            // Point filtering keeps each emission entry distinct instead of blending it with its
            // neighbours.
            emissionTexture = new Texture2D(emissionColors.Length, 1);
            emissionTexture.wrapMode = TextureWrapMode.Clamp;
            emissionTexture.filterMode = FilterMode.Point;
            emissionTexture.Apply();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Re-uploaded every frame, so changes to either array take effect on the next frame.
        colorTexture.SetPixels(this.colors);
        colorTexture.Apply();

        emissionTexture.SetPixels(this.emissionColors);
        emissionTexture.Apply();

        // Packs the sky's nine coefficients per channel. Rows are R, G and B; this matrix holds
        // coefficients 0-3 and the next holds 4-7. Coefficient 8 of each channel goes into the
        // vector's x, y and z, and the fourth rows and w stay zero.
        Matrix4x4 skyCoefficients03;
        skyCoefficients03 = new Matrix4x4();
        skyCoefficients03.SetRow(0, new Vector4(sky.coefficientsR[0],sky.coefficientsR[1],
                                                sky.coefficientsR[2],sky.coefficientsR[3]));
        skyCoefficients03.SetRow(1, new Vector4(sky.coefficientsG[0],sky.coefficientsG[1],
                                                sky.coefficientsG[2],sky.coefficientsG[3]));
        skyCoefficients03.SetRow(2, new Vector4(sky.coefficientsB[0],sky.coefficientsB[1],
                                                sky.coefficientsB[2],sky.coefficientsB[3]));
        skyCoefficients03.SetRow(3, new Vector4(0, 0, 0, 0));
        Matrix4x4 skyCoefficients47;
        skyCoefficients47 = new Matrix4x4();
        skyCoefficients47.SetRow(0, new Vector4(sky.coefficientsR[4],sky.coefficientsR[5],
                                                sky.coefficientsR[6],sky.coefficientsR[7]));
        skyCoefficients47.SetRow(1, new Vector4(sky.coefficientsG[4],sky.coefficientsG[5],
                                                sky.coefficientsG[6],sky.coefficientsG[7]));
        skyCoefficients47.SetRow(2, new Vector4(sky.coefficientsB[4],sky.coefficientsB[5],
                                                sky.coefficientsB[6],sky.coefficientsB[7]));
        skyCoefficients47.SetRow(3, new Vector4(0, 0, 0, 0));
        Vector4 skyCoefficients8 = new Vector4(
                sky.coefficientsR[8],
                sky.coefficientsG[8],
                sky.coefficientsB[8], 0);

        material.SetMatrix("skyCoefficients03", skyCoefficients03);
        material.SetMatrix("skyCoefficients47", skyCoefficients47);
        material.SetVector("skyCoefficients8",  skyCoefficients8);
        material.SetTexture("_Colors", this.colorTexture);
        material.SetTexture("_EmissionColors", this.emissionTexture);
        // Integer division, so 8 colors give 4 and 7 colors give 3.
        material.SetFloat("_ColorCount", this.colors.Length/2);
        material.SetFloat("_DisplacementScale", displacementScale);
        material.SetFloat("_HueShift", sky.hueShift);

        // The first renderer holds its own material copy from Start, which does not follow the
        // shared material, so the same values are set on it here.
        childMeshes[0].material.SetMatrix("skyCoefficients03", skyCoefficients03);
        childMeshes[0].material.SetMatrix("skyCoefficients47", skyCoefficients47);
        childMeshes[0].material.SetVector("skyCoefficients8",  skyCoefficients8);

        childMeshes[0].material.SetTexture("_Colors", this.colorTexture);
        childMeshes[0].material.SetTexture("_EmissionColors", this.emissionTexture);
        childMeshes[0].material.SetFloat("_ColorCount", this.colors.Length/2);
        childMeshes[0].material.SetFloat("_HueShift", sky.hueShift);
        childMeshes[0].material.SetFloat("_DisplacementScale", displacementScale);

    }
}
