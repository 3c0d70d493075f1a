/*
 * Paints a scrolling colour texture row by row on the GPU. Each Splat draws a two-row band at
 * currentRow with a material fed two source textures, their current rows and a blend factor. It
 * then publishes the band's position as textureOffset and moves to the next row. Update runs speed
 * splats per frame and advances both source rows, with optional Perlin jitter. Source textures can
 * be swapped from textureLib and the blend tweened through iTween, while Tunnel, TunnelSH and
 * TunnelTextureTarget read these public fields directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class TunnelTexture : MonoBehaviour
{
    public RenderTexture texture;
    public int width;
    public int height;
    [Range(1,10)]
    public int speed = 1;

    public Shader updateShader;
    public Shader updateShaderBlack;
    Material updateMaterial;
    Material updateMaterialBlack;
    [Range(0,1)]
    public float alpha = 1f;
    public bool splatBlack = false;

    public Texture2D splatTextureA;
    public float splatRowA = 0;
    public Texture2D splatTextureB;
    public float splatRowB = 0;

    public float splatRowASpeed = 1f;
    public float splatRowBSpeed = 1f;
    public float splatRowANoise = 0;
    public float splatRowBNoise = 0;
    public float splatRowANoiseSpeed = 1f;
    public float splatRowBNoiseSpeed = 1f;

    public List<Texture2D> textureLib;
    [Range(0, 1)]
    public float splatBlend = 0;
    public int currentRow = 0;
    public Vector2 textureOffset;

    // Use this for initialization
    void Start()
    {
        texture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        texture.filterMode = FilterMode.Bilinear;
        // Repeat wrapping lets readers shift by textureOffset and wrap past the bottom edge.
        texture.wrapMode = TextureWrapMode.Repeat;

        CommandBuffer initBuf = new CommandBuffer();
		initBuf.SetRenderTarget(texture);
		// Rows not yet painted stay fully transparent.
		initBuf.ClearRenderTarget(true, true, new Color(0, 0, 0, 0));
		Graphics.ExecuteCommandBuffer(initBuf);

        updateMaterial = new Material(updateShader);
        updateMaterialBlack = new Material(updateShaderBlack);
    }

    /// <summary>
    /// Draws a quad from x1,y1 to x2,y2 into dest, in GL.LoadOrtho's 0..1 space, once per shader
    /// pass, with texture coordinates flipped vertically.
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

    void Splat()
    {
        splatTextureA.filterMode = FilterMode.Bilinear;
        splatTextureB.filterMode = FilterMode.Bilinear;

        updateMaterial.SetFloat("u_splatRowA", splatRowA);
        updateMaterial.SetTexture("u_splatTextureA", splatTextureA);
        // The row is passed in texels together with the texture's size.
        updateMaterial.SetVector("u_splatTextureResolutionA", new Vector2(splatTextureA.width, splatTextureA.height));

        updateMaterial.SetFloat("u_splatRowB", splatRowB);
        updateMaterial.SetTexture("u_splatTextureB", splatTextureB);
        updateMaterial.SetVector("u_splatTextureResolutionB", new Vector2(splatTextureB.width, splatTextureB.height));

        updateMaterial.SetFloat("u_alpha", alpha);
        updateMaterial.SetFloat("u_blend", splatBlend);

        // With height 256 and row 10, the band runs from 10/256 to 12/256.
        float val = (float) currentRow / (float)height;

        // splatBlack swaps in the second material; the band position stays the same.
        if(!splatBlack) DrawLowLevelQuad(0, val, 1, val + (2f / height), texture, updateMaterial);
        else DrawLowLevelQuad(0, val, 1, val + (2f / height), texture, updateMaterialBlack);

        textureOffset = new Vector2(0, (float)currentRow / (float)height);
        // textureOffset comes from the row just painted, set before currentRow moves on and wraps.
        currentRow = (currentRow + 1) % height;
    }

    // Update is called once per frame
    void Update()
    {
        // Speed 3 paints three new rows per frame.
        for (int i = 0; i < speed; ++i)
        {
            Splat();
        }
        
        // A speed of zero or below freezes the row, noise included.
        if(splatRowASpeed > 0)
        {
            splatRowA += splatRowASpeed;
            // Perlin noise is roughly 0..1, so this adds between 0 and about splatRowANoise whole
            // rows. Without noise, height 256 and speed 1 take row 255 to 256, which wraps to 0.
            splatRowA += Mathf.FloorToInt(splatRowANoise * Mathf.PerlinNoise(splatRowA/height, splatRowANoiseSpeed * splatRowA / height));
            splatRowA %= height;
        }

        if (splatRowBSpeed > 0)
        {
            splatRowB += splatRowBSpeed;
            splatRowB += Mathf.FloorToInt(splatRowBNoise * Mathf.PerlinNoise(splatRowB / height, splatRowBNoiseSpeed * splatRowB / height));
            splatRowB %= height;
        }
    }

    public void SwopTexture(bool destination, int index)
    {
        // Indices at or above the list size are ignored.
        if (index < textureLib.Count)
        {
            Texture2D tex = textureLib[index];
            // true replaces source A, false replaces source B.
            if (destination) splatTextureA = tex;
            else splatTextureB = tex;
        }
    }



    public void SetBlendOverTime(float val, float time)
    {
        Hashtable args = new Hashtable();
        // Starting from the current blend lets a new fade continue from wherever the last one
        // stopped, without a jump.
        args.Add("from", splatBlend);
        args.Add("to", val);
        args.Add("time", time);
        args.Add("easetype", iTween.EaseType.linear);
        args.Add("onupdate", "onBlendUpdate");
        args.Add("onupdatetarget", this.gameObject);

        iTween.ValueTo(this.gameObject, args);
    }

    void onBlendUpdate(float val)
    {
        splatBlend = val;
    }
}
