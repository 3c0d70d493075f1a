/*
 * Renders a tunnel of particles as one quad per grid point, with the grid split across child
 * meshes, and streams new rows into two render textures that the tunnel's material reads. Awake
 * builds the meshes, the height and colour render textures cleared to black, and a texture of
 * random values. Each Update advances a fractional row cursor. Whenever the cursor crosses a whole
 * row, a strip is drawn into the height texture and into the colour texture, each with its own
 * material. Every frame, both textures, the cursor and the tuning values then go to all child
 * renderers through one shared MaterialPropertyBlock.
 */
using UnityEngine;
using System.Collections.Generic;


public class BonoboParticleTunnel : MonoBehaviour {

    public float tunnelLength = 100;
	/// <summary>
	/// Grid width and height in points; the render textures and the random texture use one texel
	/// per point.
	/// </summary>
	public int horizontalDivisions = 100;
	public int verticalDivisions = 100;

	private Mesh mesh;

	[Range(0,2)] public float speed = 0.5f;
	public Vector2 tunnelRadius;
	[Range(3,120)] public float sides = 120;
	[Range(0,0.4f)] public float particleRadius = 0.01f;
	[Range(0,6.2831855f)] public float angleOffset;
	
	[Range(-0.3f,0.3f)] public float angleSpeed;
	[Range(0f,10f)] public float particleScale = 1f;
	public Shader particleTunnelShader;

	public BonoboMain main;
	public BonoboLights lights;

	public bool trackRotation;
	public bool trackPosition;
	
	 /// <summary>
	 /// Fractional row cursor in [0, verticalDivisions), used both as the strip to write and as
	 /// u_startRow.
	 /// </summary>
	 private float currentRow;
	[Range(0,1)] public float fogFraction = 0.1f;
	[Range(0,1)] public float modFraction = 1f;
	[Range(1,10)] public int everyOther = 1;
	[Range(0,1.5f)] public float displacement = 0f;
	[Range(0,1)] public float lineeness;
	[Range(0,5)] public float normalFeather;

	/// <summary>
	/// Counts drawn strips; with everyOther, only strips where count % everyOther == 0 get a
	/// nonzero particle radius.
	/// </summary>
	int count = 0;

	public Shader setHeightShader;
	Material setHeightMaterial;
	RenderTexture heightsTexture;

	Texture2D randomsTexture;

	List<GameObject> children;

	public Shader setColorsShader;
	public float splatRowASpeed = 1;
	public float splatRowBSpeed = 1;

	Material setColorsMaterial;
	RenderTexture colorsTexture;

	public BonoboGlowWave glowWave;

	public Texture2D splatTextureA;
	public float splatRowA;
	public Texture2D splatTextureB;
	public float splatRowB;
	[Range(0,1)] public float splatBlend;
	[Range(0,1)] public float textureAlpha = 1;

	public CarFluid fluid;
	
