/*
 * Moves GPU boids through a noise-driven velocity field. Init fills per-texel position, velocity,
 * normal and random values, uploads them and creates the three pass materials. Each UpdateSim
 * advances a noise morph offset and computes velocities into the temp buffer. It then computes
 * normals from the previous and current positions, and swaps the velocity and normal buffers.
 * Last, it writes positions from the new velocities and swaps the position buffers. Debug mode
 * reads the textures back each frame to drive particles.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurlGPUBoids : GPUBoidsSource
{
	public Vector3 drift;
	[Range (0, 2f)]
	public float maxVelocity;
	[Range (0f, 1f)]
	public float edgeAvoid;
	/// <summary>
	/// Range tops out at 0.001 in the inspector, below the default.
	/// </summary>
	[Range (0f, 0.001f)]
	public float noiseStrength = 0.1f;
	[Range (0f, 1f)]
	public float noiseFrequency = 0.1f;
	[Range (1, 8)]
	public int noiseOctaves = 1;
	[Range (1, 4)]
	public float noiseLacunarity = 2f;
	[Range (0f, 1f)]
	public float noisePersistence = 0.5f;
	[Range (0f, 1f)]
	public float steeringSmoothing = 0.5f;
	public bool staticNoise;
	#region implemented abstract members of GPUBoids
	public override void Init (int randomSeed = 1337)
	{
		Random.InitState (randomSeed);

		
		// Uses boidTexSize as already set on the base, since Init does not compute it here.
		CreatePosVelNormTextures ();


		float spawnX = boidParams.SPAWN_SIZE.x;
		float spawnY = boidParams.SPAWN_SIZE.y;
		float spawnZ = boidParams.SPAWN_SIZE.z;

		List<float> data = new List<float> ();
		List<float> velocityList = new List<float> ();
		List<float> randomData = new List<float> ();
		List<float> normalData = new List<float> ();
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

			}
		}

		positionData = data.ToArray ();
		velocityData = velocityList.ToArray ();
		normalsData = normalData.ToArray ();
		positionsDirty = false;
		velocitiesDirty = false;
		normalsDirty = false;
		// Both position buffers start identical so the first normals pass reads valid data.
		GPUtils.GPUtils.setFloatingPointRenderTexture (positionTexture, positionData);
		GPUtils.GPUtils.setFloatingPointRenderTexture (positionTextureTemp, positionData);
		GPUtils.GPUtils.setFloatingPointRenderTexture (veloctityTexture, velocityData);
		GPUtils.GPUtils.setFloatingPointRenderTexture (normalsTexture, normalsData);
		randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData (boidTexSize, boidTexSize, randomData.ToArray ());

		updateVelocitiesMaterial = new Material (updateVelocitiesShader);
		updatePositionsMaterial = new Material (updatePositionsShader);
		updateNormalsMaterial = new Material (updateNormalsShader);
		// The same random texture feeds both the velocity and position passes.
		updateVelocitiesMaterial.SetTexture ("_Randoms", randomsTexture);
		updatePositionsMaterial.SetTexture ("_Randoms", randomsTexture);
		initialised = true;


	}
	#endregion
	#region implemented abstract members of GPUBoids

	public override void UpdateSim (float simulationTime)
	{
		if (!initialised)
			return;
		if (!simulationEnabled && !DEBUG_MODE)
			return;
		

		// Grows by morphSpeed on each step, not by elapsed time, so the morph rate depends on how
		// often UpdateSim runs.
		morphOffset += morphSpeed;
		UpdateCommonShaderUniforms ();
		updateVelocitiesMaterial.SetTexture ("_Positions", positionTexture);
		updateVelocitiesMaterial.SetTexture ("_Velocities", veloctityTexture);
		updateVelocitiesMaterial.SetFloat ("_NoiseFrequency", noiseFrequency);
		updateVelocitiesMaterial.SetFloat ("_NoiseStrength", noiseStrength);
		updateVelocitiesMaterial.SetInt ("_NoiseOctaves", noiseOctaves);
		updateVelocitiesMaterial.SetFloat ("_NoiseLacunarity", noiseLacunarity);
		updateVelocitiesMaterial.SetFloat ("_NoisePersistence", noisePersistence);
		updateVelocitiesMaterial.SetFloat ("_NoiseMorphOffset", morphOffset);
		updateVelocitiesMaterial.SetFloat ("_EdgeAvoid", edgeAvoid);
		updateVelocitiesMaterial.SetFloat ("_MaxVelocity", maxVelocity);
		updateVelocitiesMaterial.SetVector ("_Drift", drift);
		updateVelocitiesMaterial.SetVector ("_WorldBounds", boidParams.WORLD_SIZE);
		// Static noise pins the time input to 1, so the field no longer changes with simulation
		// time.
		updateVelocitiesMaterial.SetFloat ("_SimulationTime", staticNoise ? 1f : simulationTime);
		updateVelocitiesMaterial.SetInt ("_staticNoise", staticNoise ? 1 : 0);

		Graphics.Blit (sourceTexture, velocityTextureTemp, updateVelocitiesMaterial);
		updateNormalsMaterial.SetFloat ("_SteeringSmoothing", steeringSmoothing);
		updateNormalsMaterial.SetTexture ("_Normals", normalsTexture);
		// The temp buffer still holds the positions from before the last step, so normals follow
		// the motion of the previous step.
		updateNormalsMaterial.SetTexture ("_LastPositions", positionTextureTemp);
		updateNormalsMaterial.SetTexture ("_NextPositions", positionTexture);
		Graphics.Blit (sourceTexture, normalsTextureTemp, updateNormalsMaterial);
		// Velocities are swapped before the position pass so that positions move by this step's
		// velocities.
		RenderTexture temp = veloctityTexture;
		veloctityTexture = velocityTextureTemp;
		velocityTextureTemp = temp;
		temp = normalsTexture;
		normalsTexture = normalsTextureTemp;
		normalsTextureTemp = temp;
		updatePositionsMaterial.SetTexture ("_Positions", positionTexture);
		updatePositionsMaterial.SetTexture ("_Velocities", veloctityTexture);
		updatePositionsMaterial.SetVector ("_WorldBounds", boidParams.WORLD_SIZE);
		Graphics.Blit (sourceTexture, positionTextureTemp, updatePositionsMaterial);
		temp = positionTexture;
		positionTexture = positionTextureTemp;
		positionTextureTemp = temp;

		positionsDirty = true;
		velocitiesDirty = true;
		normalsDirty = true;
		PostUpdateSim ();
	}

	#endregion

	void Update ()
	{
		// Nothing, base.Update included, runs until Init has finished.
		if (!initialised)
			return;
		
		base.Update ();
		if (DEBUG_MODE) {
			positionData = getPositionData ();

			normalsData = getNormalData ();

			debugPSystem.gameObject.SetActive (true);
			UpdateDebugParticles ();
		} else {
			if (debugPSystem.gameObject.activeSelf)
				debugPSystem.gameObject.SetActive (false);
		}
	}





	#region implemented abstract members of GPUBoidsSource

	/// <summary>
	/// Only the current positions are copied; velocities and the temp position buffer keep their
	/// own values.
	/// </summary>
	public override void SetFromActive (Texture activePositions, Texture activeVelocities)
	{
		Graphics.Blit (activePositions, positionTexture);
	}

	#endregion


}
