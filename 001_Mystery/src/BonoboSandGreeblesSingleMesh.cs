/*
 * Draws 64 greebles as one combined mesh whose vertices carry their greeble index in uv2.x, while
 * per-greeble matrices, copied each frame into _GreebleTransforms in the same index order, supply
 * the placement. Start fetches the IGreebleSurface from surfaceGO and builds the mesh. Update
 * triggers bursts from the pool while armed and the surface conditions hold. Active greebles
 * scroll by main's speed, follow the surface, lift and spin near the camera while SetLevitation
 * has raised levitation, and are kept away from the camera by safetyDistance before going back to
 * the pool past back.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class BonoboSandGreeblesSingleMesh : MonoBehaviour {
	private class Greeble {
		public float x;
		public float z;
		public float y;
		public Vector3 normal;
		public Matrix4x4 matrix;
		public Mesh mesh;
		/// <summary>
		/// Random per greeble: a spin of 1 to 5 degrees per frame on each axis at full effect, and
		/// a lift factor of 0.5 to 1.5.
		/// </summary>
		public Vector3 levitationRotationAmount = new Vector3( Random.Range( 1f, 5f ), Random.Range( 1f, 5f ), Random.Range( 1f, 5f ) ); 
		public Vector3 levitationRotation = Vector3.zero;
		public float levitationFeather = Random.Range( 0.5f, 1.5f );

		public bool levitatable = true;

		public Greeble( float x_, float z_, float y_, Vector3 normal_, Matrix4x4 matrix_, Mesh mesh_, bool levitatable_ )
		{
			x = x_;
			z = z_;
			y = y_;
			normal = normal_;
			matrix = matrix_;
			mesh = mesh_;
			levitatable = levitatable_;
		}
	}

	public BonoboMain main;

	MeshRenderer mr;
	MeshFilter mf;

	public List<Mesh> meshes;
	public List<Mesh> meshesStatic;

	public GameObject surfaceGO;
	public IGreebleSurface surface;

	public float surfaceMinY;

	public BonoboLights lights;
	public BonoboGlowWave glowWave;
	public bool staticY = false;

	public float front;
	public float back;

	public float left;
	public float right;
	public float centerMargin;

	public float percentageStatic = 0.5f;
	public float safetyDistance = 10f;

	private float levitation;
	public bool levitationOn;

	Tweener levitationTween;

	public Material material;

	List<Greeble> activeGreebles = new List<Greeble>();
	List<Greeble> availableGreebles = new List<Greeble>();
	List<Greeble> allGreebles = new List<Greeble>();
	public float glowBoost = 2f;
	public float scaleVariance = 0.2f;
	public float greebleScale = 2f;
	public AnimationCurve scaleCurve = AnimationCurve.Linear(0f, 1f, 100f, 1f);
	public AnimationCurve distanceLevitationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[Header("Greeble noise inactive")]
	public float greebleNoiseStrength = 1f;
	public float greebleNoiseFrequency = 1f;
	public float greebleNoiseOffset = 1f;
	public float greebleNoiseOffsetSpeed = 0.1f;
	public float greebleColourBoost = 3f;
	public float levitationMax = 10f;
	public float levitationSensitivityDistance = 50f;

	public int greebleGenerationFrameInterval = 30;
	public const int NUM_GREEBLES = 64;

	public bool armed;

	public BonoboNormalColourSettings normalColourSettings;

	public Matrix4x4[] greebleMatrices;

	[InspectorButton("TriggerWave")]
	public bool doTriggerWave;

	/// <summary>
	/// Instantiate copies the mesh, so writing uv2 leaves the source asset unchanged. With
	/// percentageStatic 0.5, about half are levitatable; an empty meshesStatic makes them all
	/// levitatable.
	/// </summary>
	Greeble CreateGreeble(int index)
	{
		float x = Random.Range( left, right );

		Mesh mesh;
		bool levitatable = true;

		if (Random.value > percentageStatic || meshesStatic.Count == 0)
		{
			mesh = Instantiate(meshes[Random.Range(0,meshes.Count)], Vector3.zero, Quaternion.identity );
		}
		else
		{
			mesh = Instantiate(meshesStatic[Random.Range(0,meshesStatic.Count)], Vector3.zero, Quaternion.identity );
			levitatable = false;
		}

		List<Vector2> uv2s = new List<Vector2>();
		for (int i = 0; i < mesh.vertexCount; ++i)
		{
			// Example: greeble 5 stamps (5, 0) on each of its vertices.
			uv2s.Add( Vector2.right * (float)index );
		}
		mesh.uv2 = uv2s.ToArray();

		// A zero-scale matrix keeps the greeble collapsed until it is triggered.
		Matrix4x4 matrix = Matrix4x4.TRS( new Vector3(x, 0, front), Quaternion.identity, Vector3.zero );

		return new Greeble( x, front, 0f, Vector3.up, matrix, mesh, levitatable );
	}

	void Start()
	{
		surface = surfaceGO.GetComponent<IGreebleSurface>();
		greebleMatrices = new Matrix4x4[NUM_GREEBLES];

		mf = gameObject.AddComponent<MeshFilter>();
		mr = gameObject.AddComponent<MeshRenderer>();
		mr.material = material;

		CombineInstance[] combine = new CombineInstance[NUM_GREEBLES];

		for (int i = 0; i < NUM_GREEBLES; ++i)
		{
			Greeble greeble = CreateGreeble( i );

			combine[i] = new CombineInstance();
			combine[i].mesh = greeble.mesh;
			// The random yaw and scale are baked into the combined vertices, which stay around the
			// origin.
			combine[i].transform =
				Matrix4x4.TRS( Vector3.zero, Quaternion.Euler( 0f, Random.Range( 0f, 360f ), 0f ), Vector3.one * (greebleScale + Random.Range( -scaleVariance, scaleVariance ) ) );

			availableGreebles.Add( greeble );
			allGreebles.Add( greeble );
		}

		mf.mesh = new Mesh();
		mf.mesh.CombineMeshes( combine, mergeSubMeshes : true, useMatrices: true, hasLightmapData: false );
		float bigNumber = 10000f;
		 // The vertices sit near the origin while the real positions come from the matrices, so
		 // huge bounds keep the mesh from being culled.
		 mf.mesh.bounds = new Bounds(new Vector3(0f, 0, 0f), new Vector3(bigNumber, bigNumber, bigNumber));
		NormalSolver.RecalculateNormalsWithAngle(mf.mesh, 0f);
		mf.mesh.RecalculateTangents();
	}

	/// <summary>
	/// Places up to the pool size at random depths; calls find the pool empty once it is drained
	/// and do nothing.
	/// </summary>
	public void PrepopulateGreebles()
	{
		for (int i = 0; i < NUM_GREEBLES; ++i)
		{
			TriggerGreeble( GetRandomX(), Random.Range( front, back ) );
		}
	}

	/// <summary>
	/// Takes the first free greeble and stores the surface height and normal, which staticY mode
	/// keeps using; does nothing when the pool is empty.
	/// </summary>
	void TriggerGreeble( float x, float z )
	{
		if (availableGreebles.Count > 0)
		{
			Greeble greeble = availableGreebles[0];
			float y = surface.EvaluateHeight( x, z );
			Vector3 normal = surface.EvaluateNormal( x, z );

			greeble.matrix = Matrix4x4.TRS( new Vector3( x, y, z), Quaternion.identity, Vector3.one * greebleScale * (1f + Random.Range( -scaleVariance, scaleVariance ) ) );
			greeble.x = x;
			greeble.z = z;
			greeble.y = y;
			greeble.normal = normal;

			availableGreebles.Remove( greeble );
			activeGreebles.Add( greeble );
		}
		
	}

	/// <summary>
	/// One greeble, then a 50% chance of a second after 0.5 s and, after that, a 50% chance of a
	/// third. Follow-ups sit 10% of the way toward a new x, e.g. x -20, x2 30 gives -15.
	/// </summary>
	IEnumerator<YieldInstruction> TriggerGreebles()
	{
		var x = GetRandomX();

		TriggerGreeble( x, front );

		if (Random.value > 0.5f)
		{
			yield return new WaitForSeconds( 0.5f );
			var x2 = GetRandomX();
			TriggerGreeble( Mathf.Lerp(x, x2, 0.1f), front );
			if (Random.value > 0.5f)
			{
				yield return new WaitForSeconds( 0.5f );
				var x3 = GetRandomX();
				TriggerGreeble( Mathf.Lerp(x2, x3, 0.1f), front );
				yield return null;
			}
			yield return null;
		}
		yield return null;
	}


	/// <summary>
	/// Skips the centre strip between -centerMargin and centerMargin, e.g. left -40, margin 5 gives
	/// -40 to -5 or 5 to right.
	/// </summary>
	public float GetRandomX()
	{
		if (Random.value > 0.5f)
		{
			return Random.Range( centerMargin, right );
		}
		return Random.Range( left, -centerMargin );
	}

	/// <summary>
	/// Acts only on a change. Killing the running tween stops two tweens from writing levitation;
	/// it rises from its current value to levitationMax over 1 s or falls to 0 over 0.5 s.
	/// </summary>
	public void SetLevitation( bool value )
	{
		if (value)
		{
			if (!levitationOn)
			{
				levitationOn = true;
				if (levitationTween != null)
				{
					levitationTween.Kill();
				}
				levitationTween = DOTween.To( (val) => levitation = val, levitation, levitationMax, 1f ).SetEase(Ease.OutSine);
			}
		}
		else
		{
			if (levitationOn)
			{
				levitationOn = false;
				
				if (levitationTween != null)
				{
					levitationTween.Kill();
				}
				levitationTween = DOTween.To( (val) => levitation = val, levitation, 0, 0.5f ).SetEase(Ease.InSine);
			}
		}
	}

    void Update() {
        if (Time.frameCount % this.greebleGenerationFrameInterval == 0 &&
			 surface.GetMaxZ() > 0f &&
			surface.GetY() >= surfaceMinY &&
			armed )
        {
			// Shows the greebles again, which the recycle loop hides once it is empty and
			// disarmed.
			mr.enabled = true;
			StartCoroutine( TriggerGreebles() );
        }

        this.greebleNoiseOffset += greebleNoiseOffsetSpeed * Time.deltaTime;
        Vector3 cameraPosition = main.steering.cameraGroup.transform.position;
		// A 0..1 fraction of the maximum that blends toward the spin rotation.
		float levNorm = levitation / levitationMax;

        foreach (Greeble greeble in activeGreebles) {
            float speed = -this.main.GetSpeed();

            greeble.z+= speed;

			float y = greeble.y;
			Vector3 normal = greeble.normal;

			if (!staticY)
			{
				y = this.surface.EvaluateHeight(greeble.x, greeble.z);
				normal = this.surface.EvaluateNormal(greeble.x, greeble.z);
			}

			// Horizontal distance to the camera. Example: sensitivity 50 and distance 10 give 0.8
			// before the curve; with a linear curve, levitation 10 and feather 1, the lift is 8.
			float distSound = Vector2.Distance( new Vector2(greeble.x, greeble.z), new Vector2(cameraPosition.x, cameraPosition.z) );

			float effect = 0;

			if (levitation > 0f && greeble.levitatable)
			{
				effect = Mathf.Clamp01( 1f - distSound / levitationSensitivityDistance );
				effect = distanceLevitationCurve.Evaluate( effect );
				y += effect * levitation * greeble.levitationFeather;
			}


            // Scale is looked up from height after lift.
            float iScale = scaleCurve.Evaluate(y);

			// Up follows the surface normal while keeping the world forward direction.
			Quaternion r = Quaternion.LookRotation(Vector3.forward,
													normal * 999f);

			if (greeble.levitatable)
			{
				// The spin accumulates while effect is above zero and is not reset, so it carries
				// over.
				greeble.levitationRotation += greeble.levitationRotationAmount * effect;
				r = Quaternion.Lerp(r, Quaternion.Euler( greeble.levitationRotation ), levNorm);
			}

			Vector3 pos = new Vector3(greeble.x, y, greeble.z);
			if (greeble.levitatable)
			{
				// horizontal only
				if (Mathf.Abs( pos.z - cameraPosition.z ) < safetyDistance && Mathf.Abs( pos.x - cameraPosition.x ) < safetyDistance)
				{
					// The push uses the full 3D direction and sets the distance to safetyDistance,
					// e.g. 10 units from the camera.
					pos = (pos - cameraPosition).normalized * safetyDistance + cameraPosition;
				}
			}
			else
			{
				float dist = Vector3.Distance( pos, cameraPosition );
				
				if (dist < safetyDistance)
				{
					// Example: at half of safetyDistance the scale becomes 0.25 of its value,
					// never below 0.1.
					iScale *= Mathf.Max( 0.1f, Mathf.Pow( dist / safetyDistance, 2f ) );
				}
			}

			greeble.matrix = Matrix4x4.TRS(
                pos,
				r,
				Vector3.one * iScale );

            this.glowWave.SetMaterialParams(this.mr.material, this.glowBoost);
            this.mr.material.SetFloat("_NoiseStrength", this.greebleNoiseStrength);
            this.mr.material.SetFloat("_NoiseFrequency", this.greebleNoiseFrequency );
            this.mr.material.SetFloat("_NoiseOffset", this.greebleNoiseOffset);
        }

        for (int i = this.activeGreebles.Count - 1; i >= 0; --i) {
            Greeble greeble = this.activeGreebles[i];
            if (greeble.z < this.back) {
                this.activeGreebles.RemoveAt(i);
                this.availableGreebles.Add(greeble);
                // Collapses the returned greeble to zero scale; the renderer turns off once
                // nothing is active and the component is disarmed.
                greeble.matrix = Matrix4x4.TRS( new Vector3( greeble.x, 0f, front ), Quaternion.identity, Vector3.zero);

				if (activeGreebles.Count == 0 && !armed)
				{
					mr.enabled = false;
				}
            }
        }

		for (int i = 0; i < NUM_GREEBLES; ++i)
		{
			// Copying in creation order keeps matrix i paired with the vertices whose uv2.x is i.
			greebleMatrices[i] = allGreebles[i].matrix;
		}

		mr.material.SetMatrixArray( "_GreebleTransforms", greebleMatrices );

		mr.material.SetFloat( "_SurfaceFront", surface.GetFront() );
		mr.material.SetFloat( "_SurfaceBack", surface.GetBack() );

		mr.material.SetFloat( "_ColourBoost", greebleColourBoost );
	}
}
