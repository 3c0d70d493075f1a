/*
 * Creates a set of jellyfish, each moving around its own circle in the XY plane, and renders all
 * their bells as one combined mesh. Start spawns the jellyfish, builds the mesh and data textures,
 * and then initialises the tendrils, which depend on the populated list. Each Update advances a
 * bar-length pulse phase, steps every jellyfish's speed and distance, and pushes uniforms.
 * SetCommonUniforms rebuilds the per-jellyfish position, direction and normal textures on every
 * call, and the tendril component also calls it for its own materials.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonoboJellyfishes : MonoBehaviour
{
	public class Jellyfish
	{
		public float speed;
		float       distance;
		Vector3     circleCenter;
		float       circleRadius;
		bool        reverse;

		public Jellyfish(Vector3 circleCenter_, float circleRadius_, bool reverse_)
		{
			circleCenter = circleCenter_;
			circleRadius = circleRadius_;
			reverse      = reverse_;
		}

		float EvaluateBulge(float y, float bulgePhase)
		{
			// Returns a 0..1 sinusoid that completes one cycle per whole unit of bulgePhase.
			return Mathf.Sin(bulgePhase * 2f * Mathf.PI + y * 4f   + 1.2f) * 0.5f + 0.5f;
		}

		public void Step(float speedScale, float speedDissipation, float bulgePhase)
		{
			// speedDissipation lies in 0..1; at 0.9, each step keeps 90% of the previous speed.
			speed *= speedDissipation; // dissipate

			// add from the bulge
			float bulge = EvaluateBulge(0f, bulgePhase);
			speed += bulge * speedScale;

			distance += speed;
		}

		float GetAngle()
		{
			// Converts arc length to radians: a distance of 10 on a radius of 20 gives 0.5 rad.
			return distance / circleRadius;
		}

		float GetReverseScale()
		{
			   return reverse ? -1f : 1f;
		}

		public Vector3 GetPosition()
		{
			float   angle  = GetAngle();
			// Negating x mirrors the motion, so reversed jellyfish go around the circle the other
			// way; z stays at the centre's depth.
			Vector3 offset = new Vector3(GetReverseScale() * Mathf.Cos(angle), Mathf.Sin(angle), 0f) * circleRadius;
			return circleCenter + offset;
		}

		public Vector3 GetDirection()
		{
			float   angle  = GetAngle();
			// This is the unit derivative of GetPosition with respect to the angle, including the
			// same x mirror, so it points along the direction of travel.
			return new Vector3(GetReverseScale() * -Mathf.Sin(angle), Mathf.Cos(angle), 0f);
		}

		public Vector3 GetNormal()
		{
			return new Vector3(0f, 0f, -1f);
		}
	}

	public BonoboMain              main;
	public BonoboJellyfishTendrils tendrils;
	public BonoboUnderwaterLights  underwaterLights;

	public int           jellyfishCount;
	public List<Jellyfish> jellyfishes = new List<Jellyfish>();


	public Vector3 centerPosition;

	public AnimationCurve profileCurve;
	public AnimationCurve bulgeCurve;

	public Shader        jellyfishShader;
	public int           radialSteps;
	public int           lengthSteps;

	public float         left;
	public float         right;
	public float         bottom;
	public float         top;

	public float         spawnTop;
	public float         spawnBottom;

	/// <summary>
	/// Decreases each Update by main.GetSpeed() and is sent to shaders as _Offset.
	/// </summary>
	float                offset;

	public float         speedScale;

	[Range(0f, 1f)]
	public float         speedDissipation;

	Texture2D            positionsTexture;
	Texture2D            directionsTexture;
	Texture2D            normalsTexture;

	float 				 bulgePhase;

	public void OnBar()
	{
		// Restarts the pulse cycle, bringing the next bulge into phase with the bar.
		bulgePhase = 0f;
	}

	// profile curve
	public float SampleRadius(float y)
	{
		return profileCurve.Evaluate(y);
	}

	public float SampleBulgeScale(float y)
	{
		return bulgeCurve.Evaluate(y);
	}

	// must be normalised
	public Vector2 SampleTangent(float y)
	{
		// Uses a central difference over ±0.005 of height; x carries the radius and y the height,
		// and the result is normalised to unit length.
		float a = 0.005f;
		float r1 = profileCurve.Evaluate(y - a);
		float r2 = profileCurve.Evaluate(y + a);

		Vector2 t = (new Vector2(r2, y + a) - new Vector2(r1, y - a)).normalized;
		return t;
	}

	Mesh CreateMesh(int jellyfishIndex)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals  = new List<Vector3>();
		List<Vector4> uvs      = new List<Vector4>(); // jellyfish index, bulge scale

		Mesh mesh = new Mesh();

		for (int ti = 0; ti < radialSteps; ti++)
		{
			float t = Mathf.PI * 2f * ti / radialSteps;
			for (int yi = 0; yi < lengthSteps; yi++)
			{
				// f runs from 0 to 1 inclusive, so lengthSteps must be at least 2 or the division
				// breaks.
				float f = (float)yi / (lengthSteps - 1);

				float radius     = SampleRadius(f);
				float bulgeScale = SampleBulgeScale(f);
				Vector2 tan      = SampleTangent(f);

				// The vertex stores profile coordinates (radius, height fraction, angle) instead
				// of a world position, and the normal slot carries the profile tangent.
				Vector3 vertex = new Vector3(radius, f, t);
				Vector3 normal = new Vector3(tan.x, tan.y, 0f);

				vertices.Add(vertex);
				normals .Add(normal);
				uvs     .Add(new Vector4(jellyfishIndex, bulgeScale));
			}
		}

		mesh.SetVertices(vertices);
		mesh.SetNormals(normals);
		mesh.SetUVs(0, uvs);

		List<int> indices = new List<int>();
		for (int ti = 0; ti < radialSteps; ti++)
		{
			for (int yi = 0; yi < lengthSteps - 1; yi++)
			{
				// Vertices are laid out one column of lengthSteps per radial step.
				int i = ti * lengthSteps + yi;

				int i0 = i;
				int i1 = i + 1;

				// The modulo wraps the last column to column 0, which closes the tube.
				int i2 = ((ti + 1) % radialSteps) * lengthSteps + yi;
				int i3 = i2 + 1;

				indices.Add(i0);
				indices.Add(i1);
				indices.Add(i3);

				indices.Add(i3);
				indices.Add(i2);
				indices.Add(i0);
			}
		}
		mesh.SetTriangles(indices, 0);

		mesh.bounds = new Bounds(Vector3.zero, new Vector3(999999f, 999999f, 999999f));

		return mesh;
	}

	const TextureFormat FLOAT_TEXTURE_FORMAT = TextureFormat.RGBAFloat;

	Texture2D CreateDataTexture()
	{
		// One texel per jellyfish, addressed by the same index that the mesh UVs and tendril
		// parameters carry.
		Texture2D texture = new Texture2D(jellyfishCount, 1, FLOAT_TEXTURE_FORMAT, false);
		texture.filterMode = FilterMode.Point;
		texture.wrapMode   = TextureWrapMode.Clamp;
		texture.Apply();
		return texture;
	}

	public void Start()
	{
		for (int ji = 0; ji < jellyfishCount; ji++)
		{
			// Depth is chosen between the underwater lights' back and front; the circle radius is
			// 10–30, and each direction has an even chance.
			Vector3 position = new Vector3(Random.Range(left, right), Random.Range(spawnBottom, spawnTop), Random.Range(underwaterLights.back, underwaterLights.front));
			bool reverse     = Random.Range(0f, 1f) < 0.5f;
			float radius     = Random.Range(10f, 30f);

			jellyfishes.Add(new Jellyfish(position, radius, reverse));
		}

		///////////////////////////////////////////////////////
		///// set up jellyfish rendering /////////////////////


		// set up the mesh
		MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
		mr.material = new Material(jellyfishShader);


		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();

		List<Mesh> meshes = new List<Mesh>();
		for (int ji = 0; ji < jellyfishCount; ji++)
		{
			Jellyfish jellyfish = jellyfishes[ji];

			Mesh mesh = CreateMesh(ji);
			meshes.Add(mesh);

		}

		// Per-jellyfish meshes are merged so that one renderer draws every bell.
		Mesh combined = MeshUtils.CombineMeshes(meshes.ToArray());
		combined.bounds = new Bounds(Vector3.zero, new Vector3(999999f, 999999f, 999999f));
		meshFilter.mesh = combined;

		// create data textures
		positionsTexture  = CreateDataTexture();
		directionsTexture = CreateDataTexture();
		normalsTexture    = CreateDataTexture();

		// Must come after the list is filled, because the tendrils read jellyfishes[ji] and the
		// profile curves.
		tendrils.Initialize();
	}

	public void SetCommonUniforms(Material material)
	{
		material.SetFloat("_Offset", offset);
		material.SetFloat("_Front",  underwaterLights.front);
		material.SetFloat("_Back",   underwaterLights.back);
		material.SetFloat("_Left",   left);
		material.SetFloat("_Right",  right);
		material.SetFloat("_Bottom", bottom);
		material.SetFloat("_Top",    top);


		///////////////////////////////////////////////////////
		///// update data textures ///////////////////////////

		List<Vector4> positions  = new List<Vector4>();
		List<Vector4> directions = new List<Vector4>();
		List<Vector4> normals    = new List<Vector4>();

		foreach (Jellyfish jellyfish in jellyfishes)
		{
			positions .Add((Vector4)jellyfish.GetPosition());
			directions.Add((Vector4)jellyfish.GetDirection());
			normals   .Add((Vector4)jellyfish.GetNormal());
		}

		// The textures are rewritten on every call, so each caller sees current positions.
		TextureUtils.SetFloatingPointTexture(positionsTexture, positions.ToArray());
		TextureUtils.SetFloatingPointTexture(directionsTexture, directions.ToArray());
		TextureUtils.SetFloatingPointTexture(normalsTexture,     normals.ToArray());

		///////////////////////////////////////////////////////
		///// build material ///////////////////////////

		Material m = material;

		// make data texture
		m.SetTexture("_CenterPositionsTexture", positionsTexture);
		m.SetTexture("_DirectionsTexture", directionsTexture);
		m.SetTexture("_NormalsTexture", normalsTexture);

		m.SetFloat("_JellyfishCount", jellyfishCount);

		m.SetColor("_UnderwaterBase", main.ocean.underwaterBase);
		m.SetFloat("_UnderwaterFalloff", main.ocean.underwaterFalloff);

		m.SetFloat("_BulgePhase", bulgePhase);
	}

	public void Update()
	{
	    float bpm = 117f;
	    // A bar of four beats at 117 bpm lasts 240/117 ≈ 2.05 s.
	    float period = 240f / bpm;

	    // bulgePhase gains 1 per bar, so EvaluateBulge completes one pulse per bar.
	    bulgePhase += Time.deltaTime * 1f/period;

		offset -= main.GetSpeed();

		foreach (var jellyfish in jellyfishes)
		{
			jellyfish.Step(speedScale, speedDissipation, bulgePhase);
		}

		MeshRenderer mr = GetComponent<MeshRenderer>();
		Material     m  = mr.material;

		SetCommonUniforms(m);
	}
}
