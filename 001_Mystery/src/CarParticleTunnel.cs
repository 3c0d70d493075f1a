/*
 * Draws a tunnel of particles from a grid of zero-area quads whose rows are filled, one band at a
 * time, from GPU textures. Awake splits horizontalDivisions × verticalDivisions quads across child
 * meshes. It also creates a float heights texture, a colors texture and a fixed texture of random
 * values. Each Update advances a fractional row cursor that wraps at verticalDivisions. Whenever
 * the cursor crosses a whole row, DrawLowLevelQuad runs the height and color materials over a
 * two-row band at that spot, so both textures work as ring buffers. Every frame a property block
 * passes both textures, the cursor and the fluid's heightfield to every child renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;

public class CarParticleTunnel : MonoBehaviour
{
    Mesh mesh;
    public Vector2 tunnelRadius;
    public float tunnelLength = 100;
	public Shader particleTunnelShader;

	public int horizontalDivisions = 100;
	public int verticalDivisions = 100;
	[Range(0f, 2f)] public float speed = 0.5f;
	/// <summary>
	/// Fractional row cursor in [0, verticalDivisions). Crossing a whole number triggers a band
	/// write, and the child renderers receive it as u_startRow.
	/// </summary>
	private float currentRow = 0f;

	[Range(3, 120)] public float sides = 120f;

	[Range(0f, Mathf.PI*2)] public float angleOffset = 0f;
	[Range(-0.3f, 0.3f)] public float angleSpeed = 0f;

	[Range(0f, 1.5f)] public float displacement = 0f;
	[Range(0f, 0.4f)] public float particleRadius = 0.01f;

	[Range(0f, 10f)] public float particleScale = 1f;
	[Range(0f, 1f)] public float fogFraction = 0.1f;
	[Range(0f, 1f)] public float modFraction = 1f;
	[Range(0f, 1f)] public float lineeness = 0f;
	[Range(0f, 5f)] public float normalFeather = 0f;
	[Range(1, 10)] public int everyOther = 1;

	/// <summary>
	/// Counts band writes. Together with everyOther it decides which writes get a nonzero
	/// _ParticleRadius.
	/// </summary>
	int count;
	public Shader setHeightShader;
    Material setHeightMaterial;
    RenderTexture heightsTexture;
    Texture2D randomsTexture;
    List<GameObject> children;

	public Shader setColorsShader;
	Material setColorsMaterial;
	RenderTexture colorsTexture;

	public Texture2D splatTextureA;
	public Texture2D splatTextureB;
	public float splatRowA = 0f;
	public float splatRowB = 0f;
	public float splatRowASpeed = 1f;
	public float splatRowBSpeed = 1f;
	[Range(0f, 1f)] public float splatBlend = 0f;
	[Range(0f, 1f)] public float textureAlpha = 1f;

	public CarFluid fluid;

	/// <summary>
	/// Draws one quad with each pass of material into dest, in orthographic 0..1 coordinates, so
	/// (0, y1)-(1, y2) spans the full texture width. When it returns, the active render target is
	/// still dest.
	/// </summary>
	private static void DrawLowLevelQuad(float x1, float y1, float x2, float y2, RenderTexture dest, Material material) {
		RenderTexture.active = dest;
		bool invert = true;
		GL.PushMatrix();
		GL.LoadOrtho();
		for (int i = 0; i < material.passCount; i++) {
			material.SetPass(i);
			GL.Begin(GL.QUADS);
			float up, down;
			// invert is fixed to true, so v runs from 1 at y1 down to 0 at y2.
			if (invert) {
				up = 1f;
				down = 0f;
			} else {
				down = 1f;
				up = 0f;
			}
			GL.TexCoord2(0f, up);
			GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1f, up);
			GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1f, down);
			GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0f, down);
			GL.Vertex3(x1, y2, 0.1f);
			GL.End();
		}
		GL.PopMatrix();
	}

    void Awake()
    {
		// The cap counts quads, not vertices. Each mesh takes up to 10,000 quads, which is 40,000
		// vertices and stays under the 65,535 reachable with Unity's default 16-bit index format.
		int maxVertsPerMesh = 10000;

		int requiredQuads = horizontalDivisions * verticalDivisions;

		// Rounds up. For example, 100 × 100 = 10,000 quads gives one mesh, and 150 × 100 = 15,000
		// gives two.
		int numberOfMeshes = Mathf.CeilToInt((float)requiredQuads / maxVertsPerMesh);

		List<List<Vector3>> vertices = new List<List<Vector3>>();
		List<List<Vector4>> uvs = new List<List<Vector4>>();

		for (int i = 0; i < numberOfMeshes; i++) {
			vertices.Add(new List<Vector3>());
			uvs.Add(new List<Vector4>());
		}

		// The mesh a quad lands in depends only on its row-major index y*horizontalDivisions+x,
		// not on this top-down loop order.
		for (int y = verticalDivisions-1; y >= 0; y--) {
			for (int x = 0; x < horizontalDivisions; x++) {
				// each quad is made up of 4 vertices at the same position, with different uvs
				int thisIndex = y*horizontalDivisions + x;

				int meshIndex = thisIndex / maxVertsPerMesh;

				for (int yOffset = 0; yOffset < 4; yOffset++) {
					vertices[meshIndex].Add(new Vector3(x, y, 0));
				}

				// The four corners share the integer grid position and differ only in uv0.xy (±1,
				// ±1). The quad therefore has no area until something reading uv0 spreads it out.
				uvs[meshIndex].Add(new Vector4(-1f, -1f, 0, 0));
				uvs[meshIndex].Add(new Vector4(1f, -1f, 0, 0));
				uvs[meshIndex].Add(new Vector4(1f, 1f, 0, 0));
				uvs[meshIndex].Add(new Vector4(-1f, 1f, 0, 0));
			}
		}

		children = new List<GameObject>();

		for (int meshIndex = 0; meshIndex < numberOfMeshes; meshIndex++) {
			Mesh thisMesh = new Mesh();

			thisMesh.vertices = vertices[meshIndex].ToArray();
			thisMesh.SetUVs(0, uvs[meshIndex]);

			List<int> triangles = new List<int>();

			// Each group of four vertices becomes two triangles, 0-1-2 and 2-3-0.
			for (int i = 0; i < vertices[meshIndex].Count; i+= 4) {
				triangles.Add(i+0);
				triangles.Add(i+1);
				triangles.Add(i+2);
				triangles.Add(i+2);
				triangles.Add(i+3);
				triangles.Add(i+0);
			}

			thisMesh.triangles = triangles.ToArray();

			// Oversized bounds keep Unity from frustum-culling these meshes, whose stored
			// positions are only grid indices.
			float megaRadius = 10000f;
			thisMesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(megaRadius, megaRadius, megaRadius));
			

			GameObject thisMeshGO = new GameObject();

			MeshFilter thisFilter = thisMeshGO.AddComponent<MeshFilter>();
			thisFilter.mesh = thisMesh;

			MeshRenderer thisRenderer = thisMeshGO.AddComponent<MeshRenderer>();

			// Each child gets its own Material instance. Per-frame values arrive through the
			// property block in Update instead.
			thisRenderer.material = new Material(particleTunnelShader);

			thisMeshGO.transform.localPosition = new Vector3(0f, 0f, 0f);

			thisMeshGO.transform.SetParent(this.gameObject.transform, false);

			children.Add(thisMeshGO);
		}

		// One texel per quad. Point filtering makes each quad read its exact texel, and Repeat
		// wrap lets lookups past the last row continue at row 0.
		heightsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGBFloat);
		heightsTexture.filterMode = FilterMode.Point;
		heightsTexture.wrapMode = TextureWrapMode.Repeat;

		colorsTexture = new RenderTexture(horizontalDivisions, verticalDivisions, 0, RenderTextureFormat.ARGB32);
		colorsTexture.filterMode = FilterMode.Point;

		// Both render textures start cleared to black, so rows not yet written read as zero.
		CommandBuffer commandBuffer = new CommandBuffer();
		commandBuffer.SetRenderTarget(heightsTexture);
		commandBuffer.ClearRenderTarget(true, true, Color.black);
		commandBuffer.SetRenderTarget(colorsTexture);
		commandBuffer.ClearRenderTarget(true, true, Color.black);
		Graphics.ExecuteCommandBuffer(commandBuffer);

		setHeightMaterial = new Material(setHeightShader);
		setColorsMaterial = new Material(setColorsShader);

		// Holds one random RGBA value per cell, drawn once here and reused by every height pass.
		randomsTexture = new Texture2D(horizontalDivisions, verticalDivisions, TextureFormat.RGBA32, false, false);

		List<Color> thesePixels = new List<Color>();

		for (int i = 0; i < horizontalDivisions*verticalDivisions; i++) {
			thesePixels.Add(new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)));
		}

		randomsTexture.SetPixels(thesePixels.ToArray());

		randomsTexture.Apply();
	}
    
    void Update()
    {
		// angleOffset keeps growing without wrapping. The Range attribute only limits editing in
		// the inspector.
		if (Mathf.Abs(angleSpeed) > 0f) {
			angleOffset += angleSpeed;
		}

		// Splat rows wrap into [0, verticalDivisions) only while their speed is positive. A zero
		// or negative speed freezes them.
		if (splatRowASpeed > 0f) {
			splatRowA += splatRowASpeed;
			splatRowA = splatRowA % verticalDivisions;
		}

		if (splatRowBSpeed > 0f) {
			splatRowB += splatRowBSpeed;
			splatRowB = splatRowB % verticalDivisions;
		}

		// The step is speed per 60 Hz frame, with deltaTime capped at 0.1 s, so a stall moves the
		// cursor at most 6 × speed rows. The crossing test runs before the modulo, so a wrap still
		// counts. With 100 rows, 99.8 + 0.5 = 100.3 has floor 100 > 99, so a row is written and
		// the cursor becomes 0.3. Only one band is written per Update, even when the step crosses
		// several rows.
		currentRow += speed * (Mathf.Min(Time.deltaTime, 0.1f)*60f);
		bool writeRow = Mathf.Floor(currentRow) > Mathf.Floor(currentRow - speed * (Mathf.Min(Time.deltaTime, 0.1f) * 60f));
		currentRow = currentRow % verticalDivisions;

		if (writeRow) {
			setHeightMaterial.SetFloat("u_sides", sides);
			setHeightMaterial.SetFloat("u_angleOffset", angleOffset);
			setHeightMaterial.SetFloat("u_displacement", displacement);
			setHeightMaterial.SetVector("u_divisions", new Vector4(horizontalDivisions, verticalDivisions));
			setHeightMaterial.SetTexture("_RandomsTexture", randomsTexture);
			setHeightMaterial.SetFloat("_CurrentRow", currentRow);

			setHeightMaterial.SetFloat("_Lineeness", lineeness);
			setHeightMaterial.SetFloat("_NormalFeather", normalFeather);
			setHeightMaterial.SetVector("_Radius", tunnelRadius);

			// With everyOther = 3, writes 0, 3, 6 and so on get particleRadius, and the others get
			// 0.
			setHeightMaterial.SetFloat("_ParticleRadius", particleRadius * (count % everyOther == 0 ? 1f : 0f));

			float normRow = currentRow / verticalDivisions;

			// The band starts at the cursor and is two rows tall. For example, 100 rows and
			// currentRow 42.5 give y from 0.425 to 0.445.
			DrawLowLevelQuad(0f, normRow, 1f, normRow + 2f/verticalDivisions, heightsTexture, setHeightMaterial);

			// Both splat textures must be assigned. Their filter mode is set back to point on
			// every write.
			splatTextureA.filterMode = FilterMode.Point;
			splatTextureB.filterMode = FilterMode.Point;

			setColorsMaterial.SetVector("u_resolution", new Vector2(horizontalDivisions, verticalDivisions));

			setColorsMaterial.SetFloat("u_splatRowA", splatRowA);
			setColorsMaterial.SetTexture("u_splatTextureA", splatTextureA);
			setColorsMaterial.SetVector("u_splatTextureResolutionA", new Vector2(splatTextureA.width, splatTextureA.height));

			setColorsMaterial.SetFloat("u_splatRowB", splatRowB);
			setColorsMaterial.SetTexture("u_splatTextureB", splatTextureB);
			setColorsMaterial.SetVector("u_splatTextureResolutionB", new Vector2(splatTextureB.width, splatTextureB.height));

			setColorsMaterial.SetFloat("u_alpha", textureAlpha);
			setColorsMaterial.SetFloat("u_blend", splatBlend);

			// Draws the same band into the colors texture, so color and height rows stay aligned.
			DrawLowLevelQuad(0f, normRow, 1f, normRow + 2f/verticalDivisions, colorsTexture, setColorsMaterial);

			count++;
		}

		// A new block is built each frame and shared by all children. fluid must be assigned,
		// since its heightfieldTexture is read here.
		MaterialPropertyBlock blockProperties = new MaterialPropertyBlock();
		blockProperties.SetTexture("u_heightsTexture", heightsTexture);
		blockProperties.SetTexture("_FluidTexture", fluid.heightfieldTexture);
		blockProperties.SetFloat("u_startRow", currentRow);
		blockProperties.SetVector("u_divisions", new Vector4(horizontalDivisions, verticalDivisions, 0, 0));
		blockProperties.SetTexture("_ColorsTexture", colorsTexture);
		blockProperties.SetFloat("_TunnelLength", tunnelLength);
		// camPosition is the zero vector, so _CameraPosition is this object's negated position
		// divided componentwise by its local scale. Rotation is not applied.
		Vector3 camPosition = Vector3.zero;
		Vector3 scaledPosition = Vector3.Scale(camPosition - this.gameObject.transform.position, new Vector3(1f / this.gameObject.transform.localScale.x, 1f / this.gameObject.transform.localScale.y, 1f / this.gameObject.transform.localScale.z));
		blockProperties.SetVector("_CameraPosition", scaledPosition);
		blockProperties.SetFloat("_ParticleScale", particleScale);
		blockProperties.SetFloat("_FogFraction", fogFraction);
		blockProperties.SetFloat("_ModFraction", modFraction);

		for (int i = 0; i < children.Count; i++) {
			children[i].GetComponent<MeshRenderer>().SetPropertyBlock(blockProperties);
		}
    }
}
