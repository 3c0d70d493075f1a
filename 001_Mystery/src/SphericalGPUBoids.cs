/*
 * Runs a boid flock simulation on the GPU, storing each boid's position, velocity and normal as
 * one texel in floating-point render textures and updating them with shader passes through
 * Graphics.Blit. Init seeds random positions inside a sphere, random velocities and a fixed
 * per-boid randomness texture, builds the three update materials, then computes a sphere-mapping
 * texture. Each UpdateSim step writes velocities, then normals, then positions into temporary
 * textures and swaps each into place, marking the CPU-side copies dirty. RemapSpheres rebuilds the
 * mapping from the current positions and runs at the end of Init and from SetFromActive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GPUtils;


	
/**
 * Spherical GPUBoids
 * 
 */ 

public class SphericalGPUBoids : GPUBoidsSource 
{
	/// <summary>
	/// Holds one value per boid in the red channel, with zeros elsewhere; it is bound as
	/// _SphereMapping in each velocity pass.
	/// </summary>
	Texture2D sphereMappingTexture;

	[Range( 0, 0.1f)]
	public float noiseStrength = 0.1f;

	[Range( 0, 1 )]
	public float noiseFrequency = 0.1f;

    [Range(1, 8)]
    public int noiseOctaves = 1;

    [Range( 1, 4 )]
	public float noiseLacunarity = 2f;

	[Range( 0, 1 )]
	public float noisePersistence = 0.5f;

	[ Range( 0, 0.5f ) ]
	public float maxVelocity;

	[ Range( 0, 1f ) ]
	public float hemisphere;

	public const int NUM_SPHERES = 8;

	public float sphereRadius;

	public float sphereRadiusFeather;

	public float noiseAttractorBlend;

	[ InspectorButton( "RemapSpheres" ) ]
	public bool doRemapSpheres;

	[ Range( 0, 1 )]
	public float steeringSmoothing = 0.5f;


	/// <summary>
	/// Sent to the velocity shader every step together with noiseAttractorBlend.
	/// </summary>
	public Vector3 attractorDirection = Vector3.zero;

	public override void Init( int randomSeed = 1337 )
	{
		// Seeding Unity's shared random state makes the starting layout repeat for the same seed.
		// It also resets the state for any other code drawing from UnityEngine.Random.
		UnityEngine.Random.InitState(randomSeed);

		CreatePosVelNormTextures();
		
		// Init data

		float w = boidParams.WORLD_SIZE.x;
		float h = boidParams.WORLD_SIZE.y;
		float d = boidParams.WORLD_SIZE.z;
		
		List<float> posData = new List<float>();
		List<float> velData = new List<float>();
		List<float> normData = new List<float>();

		List<float> randomData = new List<float>();
		List<float> sphereMappingData = new List<float>();

		int boidIndex = 0;
		
		// One boid per texel of a boidTexSize-square texture, at row j and column i, with four
		// floats per texel.
		for ( int j = 0; j < boidTexSize; j++ )
		{
			for (int i = 0; i < boidTexSize; i++)
			{
                Vector3 spawnPoint = UnityEngine.Random.insideUnitSphere * sphereRadius;

				posData.Add(spawnPoint.x);
				posData.Add(spawnPoint.y);
				posData.Add( spawnPoint.z );
				// The fourth channel of the position carries the boid's index; with boidTexSize
				// 64, the texel at row 2, column 3 gets 131.
				posData.Add(boidIndex);

                Vector3 currentDirection = UnityEngine.Random.onUnitSphere * startingVelocity;
                velData.Add(currentDirection.x);
                velData.Add(currentDirection.y);
                velData.Add(currentDirection.z);
                velData.Add(0);

                normData.Add(0);
				normData.Add(0);
				normData.Add(0);
				normData.Add(0);

				randomData.Add(UnityEngine.Random.Range(-1f, 1f));
				randomData.Add(UnityEngine.Random.Range(-1f, 1f));
				randomData.Add(UnityEngine.Random.Range(-1f, 1f));
				randomData.Add(UnityEngine.Random.Range(-1f, 1f));
				
				// Maps each boid by its row fraction, for example 0.25 for row 16 of 64.
				// RemapSpheres replaces this at the end of Init.
				sphereMappingData.Add( (float)j / (float) boidTexSize );
				sphereMappingData.Add( 0 );
				sphereMappingData.Add( 0 );
				sphereMappingData.Add( 0 );

                boidIndex++;
            }
		}
		
		positionData = posData.ToArray();
        velocityData = velData.ToArray();
		normalsData = normData.ToArray();


		// The CPU arrays match the textures just uploaded, so nothing is marked stale.
		positionsDirty = false;
		velocitiesDirty = false;
		normalsDirty = false;

		GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
		// Both position buffers start equal, so the first normals pass sees the same positions as
		// both last and next.
		GPUtils.GPUtils.setFloatingPointRenderTexture(positionTextureTemp, positionData);
		GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
		GPUtils.GPUtils.setFloatingPointRenderTexture( normalsTexture, normalsData );


		// init the randomness texture, this will always be the same.
		randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(
			boidTexSize, boidTexSize, randomData.ToArray()
		);


		sphereMappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(
            boidTexSize, boidTexSize, sphereMappingData.ToArray()
        );

        // init the shader
        updatePositionsMaterial = new Material( updatePositionsShader );
        updateVelocitiesMaterial = new Material( updateVelocitiesShader );
        updateNormalsMaterial = new Material( updateNormalsShader );

        updatePositionsMaterial.SetTexture( "_Randoms", randomsTexture );

        // Must be set before RemapSpheres, which returns early while initialised is false.
        initialised = true;
        // find the sphere mapping texture
        RemapSpheres();
    }

