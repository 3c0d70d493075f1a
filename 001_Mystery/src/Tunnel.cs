/*
 * Renders a scrolling tunnel from a flat grid mesh whose vertices hold only integer column and row
 * indices, leaving the shape to cylinderShader. A float render texture with one texel per grid
 * cell holds the heights. Each time the scroll position crosses a whole row, Update draws a fresh
 * band into that texture with setHeightMaterial and the current shape settings. Every frame the
 * renderer receives the height texture, TunnelTexture's colour texture and offset, and the start
 * row through a property block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Tunnel : MonoBehaviour
{
    Mesh mesh;

    public int horizontalDivisions = 100;
    public int verticalDivisions = 100;

    public Vector2 tunnelRadius;
    public float tunnelLength = 100f;
    public Shader cylinderShader;
    private float currentRow = 0f;

    [Range(0f, 1f)]
    public float speed = 0.5f;

    [Range(0f, 2f * Mathf.PI)]
    public float angleOffset = 0f;

    [Range(0f, 0.5f)]
    public float displacement = 0f;

    [Range(3f, 120f)]
    public float sides = 120f;

    public Shader setHeightShader;
    Material setHeightMaterial;
    RenderTexture heightsTexture;

    public TunnelTexture tunnelTexture;

    /// <summary>
    /// Draws a quad from x1,y1 to x2,y2 into dest, in the 0..1 space set by GL.LoadOrtho, once per
    /// shader pass, with texture coordinates flipped vertically. dest is left as the active render
    /// target.
    /// </summary>
    private static void DrawLowLevelQuad(float x1, float y1, float x2, float y2, RenderTexture dest, Material material)
    {
        RenderTexture.active = dest;
        bool invert = true;
        GL.PushMatrix();
        GL.LoadOrtho();

        for (int i = 0; i < material.passCount; ++i)
        {
            material.SetPass(i);
            GL.Begin( GL.QUADS );
            float yStart;
            float yEnd;

            if (invert)
            {
                yStart = 1f;
                yEnd = 0f;
            }
            else
            {
                yStart = 0f;
                yEnd = 1f;
            }
            GL.TexCoord2(0f, yStart);
            GL.Vertex3(x1, y1, .1f);    // BL
			GL.TexCoord2(1f, yStart);
            GL.Vertex3(x2, y1, .1f);    // BR
			GL.TexCoord2(1f, yEnd);
            GL.Vertex3(x2, y2, .1f);    // TR
            GL.TexCoord2(0f, yEnd);
            GL.Vertex3(x1, y2, .1f);    // TL
			GL.End();
        }
        GL.PopMatrix();
    }

    // Use this for initialization
    void Start()
    {
        mesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<Vector4> uvs = new List<Vector4>();
        List<int> tris = new List<int>();

        int nv = 0;
        // Rows are emitted from the top down, and each quad gets four vertices of its own, so no
        // vertex is shared between quads.
        for (int y = verticalDivisions - 1; y >= 0 ; y--)                           //vertical rows
        {
            // Each row gets horizontalDivisions - 1 quads: 100 divisions give 99 quads per row, or
            // 9900 quads with 100 rows.
            for (int i = 0; i < horizontalDivisions - 1; i++)   //vertical columns 
            {
                vertices.Add(new Vector3(i, y, 0));                                 //quad bottom left
                vertices.Add(new Vector3((i + 1) % horizontalDivisions, y, 0));     //quad bottom right
                vertices.Add(new Vector3((i + 1) % horizontalDivisions, y+1, 0));   //quad top right
                vertices.Add(new Vector3(i, y+1, 0));                               //quad top left

                // All four corners carry the quad's own column and row, so the shader can treat
                // the whole quad as one grid cell.
                for (int j = 0; j < 4; j++) uvs.Add(new Vector4(i, y, 0, 0));       //set ouv for shader
                
                tris.Add(nv);
                tris.Add(nv + 1);
                tris.Add(nv + 2);
                tris.Add(nv + 2);
                tris.Add(nv + 3);
                tris.Add(nv);
                nv += 4;
            }
        }

        mesh.vertices = vertices.ToArray();
        mesh.SetUVs(0, uvs);
        mesh.triangles = tris.ToArray();

        float inf = 10000;

        // Vertex positions are grid indices rather than drawn positions, so a large fixed bound
        // keeps the renderer from being culled.
        mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(inf, inf, inf));  //deal with mesh clipping

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.material = new Material(cylinderShader);

        heightsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGBFloat);
        // Point filtering keeps each cell's height from blending with its neighbours.
        heightsTexture.filterMode = FilterMode.Point;

		CommandBuffer initBuf = new CommandBuffer();
		initBuf.SetRenderTarget(heightsTexture);
		// Every cell starts at zero before any band is drawn.
		initBuf.ClearRenderTarget(true, true, Color.black);
		Graphics.ExecuteCommandBuffer(initBuf);
		initBuf.Release();

        setHeightMaterial = new Material(setHeightShader);
    }

    // Update is called once per frame
    void Update()
    {
        currentRow += speed;
        // Whole-row parts are compared before wrapping. With speed 0.5 the row goes 0.5, 1.0, 1.5,
        // 2.0, and a band is drawn only at 1.0 and 2.0; speed 0 never draws.
        bool newRow = Mathf.Floor(currentRow) > Mathf.Floor(currentRow - speed);
        currentRow %= verticalDivisions;

        if (newRow)
        {
            setHeightMaterial.SetFloat("u_sides", sides);
            setHeightMaterial.SetFloat("u_angleOffset", angleOffset);
            setHeightMaterial.SetFloat("u_displacement", displacement);
            setHeightMaterial.SetVector("u_divisions", new Vector4(horizontalDivisions, verticalDivisions));
            setHeightMaterial.SetFloat("_Lineeness", 0);
            setHeightMaterial.SetFloat("_NormalFeather", 0);
            setHeightMaterial.SetVector("_Radius", tunnelRadius);

            float currentRowVal = currentRow / verticalDivisions;
            // The band starts at the row's normalised position and is two rows tall; row 10 of 100
            // covers 0.10 to 0.12.
            DrawLowLevelQuad(0, currentRowVal, 1, currentRowVal + (2f / verticalDivisions), heightsTexture, setHeightMaterial);
		}

        // Per-frame values go through a property block, so the material itself is not modified.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetTexture("u_heightsTexture", heightsTexture);
        propertyBlock.SetTexture("u_texture", tunnelTexture.texture);
        propertyBlock.SetVector("u_textureOffset", tunnelTexture.textureOffset);
        propertyBlock.SetFloat("u_startRow", currentRow);
        propertyBlock.SetFloat("_TunnelLength", tunnelLength);
        propertyBlock.SetVector("u_divisions", new Vector4(horizontalDivisions, verticalDivisions, 0, 0));

        gameObject.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
    }

    // Releases what Start created; there is nothing to release if Start never ran.
    void OnDestroy()
    {
        if (heightsTexture == null) return;
        heightsTexture.Release();
        Destroy(mesh);
        // This is the material created from cylinderShader in Start.
        Destroy(GetComponent<MeshRenderer>().sharedMaterial);
        Destroy(setHeightMaterial);
    }

}
