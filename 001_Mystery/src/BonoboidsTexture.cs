/*
 * Each frame, renders a square ARGB32 texture with one texel per boid by drawing a quad with a
 * shader that blends two scrolling source textures by a crossfade weight. Start sizes the texture
 * from the boid count and builds the material, so it must run before Update. The static helpers
 * pack float arrays into RGBA float textures.
 */
using UnityEngine;

public class BonoboidsTexture : MonoBehaviour
{
	public BoidParams boidParams;
	int boidTexSize;
	public RenderTexture texture;
	public Texture sourceA;
	public Texture sourceB;
	[Range(0f,1f)]
	public float sourceCrossfade = 0f;
	public Vector2 sourceAOffset;
	public Vector2 sourceBOffset;
	public Vector2 sourceASpeed;
	public Vector2 sourceBSpeed;
	int boidWidth;
	int boidHeight;
	public Shader shader;
	Material mat;
	// Use this for initialization
	void Start ()
	{
		boidTexSize = Mathf.FloorToInt (Mathf.Sqrt ((float)boidParams.NUM_BOIDS));
		boidWidth = boidTexSize;
		boidHeight = boidTexSize;
		mat = new Material (shader);
		// floor(sqrt(NUM_BOIDS)) on each side, e.g. 100 boids give 10×10.
		texture = new RenderTexture (boidWidth, boidHeight, 0, RenderTextureFormat.ARGB32);

	}
	
	// Update is called once per frame
	void Update ()
	{
		// Offsets build up as speed times frame time, so a speed of (0.5, 0) scrolls half a unit
		// per second whatever the frame rate.
		sourceAOffset += sourceASpeed * Time.deltaTime;
		sourceBOffset += sourceBSpeed * Time.deltaTime;
		mat.SetTexture ("_SourceA", sourceA);
		mat.SetTexture ("_SourceB", sourceB);
		mat.SetVector ("_SourceAOffset", sourceAOffset);
		mat.SetVector ("_SourceBOffset", sourceBOffset);
		mat.SetFloat ("_SourceCrossfade", sourceCrossfade);
		DrawLowLevelQuad (0f, 0f, 1f, 1f, texture, mat);



	}

	/// <summary>
	/// Draws in 0–1 orthographic space into dest, once per material pass. With invertY, v is 1 at
	/// y1 and 0 at y2.
	/// </summary>
	static void DrawLowLevelQuad (float x1, float y1, float x2, float y2, RenderTexture dest, Material material)
	{
		RenderTexture.active = dest;
		bool invertY = true;
		GL.PushMatrix ();
		GL.LoadOrtho ();




		for (int i = 0; i < material.passCount; ++i) {
			material.SetPass (i);
			GL.Begin (GL.QUADS);
			float v1, v2;
			if (invertY) {
				v1 = 1f;
				v2 = 0f;      
			} else {
				v1 = 0f;
				v2 = 1f;
			}
			GL.TexCoord2 (0.0f, v1);
			GL.Vertex3 (x1, y1, 0.1f);
			GL.TexCoord2 (1.0f, v1);
			GL.Vertex3 (x2, y1, 0.1f);
			GL.TexCoord2 (1.0f, v2);
			GL.Vertex3 (x2, y2, 0.1f);
			GL.TexCoord2 (0.0f, v2);
			GL.Vertex3 (x1, y2, 0.1f);

			GL.End ();
		}
		GL.PopMatrix ();

	}

	private static byte[] floatsToBytes (float[] floats)
	{
		// Four bytes per float, in the byte order BitConverter uses on the running platform.
		byte[] bytes = new byte[floats.Length * 4];
		int offset = 0;
		for (int i = 0; i < floats.Length; i++) {
			float f = floats [i];

			byte[] pixelValueBytes = System.BitConverter.GetBytes (f);
			System.Buffer.BlockCopy (pixelValueBytes, 0, bytes, offset, pixelValueBytes.Length);
			offset += pixelValueBytes.Length;
		}
		return bytes;
	}

	private static Texture2D createFloatingPointTextureFromData (int width, int height, float[] data)
	{
		byte[] bytes = floatsToBytes (data);
		Texture2D floatTexture = new Texture2D (width, height, TextureFormat.RGBAFloat, false);
		// The data must hold width·height·4 floats to fill an RGBAFloat texture with no mip
		// levels.
		floatTexture.LoadRawTextureData (bytes);
		floatTexture.Apply ();
		return floatTexture;
	}

	private static void setFloatingPointRenderTexture (RenderTexture texture, float[] data)
	{
		byte[] bytes = floatsToBytes (data);
		Texture2D sourceTexture = new Texture2D (texture.width, texture.height, TextureFormat.RGBAFloat, false);
		sourceTexture.LoadRawTextureData (bytes);
		sourceTexture.Apply ();
		Graphics.Blit (sourceTexture, texture);

	}
}
