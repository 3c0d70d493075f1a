/*
 * Simulates jellyfish tendrils on the GPU as chains of points stored in float render textures,
 * with one row per tendril and one column per point, and draws them as ribbons.
 * BonoboJellyfishes.Start calls Initialize once its jellyfish list exists. Initialize builds
 * per-tendril parameter textures and a mesh whose vertices hold only texel coordinates. Each
 * Update runs Simulate: integrate positions, pin tendril bases to their jellyfish, relax distance
 * constraints, derive velocities from the change and commit positions. The renderer's material
 * then reads the committed position texture together with the shared jellyfish uniforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonoboJellyfishTendrils : MonoBehaviour
{
	public BonoboMain        main;
	public BonoboJellyfishes jellyfishes;

	public int tendrilsPerJellyfish;
	public int pointsPerTendril;

	public float minY;
	public float maxY;

	public float minLength;
	public float maxLength;

	public float gravityScale;

	public float curlFrequency;
	public float curlScale;
	public float curlOffset;

	public int constraintIterations;

	[Range(0f, 1f)]
	public float damping;


	RenderTexture        positionsTexture;
	RenderTexture        projectedPositionsTexture;
	RenderTexture        projectedPositionsTextureTemp;
	RenderTexture        velocitiesTexture;

	Texture2D            parametersTextureA; // length, angle, radius, y
	Texture2D            parametersTextureB; // tangent x, tangent y, bulge scale, jellyfish index

	Material             tendrilMaterial;
	Material             setBaseMaterial;
	Material             distanceConstraintMaterial;
	Material             integratePositionMaterial;
	Material             updateVelocityMaterial;

	Texture2D            sourceTexture;

	public Shader        tendrilsShader;
	public Shader        tendrilSetBaseShader;
	public Shader        tendrilDistanceConstraintShader;
	public Shader        tendrilIntegratePositionShader;
	public Shader        tendrilUpdateVelocityShader;


	/////////////////////////////////////////////////

	int GetTotalTendrilCount()
	{
		// This is the row count of every simulation and parameter texture; for example, 3
		// jellyfish with 8 tendrils each give 24 rows.
		return jellyfishes.jellyfishCount * tendrilsPerJellyfish;
	}

	RenderTexture CreateSimulationTexture()
	{
		// Width is points per tendril and height is total tendrils, so 16 points on 24 tendrils
		// gives a 16×24 texture; point filtering keeps shader reads on exact texels rather than
		// blends of neighbouring points.
		RenderTexture rt = new RenderTexture(pointsPerTendril, GetTotalTendrilCount(), 0, RenderTextureFormat.ARGBFloat);
		rt.wrapMode    = TextureWrapMode.Clamp;
		rt.filterMode  = FilterMode.Point;
		rt.Create();

		// Cleared so the first integration starts from zeroed positions and velocities rather than
		// undefined memory.
		TextureUtils.ClearRenderTexture(rt);

		return rt;
	}

	/////////////////////////////////////////////////

	Mesh CreateTendrilsMesh()
	{
		Mesh mesh = new Mesh();

	    List<Vector3> vertices = new List<Vector3>();
	    List<Vector4> uvs      = new List<Vector4>();

		int tendrilIndex = 0;
	    for (int ji = 0; ji < jellyfishes.jellyfishCount; ji++)
	    {
	    	for (int tj = 0; tj < tendrilsPerJellyfish; tj++)
	    	{
				for (int pi = 0; pi < pointsPerTendril; pi++)
		    	{
		    		// Coordinates address texel centres: with 16 points, point 0 maps to u =
		    		// 0.5/16 = 0.03125.
		    		float u = (pi + 0.5f) / pointsPerTendril;
		    		float v = (tendrilIndex + 0.5f) / GetTotalTendrilCount();

		    		// Both vertices sample the same texel, and only z (-1 or +1) tells the two
		    		// edges of the ribbon apart.
		    		Vector3 vertex0 = new Vector3(u, v, -1f);
		    		Vector3 vertex1 = new Vector3(u, v, +1f);

		    		vertices.Add(vertex0);
		    		vertices.Add(vertex1);

		    		for (int vi = 0; vi < 2; vi++) // need 2 uvs for front and back of ribbon
		    		{
		    			uvs.Add(new Vector4(ji, 0f, 0f, 0f));
		    		}
		    	}

		    	// Tendrils are numbered jellyfish by jellyfish, which is the same order Initialize
		    	// uses to fill the parameter rows, so mesh row v and parameter row match.
		    	tendrilIndex++;
		    }
	    }

	    List<int> indices = new List<int>();
	  	for (int ti = 0; ti < GetTotalTendrilCount(); ti++)
	  	{
	  		// Each tendril owns pointsPerTendril × 2 consecutive vertices, so this is the index of
	  		// its first vertex.
	  		int i0 = ti * pointsPerTendril * 2;
	  		for (int pi = 0; pi < pointsPerTendril - 1; pi++)
	  		{
	  			// Vertices i,j belong to point pi and k,l to point pi+1; the two triangles form
	  			// the quad between them, giving pointsPerTendril - 1 quads per tendril.
	  			int a = i0 + pi * 2;

	  			int i = a;
	  			int j = a + 1;
	  			int k = a + 2;
	  			int l = a + 3;

	  			indices.Add(i);
	  			indices.Add(k);
	  			indices.Add(l);

	  			indices.Add(l);
	  			indices.Add(j);
	  			indices.Add(i);
	  		}
	  	}

		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.SetTriangles(indices, 0);
		// The vertex positions are texture coordinates, not world positions, so the bounds are
		// made huge to keep culling from hiding tendrils that the shader moves elsewhere.
		mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(9999999f, 9999999f, 9999999f));

		return mesh;
	}

	/////////////////////////////////////////////////

	public void Initialize()
	{
		// init materials
		tendrilMaterial                = new Material(tendrilsShader);
		// These materials are created per instance, and OnDestroy destroys them.
		setBaseMaterial                = new Material(tendrilSetBaseShader);
		distanceConstraintMaterial     = new Material(tendrilDistanceConstraintShader);
		integratePositionMaterial      = new Material(tendrilIntegratePositionShader);
		updateVelocityMaterial         = new Material(tendrilUpdateVelocityShader);

		List<Vector4> parametersA = new List<Vector4>();
		List<Vector4> parametersB = new List<Vector4>();
		for (int ji = 0; ji < jellyfishes.jellyfishCount; ji++)
		{
			BonoboJellyfishes.Jellyfish jellyfish = jellyfishes.jellyfishes[ji];

			for (int ti = 0; ti < tendrilsPerJellyfish; ti++)
			{
				float length = Random.Range(minLength, maxLength);
				// Tendrils are spread evenly around the bell; with 8 tendrils they sit π/4 apart.
				float angle  = Mathf.PI * 2f * ti / tendrilsPerJellyfish;
				float y      = Random.Range(minY, maxY);

				// Radius, tangent and bulge scale come from the jellyfish profile curves at the
				// tendril's random height y.
				float radius = jellyfishes.SampleRadius(y);
				Vector2 tan  = jellyfishes.SampleTangent(y);
				float bulgeScale = jellyfishes.SampleBulgeScale(y);

				Vector3 jellyfishPosition = jellyfish.GetPosition();

				parametersA.Add(new Vector4(length, angle, radius, y));
				parametersB.Add(new Vector4(tan.x, tan.y, bulgeScale, ji));
			}
		}

		// The textures are one texel wide with one row per tendril, in the same jellyfish-major
		// order as the mesh.
		parametersTextureA = TextureUtils.CreateFloatingPointTextureFromData(1, GetTotalTendrilCount(), parametersA.ToArray());
		parametersTextureA.filterMode = FilterMode.Point;

		parametersTextureB = TextureUtils.CreateFloatingPointTextureFromData(1, GetTotalTendrilCount(), parametersB.ToArray());
		parametersTextureB.filterMode = FilterMode.Point;

		// All four simulation textures share one size, so the passes below can read one texture
		// and write another texel for texel.
		positionsTexture              = CreateSimulationTexture();
		projectedPositionsTexture     = CreateSimulationTexture();
		projectedPositionsTextureTemp = CreateSimulationTexture();
		velocitiesTexture             = CreateSimulationTexture();




		////////////////////////////////////////////////////
		//// rendering /////////////////////////////////////

		MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
		mr.material            = tendrilMaterial;

		MeshFilter   meshFilter = gameObject.AddComponent<MeshFilter>();
		// The MeshRenderer and MeshFilter are added here, and Update later fetches them through
		// GetComponent.
		meshFilter.mesh         = CreateTendrilsMesh();
	}

	void Simulate()
	{
		integratePositionMaterial.SetTexture("_VelocitiesTexture", velocitiesTexture);

		integratePositionMaterial.SetFloat("_GravityScale", gravityScale);
		integratePositionMaterial.SetFloat("_Damping",      damping);
		integratePositionMaterial.SetFloat("_CurlFrequency", curlFrequency);
		integratePositionMaterial.SetFloat("_CurlScale",     curlScale);
		integratePositionMaterial.SetFloat("_CurlOffset",    curlOffset);

		// This pass writes projected positions from the current positions and the velocities;
		// positionsTexture is left untouched until the final copy.
		Graphics.Blit(positionsTexture, projectedPositionsTexture, integratePositionMaterial);

		// The shared uniforms supply each jellyfish's current position, direction and normal
		// textures to the base pass.
		jellyfishes.SetCommonUniforms(setBaseMaterial);

		setBaseMaterial.SetVector("_Resolution", new Vector4(pointsPerTendril, GetTotalTendrilCount(), 0, 0));
		// _MaxIndex is 9999 while the frame count is below 5, and 1 after that.
		setBaseMaterial.SetFloat("_MaxIndex", Time.frameCount < 5 ? 9999f : 1f);
		setBaseMaterial.SetTexture("_ParametersTextureA", parametersTextureA);
		setBaseMaterial.SetTexture("_ParametersTextureB", parametersTextureB);

		// Writes its output into the same projected texture that the integration pass produced.
		Graphics.Blit(sourceTexture, projectedPositionsTexture, setBaseMaterial);


		// Constraint relaxation only runs from frame 6 onward.
		if (Time.frameCount > 5)
		{
			distanceConstraintMaterial.SetVector("_Resolution", new Vector4(pointsPerTendril, GetTotalTendrilCount(), 0, 0));
			distanceConstraintMaterial.SetTexture("_ParametersTextureA", parametersTextureA);

			// The passes ping-pong: each reads one texture, writes the other and swaps, so
			// projectedPositionsTexture always holds the latest result, even when the iteration
			// count is zero.
			for (int i = 0; i < constraintIterations; i++)
			{
				Graphics.Blit(projectedPositionsTexture, projectedPositionsTextureTemp, distanceConstraintMaterial);
				TextureUtils.Swap(ref projectedPositionsTexture, ref projectedPositionsTextureTemp);
			}
		}

		// Velocities are derived from previous and next positions, so this pass must run before
		// the copy below overwrites positionsTexture.
		updateVelocityMaterial.SetTexture("_PreviousPositionsTexture", positionsTexture);
		updateVelocityMaterial.SetTexture("_NextPositionsTexture", projectedPositionsTexture);
		Graphics.Blit(sourceTexture, velocitiesTexture, updateVelocityMaterial);

		// Commits the constrained positions as the current state for rendering and for the next
		// frame.
		Graphics.Blit(projectedPositionsTexture, positionsTexture);
	}

	void Update()
	{
		Simulate();

		// Uniforms are set after Simulate, so the draw uses this frame's positions.
		Material mt = GetComponent<MeshRenderer>().material;
		jellyfishes.SetCommonUniforms(mt);
		mt.SetTexture("_PositionsTexture", positionsTexture);
		mt.SetVector("_TextureResolution", new Vector4(pointsPerTendril, GetTotalTendrilCount(), 0f, 0f));
		mt.SetColor("_UnderwaterBase", main.ocean.underwaterBase);
		mt.SetFloat("_UnderwaterFalloff", main.ocean.underwaterFalloff);
	}

	void OnDestroy()
	{
		// Releases every texture and material created in Initialize.
		Destroy(positionsTexture);
		Destroy(projectedPositionsTexture);
		Destroy(projectedPositionsTextureTemp);
		Destroy(velocitiesTexture);
		Destroy(parametersTextureA);
		Destroy(parametersTextureB);
		Destroy(tendrilMaterial);
		Destroy(setBaseMaterial);
		Destroy(distanceConstraintMaterial);
		Destroy(integratePositionMaterial);
		Destroy(updateVelocityMaterial);
	}
}