	/// <summary>
	/// Draws one quad in 0 to 1 ortho coordinates into dest, once per material pass, and leaves
	/// dest as the active render target. With d3d fixed at true, texture v is 1 along y1 and 0
	/// along y2.
	/// </summary>
	static void DrawLowLevelQuad(float x1, float y1, float x2, float y2, RenderTexture dest, Material material) {
		RenderTexture.active = dest;

		bool d3d = true;

		GL.PushMatrix();
		GL.LoadOrtho();
		for (var i = 0; i < material.passCount; i++) {
			material.SetPass(i);
			GL.Begin(GL.QUADS);
			var vFlip = d3d ? 1.0f : 0.0f;
			var oFlip = d3d ? 0.0f : 1.0f;
			GL.TexCoord2(0.0f, vFlip);
			GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1.0f, vFlip);
			GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1.0f, oFlip);
			GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0.0f, oFlip);
			GL.Vertex3(x1, y2, 0.1f);
			GL.End();
		}
		GL.PopMatrix();
	}

	// Use this for initialization
	void Awake () {

		// Points, not vertices, are counted against the limit: 10000 points make 40000 vertices
		// per mesh, within the 65535 reach of 16-bit indices. Example: 150 x 100 = 15000 points
		// gives CeilToInt(1.5) = 2 chunks.
		int vertsLimit = 10000;
		int totalPoints = horizontalDivisions * verticalDivisions;
		int chunks = Mathf.CeilToInt (totalPoints / (float) vertsLimit);

		List<List<Vector3>> newVertices = new List<List<Vector3>>();
		List<List<Vector4>> uvs = new List<List<Vector4>>();
		
		for (int c = 0; c < chunks; c++) {
			newVertices.Add (new List<Vector3>());
			uvs.Add (new List<Vector4>());
		}

		// Rows are visited top down, but each chunk comes from the row-major index, so every chunk
		// receives its points in that reversed row order.
		for (int v = verticalDivisions - 1; v >= 0; v--)  {
			for (int h = 0; h < horizontalDivisions; h++)  {

				int index = v * horizontalDivisions + h;
				int currentChunk = index / vertsLimit;

				for (int i = 0; i < 4; i++) {
					// All four vertices share the grid coordinate (h, v, 0); the UVs below give
					// each one its corner offset, from -1 to 1.
					newVertices[currentChunk].Add(new Vector3(h, v, 0));
				}

				uvs[currentChunk].Add(new Vector4(-1, -1, 0, 0));
				uvs[currentChunk].Add(new Vector4(1, -1, 0, 0));
				uvs[currentChunk].Add(new Vector4(1, 1, 0, 0));
				uvs[currentChunk].Add(new Vector4(-1, 1, 0, 0));
			}
		}

		this.children = new List<GameObject>();

		for (int c = 0; c < chunks; c++)  {

			Mesh mesh = new Mesh();
			mesh.vertices = newVertices[c].ToArray();
			mesh.SetUVs(0,uvs[c]);
			List<int> newTriangles = new List<int>();
			// Two triangles per group of four vertices: (0, 1, 2) and (2, 3, 0).
			for (int i = 0; i < newVertices[c].Count; i+=4) {
				newTriangles.Add(i);
				newTriangles.Add(i+1);
				newTriangles.Add(i+2);
				
				newTriangles.Add(i+2);
				newTriangles.Add(i+3);
				newTriangles.Add(i);
			}
			
			mesh.triangles = newTriangles.ToArray();
			

			float bound = 10000;
			// A 10000-unit cube around the local origin replaces the bounds Unity would compute
			// from the raw grid coordinates, and the renderer is culled against this cube.
			mesh.bounds = new Bounds(new Vector3(0,0,0), new Vector3(bound,bound,bound));
			
			GameObject newChild = new GameObject();
			
			MeshFilter meshFilter = newChild.AddComponent<MeshFilter>();
			meshFilter.mesh = mesh;
			
			MeshRenderer meshRenderer = newChild.AddComponent<MeshRenderer>();
			meshRenderer.material = new Material (this.particleTunnelShader);

			// Each child gets its own material instance and an illuminated component tied to the
			// same lights.
			BonoboIlluminated illuminated = newChild.AddComponent<BonoboIlluminated> ();
			illuminated.lights = lights;
			
			newChild.transform.localPosition = new Vector3();
			// With worldPositionStays false, the child keeps its zero local position under this
			// object.
			newChild.transform.SetParent (gameObject.transform, false);

			children.Add (newChild);

		}
		

		// SET UP RENDER TEXTURE AND MATERIAL FOR CALCULATING HEIGHT FIELD DATA

		heightsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.RHalf);
		heightsTexture.filterMode = FilterMode.Point;
		// Repeat wrapping lets reads past the last row continue from row 0.
		heightsTexture.wrapMode = TextureWrapMode.Repeat;

		colorsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGB32);
		colorsTexture.filterMode = FilterMode.Point;

		UnityEngine.Rendering.CommandBuffer command = new UnityEngine.Rendering.CommandBuffer();
		// Clears both textures to black once, before any strips are written.
		command.SetRenderTarget(heightsTexture);
		command.ClearRenderTarget(true,true,Color.black);
		command.SetRenderTarget (colorsTexture);
		command.ClearRenderTarget (true, true, Color.black);
		Graphics.ExecuteCommandBuffer (command);

		setHeightMaterial = new Material(setHeightShader);
		setColorsMaterial = new Material (setColorsShader);

		randomsTexture = new Texture2D (horizontalDivisions, verticalDivisions, TextureFormat.RGBA32, false, false);
		List<Color> randoms = new List<Color> ();
		// One random RGBA per grid point; SetPixels needs exactly width x height colours.
		for (int i = 0; i < horizontalDivisions * verticalDivisions; i++) {
			randoms.Add (new Color (Random.Range(0f,1f), Random.Range(0f,1f), Random.Range(0f,1f), Random.Range(0f,1f)));
		}
		randomsTexture.SetPixels (randoms.ToArray ());
		randomsTexture.Apply ();
	}
	
	// Update is called once per frame
	void Update () {

		if (Mathf.Abs (angleSpeed) > 0) {
			// Advances per frame, not per second.
			angleOffset += angleSpeed;
		}

		if (trackPosition) {
			transform.position = main.steering.cameraGroup.transform.position;
		}

		if (trackRotation) {
			// Pitch follows the target's height above the camera, flipped when the target is below
			// zero; xDiff / 5 * -90 means a target at 2 and a camera at 1 give -18 degrees.
			float xDiff = main.steering.target.y - main.steering.cameraGroup.transform.position.y;
			if (main.steering.target.y < 0 ) {
				xDiff *= -1;
			}
			transform.localRotation = Quaternion.Euler(xDiff / 5f * -90f, 0, 0);
		}

		if (splatRowASpeed > 0) {
			splatRowA += splatRowASpeed;
			// Keeps the splat rows in [0, verticalDivisions).
			splatRowA = splatRowA % verticalDivisions;
		}

		if (splatRowBSpeed > 0) {
			splatRowB += splatRowBSpeed;
			splatRowB = splatRowB % verticalDivisions;
		}

		// update a segment
		currentRow += (speed * Mathf.Min (Time.deltaTime,0.1f)) * 60f;
		// Delta time is capped at 0.1 s, so one frame advances at most 6 * speed rows; at 60 fps
		// and speed 0.5 the cursor moves half a row per frame and a strip is drawn every second
		// frame. The check runs before the wrap, so crossing the end is still caught: 99.8 + 0.5 =
		// 100.3 has floor 100 > 99, then wraps to 0.3.
		bool increasedRow = Mathf.Floor (currentRow) > Mathf.Floor (currentRow - (speed * Mathf.Min (Time.deltaTime,0.1f)) * 60f);
		currentRow = currentRow % verticalDivisions;

		if (increasedRow) {
			setHeightMaterial.SetFloat ("u_sides", sides);
			setHeightMaterial.SetFloat ("u_angleOffset", angleOffset);
			setHeightMaterial.SetFloat("u_displacement", displacement);

			setHeightMaterial.SetVector ("u_divisions", new Vector4 (horizontalDivisions, verticalDivisions));
			setHeightMaterial.SetTexture("_RandomsTexture", randomsTexture);
			setHeightMaterial.SetFloat("_CurrentRow", currentRow);
			
			setHeightMaterial.SetFloat("_Lineeness", lineeness);
			
			setHeightMaterial.SetFloat("_NormalFeather", normalFeather);
			
			setHeightMaterial.SetVector("_Radius", tunnelRadius);
			setHeightMaterial.SetFloat("_ParticleRadius", particleRadius *  (count % everyOther == 0 ? 1 : 0));

			// The strip covers two rows: with 100 rows and a cursor at 10.3 it spans 0.103 to
			// 0.123 in texture space.
			float frac = currentRow / verticalDivisions;

			DrawLowLevelQuad (0f, frac, 1,   frac + 2.0f / (float) verticalDivisions, heightsTexture, setHeightMaterial);



			setColorsMaterial.SetVector ("u_resolution", new Vector2 (horizontalDivisions, verticalDivisions));
			
			// Point filtering on the splat textures is set again each time a strip is drawn.
			splatTextureA.filterMode = FilterMode.Point;
			splatTextureB.filterMode = FilterMode.Point;

			setColorsMaterial.SetFloat ("u_splatRowA", splatRowA);
			setColorsMaterial.SetTexture ("u_splatTextureA", splatTextureA);
			setColorsMaterial.SetVector ("u_splatTextureResolutionA", new Vector2 (splatTextureA.width, splatTextureA.height));
			
			setColorsMaterial.SetFloat ("u_splatRowB", splatRowB);
			setColorsMaterial.SetTexture ("u_splatTextureB", splatTextureB);
			setColorsMaterial.SetVector ("u_splatTextureResolutionB", new Vector2 (splatTextureB.width, splatTextureB.height));

			setColorsMaterial.SetFloat ("u_alpha", textureAlpha);
			setColorsMaterial.SetFloat ("u_blend", splatBlend);

			
			// The colour strip covers the same rows as the height strip.
			DrawLowLevelQuad (0f, frac, 1,   frac + 2.0f / (float) verticalDivisions, colorsTexture, setColorsMaterial);

			
			count++;

		}
		
		// One block, rebuilt each frame, is shared by every child renderer.
		MaterialPropertyBlock block =new MaterialPropertyBlock();
		
		block.SetTexture("u_heightsTexture", heightsTexture);
		block.SetTexture ("_FluidTexture", fluid.heightfieldTexture);
		block.SetFloat ("u_startRow", currentRow);
		block.SetVector ("u_divisions", new Vector4 (horizontalDivisions, verticalDivisions));
		block.SetTexture ("_ColorsTexture", colorsTexture);
		block.SetFloat ("_TunnelLength", tunnelLength);
		
		
		
		Vector3 CameraPosition = Vector3.zero;
		// The world origin relative to this object, divided per axis by its local scale: position
		// (10, 0, 0) with scale (2, 1, 1) gives (-5, 0, 0).
		Vector3 difference = Vector3.Scale( CameraPosition - gameObject.transform.position, new Vector3(1f/gameObject.transform.localScale.x, 1f/gameObject.transform.localScale.y, 1f/gameObject.transform.localScale.z) );
		block.SetVector ("_CameraPosition", difference);
		block.SetFloat("_ParticleScale", particleScale);
		block.SetFloat ("_FogFraction", fogFraction);
		block.SetFloat ("_ModFraction", modFraction);
		
		block.SetFloat ("_WaveZ", glowWave.waveZ);
		block.SetFloat ("_WaveWidth", glowWave.waveWidth);
		block.SetFloat ("_WaveBoost", glowWave.waveBoost);
		block.SetFloat ("_WaveMod", glowWave.waveMod);
		
		for (int i = 0; i < children.Count; i++) {
			children[i].GetComponent<MeshRenderer>().SetPropertyBlock(block);
		}
	}

	/// <summary>
	/// Only enables the child renderers; nothing else about the tunnel changes.
	/// </summary>
	public void ShowTunnel () {

		for (int i = 0; i < children.Count; i++) {
			children[i].GetComponent<MeshRenderer>().enabled = true;
		}

	}

	public void HideTunnel () {

	}
}