    public override void UpdateSim( float simulationTime )
    {
		if ( !initialised )
		{
			return;
		}

	    // When the simulation is off, steps still run in DEBUG_MODE.
	    if (!simulationEnabled && !DEBUG_MODE)
	    {
	        return;
	    }

		UpdateCommonShaderUniforms();

		morphOffset += Time.deltaTime * morphSpeed;
        // Keeps the offset in the range 0 to 256; for example, 255.9 plus 0.2 becomes 0.1.
        morphOffset = morphOffset % 256;

        // Velocities Update
		
		updateVelocitiesMaterial.SetTexture( "_Positions", positionTexture );
		updateVelocitiesMaterial.SetTexture( "_Velocities", veloctityTexture );
		
		updateVelocitiesMaterial.SetFloat( "_NoiseFrequency", noiseFrequency );
		updateVelocitiesMaterial.SetFloat( "_NoiseStrength", noiseStrength );
        updateVelocitiesMaterial.SetInt("_NoiseOctaves", noiseOctaves);
        updateVelocitiesMaterial.SetFloat( "_NoiseLacunarity", noiseLacunarity );
		updateVelocitiesMaterial.SetFloat( "_NoisePersistence", noisePersistence );
		updateVelocitiesMaterial.SetFloat( "_Hemisphere", hemisphere );
		updateVelocitiesMaterial.SetFloat( "_NoiseMorphOffset", morphOffset );
		updateVelocitiesMaterial.SetFloat( "_MaxVelocity", maxVelocity );
		
		updateVelocitiesMaterial.SetVector( "_WorldBounds", boidParams.WORLD_SIZE );
        updateVelocitiesMaterial.SetFloat( "_SimulationTime", simulationTime);

		updateVelocitiesMaterial.SetFloat( "_NoiseAttractorBlend", noiseAttractorBlend );
		updateVelocitiesMaterial.SetVector( "_AttractorDirection", attractorDirection );
		
		updateVelocitiesMaterial.SetTexture( "_SphereMapping", sphereMappingTexture );
		updateVelocitiesMaterial.SetFloat( "_SphereRadius", sphereRadius );
		updateVelocitiesMaterial.SetFloat( "_SphereRadiusFeather", sphereRadiusFeather );
		
		// Writes this step's velocities into velocityTextureTemp, so the current velocity texture
		// stays readable during the pass.
		Graphics.Blit( sourceTexture, velocityTextureTemp, updateVelocitiesMaterial );
		
		// update normals
		
		updateNormalsMaterial.SetFloat( "_SteerSmoothing", steeringSmoothing );
		updateNormalsMaterial.SetTexture( "_Normals", normalsTexture );
		// positionTextureTemp holds the positions from the step before those in positionTexture,
		// so the pair spans the last completed step.
		updateNormalsMaterial.SetTexture( "_LastPositions", positionTextureTemp );
		// positionTexture holds the positions from the previous step after the last swap, not
		// this step's output, because the positions pass has not run yet.
		updateNormalsMaterial.SetTexture( "_NextPositions", positionTexture );
		Graphics.Blit( sourceTexture, normalsTextureTemp, updateNormalsMaterial );
		
		// swap them!
		var temp = normalsTexture;
		// The new normals become current, and the old buffer is reused as the next target.
		normalsTexture = normalsTextureTemp;
		normalsTextureTemp = temp;
		
		// Swap velocity textures

		temp = veloctityTexture;
		// Swapped before the positions pass, so that pass reads the velocities just computed.
		veloctityTexture = velocityTextureTemp;
		velocityTextureTemp = temp;
		
		
		// Positions Update
		
		updatePositionsMaterial.SetTexture( "_Positions", positionTexture );
		updatePositionsMaterial.SetTexture( "_Velocities", veloctityTexture );
		
		updatePositionsMaterial.SetVector( "_WorldBounds", boidParams.WORLD_SIZE );
		updatePositionsMaterial.SetFloat( "_SphereRadius", sphereRadius );
		updatePositionsMaterial.SetFloat( "_SphereRadiusFeather", sphereRadiusFeather );
		updatePositionsMaterial.SetTexture( "_Randoms", randomsTexture );

		// Overwrites the older position buffer, which the normals pass above has already read.
		Graphics.Blit( sourceTexture, positionTextureTemp, updatePositionsMaterial );
		
		
		// swap!
		temp = positionTexture;
		positionTexture = positionTextureTemp;
		positionTextureTemp = temp;

		// The CPU copies now lag behind the textures.
		positionsDirty = true;
		velocitiesDirty = true;
		normalsDirty = true;

		PostUpdateSim();
	}

