/*
 * Runs a GPU boid flock in which each boid is pulled toward a home position and animated by the
 * recent path of a source object. Init fills per-boid position, velocity, normal and random
 * values, uploads them to float textures and starts the home-position coroutine. Each UpdateSim
 * shifts the source-position history, then runs a velocity pass, then a position pass that reads
 * the home texture and history. It swaps the position buffers and derives normals from the old and
 * new positions. UpdateHomePositions reads positions back from the GPU and assigns each boid the
 * nearest slot of a staggered grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimatedGPUBoids : GPUBoidsSource
{
	/// <summary>
	/// Update and UpdateHomePositions overwrite clusterMode from this flag, so a value set directly
	/// on clusterMode does not last.
	/// </summary>
	public bool setGroupToNearest;
	public enum ClusterMode
	{
		SpreadEvenly,
		GroupToNearest
	}
	/// <summary>
	/// Decides whether a grid slot can be shared by several boids (GroupToNearest) or is given to
	/// one boid only (SpreadEvenly).
	/// </summary>
	public ClusterMode clusterMode = ClusterMode.GroupToNearest;
	[Range (0f, 100f)]
	public float clustering = 1f;
	[Range (0f, 2f)]
	public float animationScale = 0.5f;
	[Range (0f, 20f)]
	public float clusterFeather = 0.5f;
	[Range (0f, 1f)]
	public float animationStrength = 0.01f;
	[Range (0f, 1f)]
	public float maxVelocity = 0.01f;
	[Range (0f, 1f)]
	public float steeringSmoothing = 0.5f;
	public GameObject animationSourceObject;
	/// <summary>
	/// Half extents of the home grid box; the grid spans from -gridSize to +gridSize, then
	/// gridOffset is added.
	/// </summary>
	public Vector3 gridSize = Vector3.one;
	public Vector3 gridOffset = Vector3.zero;
	/// <summary>
	/// Divides the boid count when deriving grid spacing, so larger values give fewer slots per
	/// volume and wider spacing.
	/// </summary>
	public int gridDensity = 1;
	Texture2D homePositionsTexture;
	/// <summary>
	/// Newest source position sits at index 0. Init allocates the array with historyLength, so
	/// historyLength must be set before Init.
	/// </summary>
	public Vector4[] positionHistory;
	public int historyLength;
	public int historyIndex;
	
	#region implemented abstract members of GPUBoids
	
	public override void Init (int randomSeed = 1337)
	{
		Random.InitState (randomSeed);
		// One texel per boid on a square texture, e.g. NUM_BOIDS 110 gives 10, so only 100 boids
		// are simulated.
		boidTexSize = Mathf.FloorToInt (Mathf.Sqrt (boidParams.NUM_BOIDS));
		CreatePosVelNormTextures ();
		float spawnX = boidParams.SPAWN_SIZE.x;
		float spawnY = boidParams.SPAWN_SIZE.y;
		float spawnZ = boidParams.SPAWN_SIZE.z;

		List<float> data = new List<float> ();
		List<float> velocityList = new List<float> ();
		List<float> randomData = new List<float> ();
		List<float> normalData = new List<float> ();
		List<float> homeData = new List<float> ();
		// Each texel adds four floats (RGBA) in the same row-major order the texture upload
		// expects.
		for (int i = 0; i < boidTexSize; ++i) {
			for (int j = 0; j < boidTexSize; ++j) {
				
				Vector3 pos = new Vector3 (Random.Range (-spawnX, spawnX), Random.Range (-spawnY, spawnY), Random.Range (-spawnZ, spawnZ));
				data.Add (pos.x);
				data.Add (pos.y);
				data.Add (pos.z);
				data.Add (0f);

				Vector3 v = Random.onUnitSphere * startingVelocity;
				velocityList.Add (v.x);
				velocityList.Add (v.y);
				velocityList.Add (v.z);
				velocityList.Add (0f);
				normalData.Add (Random.Range (-1f, 1f));
				normalData.Add (Random.Range (-1f, 1f));
				normalData.Add (Random.Range (-1f, 1f));
				normalData.Add (Random.Range (-1f, 1f));
				randomData.Add (Random.Range (-1f, 1f));
				randomData.Add (Random.Range (-1f, 1f));
				randomData.Add (Random.Range (-1f, 1f));
				randomData.Add (Random.Range (-1f, 1f));
				// The first home is the spawn position snapped to the clustering step, e.g. x 3.7
				// with clustering 1 becomes 4. The coroutine later replaces these homes.
				homeData.Add (roundToMultiple (pos.x, clustering));
				homeData.Add (roundToMultiple (pos.y, clustering));
				homeData.Add (roundToMultiple (pos.z, clustering));
				homeData.Add (0f);

			}
		}
		positionData = data.ToArray ();
		velocityData = velocityList.ToArray ();
		normalsData = normalData.ToArray ();
		// The CPU arrays match the textures about to be uploaded, so nothing is marked stale.
		positionsDirty = false;
		velocitiesDirty = false;
		normalsDirty = false;
		GPUtils.GPUtils.setFloatingPointRenderTexture (positionTexture, positionData);
		// Both position buffers get the same data, so the first normals pass compares valid last
		// and next positions.
		GPUtils.GPUtils.setFloatingPointRenderTexture (positionTextureTemp, positionData);
		GPUtils.GPUtils.setFloatingPointRenderTexture (veloctityTexture, velocityData);
		GPUtils.GPUtils.setFloatingPointRenderTexture (normalsTexture, normalsData);

		randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData (boidTexSize, boidTexSize, randomData.ToArray ());
		homePositionsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData (boidTexSize, boidTexSize, homeData.ToArray ());

		updateVelocitiesMaterial = new Material (updateVelocitiesShader);
		updatePositionsMaterial = new Material (updatePositionsShader);
		updateNormalsMaterial = new Material (updateNormalsShader);

		updatePositionsMaterial.SetTexture ("_randoms", randomsTexture);



		// Every entry starts at the current source position, so the shader first sees a path with
		// no motion.
		positionHistory = new Vector4[historyLength];
		for (int i = 0; i < historyLength; ++i) {
			Vector3 pos = animationSourceObject.transform.position;
			positionHistory [i] = new Vector4 (pos.x, pos.y, pos.z, 1f);
		}
		// The home grid is computed over later frames; until it finishes, the snapped spawn homes
		// are used.
		StartCoroutine (UpdateHomePositions ());
		initialised = true;


	}
	#endregion

	void Update ()
	{
		// base.Update runs even before Init, and only the code below waits for it.
		base.Update ();

		if (!initialised)
			return;

		if (DEBUG_MODE) {
			// Debug mode reads the textures back from the GPU every frame to place the debug
			// particles.
			positionData = getPositionData ();

			normalsData = getNormalData ();

			debugPSystem.gameObject.SetActive (true);
			UpdateDebugParticles ();
		} else {
			if (debugPSystem.gameObject.activeSelf)
				debugPSystem.gameObject.SetActive (false);
		}
		if (setGroupToNearest)
			clusterMode = ClusterMode.GroupToNearest;
		else
			clusterMode = ClusterMode.SpreadEvenly;

		


	}
	#region implemented abstract members of GPUBoids
	public override void UpdateSim (float simulationTime)
	{
		if (!initialised)
			return;
		if (!simulationEnabled && !DEBUG_MODE)
			return;

		// Walks from the end so each slot copies a value not yet moved. For length 3, [a,b,c]
		// becomes [a,a,b], and then slot 0 gets the new position.
		for (int i = historyLength - 1; i > 0; --i) {
			if (i != 0) {
				positionHistory [i] = positionHistory [i - 1];
			}
		}
		Vector3 pos = animationSourceObject.transform.position;
		positionHistory [0] = new Vector4 (pos.x, pos.y, pos.z, 1f);

		UpdateCommonShaderUniforms ();
		updateVelocitiesMaterial.SetTexture ("_Positions", positionTexture);
		updateVelocitiesMaterial.SetTexture ("_Velocities", veloctityTexture);
		updateVelocitiesMaterial.SetVector ("_WorldBounds", boidParams.WORLD_SIZE);
		updateVelocitiesMaterial.SetFloat ("_Clustering", clustering);
		updateVelocitiesMaterial.SetFloat ("_ClusterFeather", clusterFeather);

		// The velocity pass writes only velocityTextureTemp; the position pass below reads its
		// inputs from _homePositions and the history.
		Graphics.Blit (sourceTexture, velocityTextureTemp, updateVelocitiesMaterial);
		updatePositionsMaterial.SetTexture ("_randoms", randomsTexture);
		updatePositionsMaterial.SetTexture ("_homePositions", homePositionsTexture);
		updatePositionsMaterial.SetFloat ("_animationScale", animationScale);
		updatePositionsMaterial.SetVectorArray ("_positionHistory", positionHistory);
		updatePositionsMaterial.SetVector ("_animationRefPosition", animationSourceObject.transform.position);
		Graphics.Blit (sourceTexture, positionTextureTemp, updatePositionsMaterial);









		// The swap must come before the normals pass, which reads both buffers.
		RenderTexture temp = positionTexture;
		positionTexture = positionTextureTemp;
		positionTextureTemp = temp;

		updateNormalsMaterial.SetFloat ("_NormalisedDeltaTime", boidParams.GetNormalisedDeltaTime ());
		updateNormalsMaterial.SetFloat ("_SteerSmoothing", steeringSmoothing);
		updateNormalsMaterial.SetTexture ("_Normals", normalsTexture);
		// After the swap, the temp holds the positions before this step and positionTexture the
		// freshly written ones.
		updateNormalsMaterial.SetTexture ("_LastPositions", positionTextureTemp);
		updateNormalsMaterial.SetTexture ("_NextPositions", positionTexture);
		Graphics.Blit (sourceTexture, normalsTextureTemp, updateNormalsMaterial);

		temp = normalsTexture;
		normalsTexture = normalsTextureTemp;
		normalsTextureTemp = temp;
		// Marks the CPU arrays as no longer matching the GPU textures.
		positionsDirty = true;
		velocitiesDirty = true;
		normalsDirty = true;
		PostUpdateSim ();

	}
	#endregion
	

	#region implemented abstract members of GPUBoidsSource

	/// <summary>
	/// Copies another source's state into this one. Both position buffers get the incoming
	/// positions so the next normals pass sees no jump. Homes are then recomputed around the new
	/// positions.
	/// </summary>
	public override void SetFromActive (Texture activePositions, Texture activeVelocities)
	{
		
		Graphics.Blit (activePositions, positionTexture);
		Graphics.Blit (activeVelocities, veloctityTexture);
		Graphics.Blit (activePositions, positionTextureTemp);
		positionsDirty = true;
		StartCoroutine(UpdateHomePositions ());
	}

	#endregion
	public IEnumerator UpdateHomePositions ()
	{

		if (setGroupToNearest)
			clusterMode = ClusterMode.GroupToNearest;
		else
			clusterMode = ClusterMode.SpreadEvenly;
		
		// Homes are computed from positions read back from the GPU now.
		positionData = getPositionData ();
		
		List<Vector3> availablePositions = new List<Vector3> ();
		// Full box volume from the half extents, e.g. gridSize (1,1,1) gives 8.
		float worldVolume = gridSize.x * 2f * (gridSize.y * 2f) * (gridSize.z * 2f);
		// Cube root of the volume per slot. With volume 8, NUM_BOIDS 100 and gridDensity 1, that
		// is cbrt(0.08) ≈ 0.431. This gives 4 across and 4 down, and depth 100/16 = 6, raised by
		// the loop to 7 for 112 slots.
		float gridSpacing = Mathf.Pow (worldVolume / ((float)boidParams.NUM_BOIDS / (float)gridDensity), 1f / 3f);
		int numAcross = Mathf.FloorToInt (gridSize.x * 2f / gridSpacing);
		int numDown = Mathf.FloorToInt (gridSize.y * 2f / gridSpacing);
		int numDeep = boidParams.NUM_BOIDS / (numAcross * numDown);
		// Ensures at least NUM_BOIDS slots. Since boidTexSize² ≤ NUM_BOIDS, SpreadEvenly never
		// runs out of slots.
		while (numDeep * numAcross * numDown < boidParams.NUM_BOIDS) {
			numDeep++;
		}
		for (int i = 0; i < numAcross; ++i) {
			for (int j = 0; j < numDown; ++j) {
				for (int k = 0; k < numDeep; ++k) {
					// Odd depth layers shift by half a spacing in x and y, which staggers
					// neighbouring layers.
					float layerOffset = (k % 2) == 1 ? gridSpacing / 2f : 0f;
					// x runs from -gridSize.x in steps of 2·gridSize.x/numAcross, ending one step
					// short of +gridSize.x.
					float x = -gridSize.x + (gridSize.x * ((float)i / (float)numAcross)) * 2f + layerOffset;
					float y = -gridSize.y + (gridSize.y * ((float)j / (float)numDown)) * 2f + layerOffset;
					float z = -gridSize.z + (gridSize.z * ((float)k / (float)numDeep)) * 2f;
						
					Vector3 pos = new Vector3 (x, y, z);
					pos += gridOffset;
					pos += Random.insideUnitSphere * clusterFeather;
					availablePositions.Add (pos);
				}
					
					


			}
			
		}
		// Builds the grid on one frame and does the nearest-slot search on the next.
		yield return null;
		List<float> clusterData = new List<float> ();
		int offset = 0;
		for (int i = 0; i < boidTexSize; ++i) {
			for (int j = 0; j < boidTexSize; ++j) {
				Vector3 pos = new Vector3 (positionData [offset], positionData [offset + 1], positionData [offset + 2]);
				Vector3 closest = Vector3.zero;
				int index = 0;
				// The search starts at 4·gridSize.x; if no slot is nearer, index stays 0 and slot
				// 0 is used.
				float minDis = gridSize.x * 4f;
				// Linear search, so the cost is boids × slots per call.
				for (int k = 0; k < availablePositions.Count; ++k) {
					float dis = Vector3.Distance (pos, availablePositions [k]);
					if (dis < minDis) {
						index = k;
						minDis = dis;
					}
				}
				closest = availablePositions [index];
				// Removing the slot stops a later boid from claiming it, so each boid gets its own
				// slot.
				if (clusterMode == ClusterMode.SpreadEvenly)
					availablePositions.RemoveAt (index);
				closest += Random.insideUnitSphere * clusterFeather * 0.5f;
				clusterData.Add (closest.x);
				clusterData.Add (closest.y);
				clusterData.Add (closest.z);
				clusterData.Add (0f);

				offset += 4;
					

			}
		}
		// UpdateSim reads this field on each step, so the next step uses the new homes.
		homePositionsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData (boidTexSize, boidTexSize, clusterData.ToArray ());
		yield return null;
	}

	/// <summary>
	/// Rounds to the nearest multiple, e.g. 3.7 with multiple 2 gives round(1.85)·2 = 4.
	/// Mathf.Round sends .5 cases to the even value.
	/// </summary>
	float roundToMultiple (float f, float multiple)
	{
		if (multiple <= 0)
			return f;
		return Mathf.Round (f / multiple) * multiple;
	}
}
