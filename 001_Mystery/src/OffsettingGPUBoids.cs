/*
 * Places boids by taking another GPUBoidsSource's positions and transforming them through a list
 * of scene transforms, each boid choosing one transform through a mapping texture. Init seeds
 * random positions in the spawn box with zero velocities and normals, optionally randomizes the
 * transform rotations, and builds the mapping with RemapOffset. Each UpdateSim updates normals
 * from the two stored position frames, then spins each transform by rotationVariance and packs
 * their TRS matrices. It then blits the source positions through those offsets into the position
 * pair. SetFromActive copies incoming state, lays the transforms out along x and rebuilds the
 * mapping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// This feeds all boids comming in from the source into the Transform offsets
public class OffsettingGPUBoids : GPUBoidsSource
{
    public enum MappingMode
    {
        WorldPosition,
        Decimation,
    }
    /// <summary>
    /// Selects how RemapOffset assigns each texel its offset fraction.
    /// </summary>
    public MappingMode mappingMode;
    public GPUBoidsSource sourceBoids;
    public Texture2D offsetMappingTexture;
    /// <summary>
    /// Rebuilt every UpdateSim in offsetTransforms order; mapping values are fractions index /
    /// count over these entries.
    /// </summary>
    public Matrix4x4[] offsetMatrices;
    public List<Transform> offsetTransforms;

	[InspectorButton("CalculatePetalTransformPositions")]
	public bool doCalculateTransformPositions;

    public Vector3 rotationVariance = Vector3.zero;
    public Vector3 rotationLimit = Vector3.zero;

    [Range(0f, 1f)]
    public float steeringSmoothing = .5f;

    public bool shuffleRotationsAtStart = true;

	public bool autoCalculatePetalTransforms = true;

    public override void Init(int randomSeed = 1337)
    {
        UnityEngine.Random.InitState(randomSeed);
        CreatePosVelNormTextures();
        float sizeX = boidParams.SPAWN_SIZE.x;
        float sizeY = boidParams.SPAWN_SIZE.y;
        float sizeZ = boidParams.SPAWN_SIZE.z;

        List<float> posList = new List<float>();
        List<float> velList = new List<float>();
        List<float> rdmList = new List<float>();
        List<float> normList = new List<float>();
        List<float> offsetMappingIndexList = new List<float>();

        for (int i = 0; i < boidTexSize; i++)
        {
            for (int j = 0; j < boidTexSize; j++)
            {
                Vector3 pos = new Vector3(UnityEngine.Random.Range(-sizeX, sizeX), UnityEngine.Random.Range(-sizeY, sizeY), UnityEngine.Random.Range(-sizeZ, sizeZ));

                posList.Add(pos.x);
                posList.Add(pos.y);
                posList.Add(pos.z);
                posList.Add(0);

                velList.Add(0);
                velList.Add(0);
                velList.Add(0);
                velList.Add(0);

                // Setup normals
                normList.Add(0);
                normList.Add(0);
                normList.Add(0);
                normList.Add(0);

                // setup offset mapping texture data
				offsetMappingIndexList.Add((float)i / (float)boidTexSize);
				offsetMappingIndexList.Add(0);
				offsetMappingIndexList.Add(0);
				offsetMappingIndexList.Add(0);

				// Setup random data
				rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
            }
        }

        positionData = posList.ToArray();
        velocityData = velList.ToArray();
        normalsData = normList.ToArray();

        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;

        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTextureTemp, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);
        // pack into texture

        offsetMappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, offsetMappingIndexList.ToArray());
        // Point filtering keeps neighbouring texels' offset values from being blended when
        // sampled.
        offsetMappingTexture.filterMode = FilterMode.Point;


        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);

		if (shuffleRotationsAtStart)
		{
            for (int j = 0; j < offsetTransforms.Count; ++j)
            {
                Transform t = offsetTransforms[j];
                // Each axis is drawn within plus or minus its limit, e.g. rotationLimit (0, 90, 0)
                // gives a yaw between -90 and 90 degrees and no pitch or roll.
                t.rotation = Quaternion.Euler(
                        UnityEngine.Random.Range(-rotationLimit.x, rotationLimit.x),
                        UnityEngine.Random.Range(-rotationLimit.y, rotationLimit.y),
                        UnityEngine.Random.Range(-rotationLimit.z, rotationLimit.z));
            }
        }
		// Must be set before RemapOffset, which returns immediately while the object is
		// uninitialised.
		initialised = true;

		RemapOffset();
    }

	/// <summary>
	/// Returns until Init has run; in debug mode it reads positions and normals back every frame to
	/// drive the debug particles.
	/// </summary>
	void Update()
	{
		if (!initialised)
		{
			return;
		}
		base.Update();
		if (DEBUG_MODE)
		{
			positionData = getPositionData();
			normalsData = getNormalData();
			debugPSystem.gameObject.SetActive(true);
			UpdateDebugParticles();
		}
		else
		{
			if (debugPSystem.gameObject.activeSelf)
			{
				debugPSystem.gameObject.SetActive(false);
			}
		}
	}


	/// <summary>
	/// Skips work when simulation is disabled, unless debug mode is on. There is no velocity pass:
	/// positions come straight from the source through the offsets.
	/// </summary>
	public override void UpdateSim(float simulationTime)
    {
        if (!initialised)
        {
            return;
        }
        if (simulationEnabled == false && !DEBUG_MODE)
        {
            return;
        }
        // Blit destination must be a ARGBHalf (16 bits per channel as float) render texture
        // https://forum.unity.com/threads/from-compute-buffer-to-render-texture.734459/
        morphOffset += morphSpeed;
        // Keeps a non-negative morphOffset within [0, 256).
        morphOffset = morphOffset % 256;
        UpdateCommonShaderUniforms();
        #region update normals
        // Runs before the position blit, so it reads the two position frames from the previous
        // steps.
        updateNormalsMaterial.SetFloat("_SteeringSmoothing", steeringSmoothing);
        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        updateNormalsMaterial.SetTexture("_LastPositions", positionTextureTemp);
        updateNormalsMaterial.SetTexture("_NextPositions", positionTexture); //projected positions
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);
        RenderTexture normalsSwap = normalsTexture;
        normalsTexture = normalsTextureTemp;
        normalsTextureTemp = normalsSwap;
        #endregion

        // Reallocated every step so its length always matches the current transform count.
        offsetMatrices = new Matrix4x4[offsetTransforms.Count];
        for (int i = 0; i < offsetTransforms.Count; ++i)
        {
            Transform t = offsetTransforms[i];
            // Rotate accumulates, so rotationVariance acts as Euler degrees added per simulation
            // step.
            t.Rotate(rotationVariance);
            Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, t.localScale);
            offsetMatrices[i] = m;
        }
        updatePositionsMaterial.SetTexture("_SourcePositions", sourceBoids.getPositionTexture());

        updatePositionsMaterial.SetTexture("_OffsetMapping", offsetMappingTexture);
        // assume we don't go over 128 at a time
        updatePositionsMaterial.SetMatrixArray("_Offsets", offsetMatrices);

        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);
        RenderTexture swap = positionTexture;
        positionTexture = positionTextureTemp;
        positionTextureTemp = swap;

        // set dirty
        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;
        PostUpdateSim();
    }

    /// <summary>
    /// Both position textures receive the incoming positions, so the first normals pass sees no
    /// motion. The transforms are laid out before remapping.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        Graphics.Blit(activePositions, positionTexture);
        Graphics.Blit(activeVelocities, veloctityTexture);
        Graphics.Blit(activePositions, positionTextureTemp);
        positionsDirty = true;
		CalculatePetalTransformPositions();
		RemapOffset();
    }

    /// <summary>
    /// Spreads the transforms evenly over [-SPAWN_SIZE.x, SPAWN_SIZE.x], each at the centre of its
    /// cell, with y 0 and z zCenter.
    /// </summary>
    public void CalculatePetalTransformPositions()
	{
		if (autoCalculatePetalTransforms == false)
        {
			return;
        }
        // find the distance between each petal
        var count = offsetTransforms.Count;
        // With SPAWN_SIZE.x 10 and 4 transforms, spacing is 5, starting at x = -7.5; with 3 it is
        // 20/3, starting at x = -20/3.
        var distance = boidParams.SPAWN_SIZE.x / (count / 2f);
        Vector3 start = new Vector3(-boidParams.SPAWN_SIZE.x + distance / 2, 0, 0);
        Vector3 disp = new Vector3(distance, 0, 0);
        for(int i = 0; i < count; ++i) {
            offsetTransforms[i].position = new Vector3(start.x, 0, zCenter);
            start += disp;
        }
    }
	/// <summary>
	/// Builds the per-texel mapping: red holds the offset fraction and alpha is an active flag.
	/// </summary>
	public void RemapOffset()
	{
        if (!initialised)
        {
            return;
        }
        // Fill out texture data
        positionData = getPositionData();

        List<float> data = new List<float>(); //R for offset index

        int j = 0;
        // WorldPosition bins each texel by its x across the world width into count equal bins and
        // stores bin / count. Example with W = 10, 4 offsets and x = 3: x01 = 0.65, bin 2, stored
        // 0.5. InverseLerp clamps below -W to bin 0, and Min keeps x at or past +W in the last
        // bin.
        if(mappingMode == MappingMode.WorldPosition)
        {
            // get the number of boids in each offset range
            var numBoidsInRange = Mathf.CeilToInt(boidParams.NUM_BOIDS / offsetTransforms.Count);
            var numBoidsAdded = new int[offsetTransforms.Count];

            for (int i = 0; i < boidTexSize * boidTexSize; ++i)
            {
                float xPos = positionData[j];
                var x01 = Mathf.InverseLerp(-boidParams.WORLD_SIZE.x, boidParams.WORLD_SIZE.x, xPos);
                // split into N equal divisions and add to the corresponding valid index
                var idealIndex = Mathf.Min(Mathf.FloorToInt(x01 * offsetTransforms.Count), offsetTransforms.Count - 1);
                numBoidsAdded[idealIndex]++;

                x01 = (float)idealIndex / (float)offsetTransforms.Count;
                data.Add(x01); // x
                j += 4;
            }
        } 
        else if (mappingMode == MappingMode.Decimation)
		{
            var numOffsets = offsetTransforms.Count;
            for (int i = 0; i < boidParams.NUM_BOIDS; ++i)
            {
                // Cycles over the offsets. Example with 4 offsets: 0, .25, .5, .75, 0.
                float index = i % numOffsets / (float)numOffsets;
                data.Add(index); // x
                j += 4;

            }
        }


        List<float> mappingData = new List<float>();
        int offsetIndex = 0;
        for (int i = 0; i < boidTexSize; ++i)
		{
            for (int k = 0; k < boidTexSize; ++k)
			{
                // data has an entry for each texel.
                mappingData.Add(data[offsetIndex]);
                mappingData.Add(0);
                mappingData.Add(0);
                // Each remap redraws this per texel: 0 with probability percentageInactive,
                // otherwise 1.
                mappingData.Add(UnityEngine.Random.value < percentageInactive ? 0 : 1);
                offsetIndex++;
            }
		}

        // Each remap replaces the texture that UpdateSim binds as _OffsetMapping.
        offsetMappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, mappingData.ToArray());
    }
}