	void Update()
	{
		if ( !initialised )
		{
			return;
		}

		base.Update();

        if (DEBUG_MODE)
		{
	        // In debug mode, positions and normals are read back from the GPU every frame to drive
	        // the debug particles; otherwise the particle object is switched off.
	        positionData = getPositionData();
	        normalsData = getNormalData();
			debugPSystem.gameObject.SetActive( true );
			UpdateDebugParticles();
		}
		else if ( debugPSystem.gameObject.activeSelf )
		{
			debugPSystem.gameObject.SetActive(false);
		}
		
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere( Vector3.zero, sphereRadius );
	}


	/// <summary>
	/// Reads positions back from the GPU and maps each boid's x from the range minus to plus
	/// WORLD_SIZE.x onto 0 to 1, clamped. With WORLD_SIZE.x of 10, an x of 5 gives 0.75 and an x of
	/// -20 gives 0.
	/// </summary>
	public void RemapSpheres()
	{
	    if (!initialised)
	    {
	        return;
	    }

	    positionData = getPositionData();
		
		List<float> sphereMappingData = new List<float>();
		int c = 0;
		// positionData holds four floats per texel.
		for ( int i=0; i<boidTexSize * boidTexSize; i++ )
		{
			var xPos = positionData[ c + 0 ];
			
			// store mapping
			sphereMappingData.Add( Mathf.InverseLerp( -boidParams.WORLD_SIZE.x, boidParams.WORLD_SIZE.x, xPos ) );
			
			c += 4;
		}
		
		// Walks the boids in the same order as the first loop, so each value returns to its own
		// texel, padded to four channels.
		List<float> sphereMappingOutput = new List<float>();
		int p = 0;
		for ( int j = 0; j < boidTexSize; j++ )
		{
			for (int i = 0; i < boidTexSize; i++)
			{
				sphereMappingOutput.Add( sphereMappingData[ p ] );
				sphereMappingOutput.Add(0);
				sphereMappingOutput.Add(0);
				sphereMappingOutput.Add(0);
				
				p++;
			}
		}
		
		
		sphereMappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(
			boidTexSize, boidTexSize, sphereMappingOutput.ToArray()
		);
	}

	/// <summary>
	/// Copies the given positions into both position buffers, so the next normals pass sees them as
	/// both last and next, then rebuilds the mapping for the new layout.
	/// </summary>
	public override void SetFromActive( Texture activePositions, Texture activeVelocities )
	{
		Graphics.Blit( activePositions, positionTexture );
		Graphics.Blit( activePositions, positionTextureTemp );
		positionsDirty = true;
		RemapSpheres();
	}

}
