/*
 * Draws a tunnel of particle quads whose shapes and colours come from two textures with one texel
 * per quad. Start builds meshes in which each quad is four vertices at its grid index (i, j), with
 * corner offsets in the UVs. It also creates the heights, colours and random-value textures. Each
 * frame Update moves a fractional row pointer, and every time the pointer crosses into a new row
 * it draws a strip of that row into the heights and colours textures with DrawLowLevelQuad. It
 * then passes the textures, the row pointer and the fluid heightfield to every child renderer
 * through a property block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CarHyperspace : MonoBehaviour {

    Mesh mesh;
    public Shader particleTunnelShader;

    List<GameObject> children;

    public float tunnelLength = 100;

    public int horizontalDivisions = 100;
    public int verticalDivisions = 100;

    [Range(0,2)]
    public float speed = 0.5f;

    /// <summary>
    /// Fractional row pointer; it is wrapped modulo verticalDivisions each frame.
    /// </summary>
    float currentRow = 0;

    public Shader setHeightShader;
    Material setHeightMaterial;
    RenderTexture heightsTexture;
    /// <summary>
    /// One random RGBA value per quad, set once in Start and shared by the height shader and the
    /// tunnel shader.
    /// </summary>
    Texture2D randomsTexture;

    [Range(0, 6.29f)]
    public float angle;

    [Range(0, Mathf.PI)]
    public float angleSpread = 0.1f;
    public float radius = 2;
    public float radiusSpread = 1;
    public float minRadius = 0.2f;
    public bool mirror;
    /// <summary>
    /// Counts row writes; everyOther uses it to choose which rows get texture colour.
    /// </summary>
    int count = 0;
    public float lineLength = 2;
    public float lineWidth = 0.01f;
    public Shader setColorsShader;
    Material setColorsMaterial;

    public RenderTexture colorsTexture;
    public Texture2D splatTextureA;
    

    

    public float splatRowA;
    public Texture2D splatTextureB;
    public float splatRowB;
    public float splatRowASpeed = 1;
    public float splatRowBSpeed = 1;

    
    [Range(0,1)]
    public float splatBlend;
    [Range(0,1)]
    public float textureAlpha = 1;

    [Range(0,1)]
    public float fogFraction = 0.1f;

    [Range(0,1)]
    public float modFraction = 1;

    [Range(1,10)]
    public int everyOther = 1;

    public CarFluid fluid;

    /// <summary>
    /// Draws one quad in 0..1 orthographic space into dest, once for each shader pass, and leaves
    /// dest as the active render target.
    /// </summary>
    static void DrawLowLevelQuad(float x1, float y1, float x2, float y2, RenderTexture dest, Material material)
    {
        RenderTexture.active = dest;
        // flip is always true, so v is 1 along y1 and 0 along y2.
        bool flip = true;
        
        GL.PushMatrix();
        GL.LoadOrtho();
        for (int pass = 0; pass < material.passCount; pass++)
        {
            material.SetPass(pass);
            GL.Begin(GL.QUADS);
            float v1, v2;
            if (flip)
            {
                v1 = 1;
                v2 = 0;
            }
            else
            {
                v1 = 0;
                v2 = 1;
            }
            GL.TexCoord2(0f, v1);
            GL.Vertex3(x1, y1, 0.1f);
            GL.TexCoord2(1f, v1);
            GL.Vertex3(x2, y1, 0.1f);
            GL.TexCoord2(1f, v2);
            GL.Vertex3(x2, y2, 0.1f);
            GL.TexCoord2(0f, v2);
            GL.Vertex3(x1, y2, 0.1f);

            GL.End();
        }
        GL.PopMatrix();
    }

    // Use this for initialization
    void Start () {
        // Applied to the quad index, not the vertex index, so each mesh holds up to 10000 quads,
        // which is 40000 vertices.
        const int MAX_VERTS = 10000;

        int totalVertices = horizontalDivisions * verticalDivisions;
        int meshes = 1 + (totalVertices / MAX_VERTS);

        List<List<Vector3>> verts = new List<List<Vector3>>();
        List<List<Vector4>> uvs = new List<List<Vector4>>();
        for (int i=0; i<meshes; i++)
        {
            verts.Add(new List<Vector3>());
            uvs.Add(new List<Vector4>());
        }

        int index = 0;
        // Rows are visited from the top down, so vertices are listed in descending row order
        // within each mesh.
        for (int j = verticalDivisions-1; j >= 0; j--) 
        {
            
            for (int i=0; i<horizontalDivisions; i++)
            {
                int realIndex = j * horizontalDivisions + i;
                int meshIndex = realIndex / MAX_VERTS;
                // All four corners share the grid index; only the UV below tells them apart.
                for (int v=0; v<4; v++)
                {
                    verts[meshIndex].Add(new Vector3(i, j, 0));
                }

                // Corner offsets run from -1 to 1 around the quad centre, in the same order as the
                // triangle indices below.
                uvs[meshIndex].Add(new Vector4(-1, -1, 0, 0));
                uvs[meshIndex].Add(new Vector4(1, -1, 0, 0));
                uvs[meshIndex].Add(new Vector4(1, 1, 0, 0));
                uvs[meshIndex].Add(new Vector4(-1, 1, 0, 0));
                
            }
        }

        children = new List<GameObject>();

        for(int meshIndex=0; meshIndex<meshes; meshIndex++)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = verts[meshIndex].ToArray();
            mesh.SetUVs(0, uvs[meshIndex]);

            List<int> tris = new List<int>();
            // Two triangles per quad: (i, i+1, i+2) and (i+2, i+3, i).
            for (int i = 0; i < verts[meshIndex].Count; i += 4)
            {
                tris.Add(i);
                tris.Add(i+1);
                tris.Add(i+2);
                tris.Add(i+2);
                tris.Add(i+3);
                tris.Add(i);
            }
            mesh.triangles = tris.ToArray();

            // Vertex positions here are grid indices, so a 10000-unit box around the origin keeps
            // Unity's culling from dropping these meshes.
            float boundsSize = 10000;
            mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(boundsSize, boundsSize, boundsSize));

            GameObject meshObject = new GameObject();
            MeshFilter mf = meshObject.AddComponent<MeshFilter>();
            mf.mesh = mesh;
            MeshRenderer mr = meshObject.AddComponent<MeshRenderer>();
            mr.material = new Material(particleTunnelShader);

            meshObject.transform.localPosition = new Vector3(0, 0, 0);
            // With worldPositionStays false, the zero local position set above is kept under the
            // parent.
            meshObject.transform.SetParent(gameObject.transform, false);

            children.Add(meshObject);
        }
        // One texel per quad, and point filtering so each quad reads exactly its own texel.
        heightsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGBFloat);
        heightsTexture.filterMode = FilterMode.Point;

        colorsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGB32);
        colorsTexture.filterMode = FilterMode.Point;

        CommandBuffer cb = new CommandBuffer();
        cb.SetRenderTarget(heightsTexture);
        cb.ClearRenderTarget(true, true, Color.black);
        cb.SetRenderTarget(colorsTexture);
        cb.ClearRenderTarget(true, true, Color.black);
        Graphics.ExecuteCommandBuffer(cb);


        setHeightMaterial = new Material(setHeightShader);
        setColorsMaterial = new Material(setColorsShader);

        randomsTexture = new Texture2D(horizontalDivisions, verticalDivisions, TextureFormat.RGBA32, false, false);
        List<Color> colors = new List<Color>();
        // Fills every texel with four independent random values in 0..1.
        for (int i = 0; i < horizontalDivisions * verticalDivisions; i++ )
        {
            colors.Add(new Color(Random.Range(0f, 1), Random.Range(0f, 1), Random.Range(0f, 1), Random.Range(0f, 1)));
        }
        randomsTexture.SetPixels(colors.ToArray());
        randomsTexture.Apply();
    }





    // Update is called once per frame
    void Update () {

        // The splat rows move only when their speed is positive and wrap within
        // 0..verticalDivisions.
        if (splatRowASpeed > 0)
        {
            splatRowA += splatRowASpeed;
            splatRowA = splatRowA % verticalDivisions;
        }

        if (splatRowBSpeed > 0)
        {
            splatRowB += splatRowBSpeed;
            splatRowB = splatRowB % verticalDivisions;
        }

        currentRow += speed;
        // Row data is written only when the integer part of currentRow grows: at speed 0.5, going
        // from 3.5 to 4.0 writes but 4.0 to 4.5 does not, so a row is written every other frame;
        // at speed 0 nothing is written.
        bool updateHeights = Mathf.Floor(currentRow) > Mathf.Floor(currentRow - speed);
        // The wrap comes after the test, so going from 99.5 to 100 with 100 rows still counts as a
        // new row and then becomes 0.
        currentRow = currentRow % verticalDivisions;


        if (updateHeights) {
            setHeightMaterial.SetFloat("_Angle", angle);
            setHeightMaterial.SetFloat("_AngleSpread", angleSpread);
            setHeightMaterial.SetFloat("_Radius", radius);
            setHeightMaterial.SetFloat("_RadiusSpread", radiusSpread);
            setHeightMaterial.SetFloat("_MinRadius", minRadius);
            setHeightMaterial.SetTexture("_RandomsTexture", randomsTexture);


            setHeightMaterial.SetFloat("_CurrentRow", currentRow);
            setHeightMaterial.SetInt("_Mirror", mirror ? 1 : 0);
            setHeightMaterial.SetFloat("_Length", lineLength);
            setHeightMaterial.SetFloat("_Width", lineWidth);
            setHeightMaterial.SetVector("_Divisions", new Vector2(horizontalDivisions, verticalDivisions));


            // Normalised position of the row pointer in texture space.
            float rowValue = currentRow / verticalDivisions;

            // The strip is two texel rows tall: with 100 rows and currentRow 40 it covers y 0.40
            // to 0.42.
            DrawLowLevelQuad(0, rowValue, 1, rowValue + (2.0f / verticalDivisions), heightsTexture, setHeightMaterial);

            splatTextureA.filterMode = FilterMode.Point;
            splatTextureB.filterMode = FilterMode.Point;

            setColorsMaterial.SetVector("u_resolution", new Vector2(horizontalDivisions, verticalDivisions));
            setColorsMaterial.SetFloat("u_splatRowA", splatRowA);
            setColorsMaterial.SetTexture("u_splatTextureA", splatTextureA);
            setColorsMaterial.SetVector("u_splatTextureResolutionA", new Vector2(splatTextureA.width, splatTextureA.height));
            setColorsMaterial.SetFloat("u_splatRowB", splatRowB);
            setColorsMaterial.SetTexture("u_splatTextureB", splatTextureB);
            setColorsMaterial.SetVector("u_splatTextureResolutionB", new Vector2(splatTextureB.width, splatTextureB.height));
             

            // The alpha is 1 only when count is a multiple of everyOther: with 3, row writes get
            // texture colour in the pattern on, off, off, on.
            float alpha = (((count % everyOther) == 0) ? 1:0);
            setColorsMaterial.SetFloat("u_alpha", textureAlpha*alpha);
            setColorsMaterial.SetFloat("u_blend", splatBlend);
            


            DrawLowLevelQuad(0, rowValue, 1, rowValue + (2.0f / verticalDivisions), colorsTexture, setColorsMaterial);
            
            count += 1;
        }
            

        // One block is built each frame and given to every child, so all meshes get the same
        // values.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        propertyBlock.SetTexture("u_heightsTexture", heightsTexture);
        // Read every frame because CarFluid swaps which texture this field refers to.
        propertyBlock.SetTexture("_FluidTexture", fluid.heightfieldTexture);
        // The tunnel shader gets the row pointer, so drawing follows the newest written row.
        propertyBlock.SetFloat("u_startRow", currentRow);
        propertyBlock.SetVector("u_divisions", new Vector4(horizontalDivisions, verticalDivisions, 0, 0 ));
        propertyBlock.SetTexture("_ColorsTexture", colorsTexture);
        


        for(int meshIndex=0; meshIndex < children.Count; meshIndex++)
        {
            propertyBlock.SetFloat("_TunnelLength", tunnelLength);
            propertyBlock.SetVector("_CameraPosition", new Vector3(0, 0,0 ));
            propertyBlock.SetFloat("_FogFraction", fogFraction);
            propertyBlock.SetFloat("_ModFraction", modFraction);
            propertyBlock.SetTexture("_RandomsTexture", randomsTexture);
            
            // Applies the block to this child's renderer without changing its shared material.
            children[meshIndex].GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
        }

        
    }
}
