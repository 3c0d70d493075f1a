/*
 * Arranges a flock along a spiral on the GPU. Init seeds random spawn positions with each boid's
 * index in w, uploads randoms, and builds a mapping texture that gives each kept boid a slot along
 * world x. Each UpdateSim runs a normals pass that compares the last and next positions, then a
 * position pass that uses the spiral, noise and mapping values, and swaps each target with its
 * temp texture. UpdateMappingTexture must run after positions are in place, which Init and
 * SetFromActive both ensure.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleSpiralGPUBoids : GPUBoidsSource
{

    public Texture2D mappingTexture;

    [Range(0f, 1f)]
    public float steeringSmoothing = 0.5f;
    [Range(0f, 100f)]
    public float spiralRadius = 10f;
    [Range(0f, 100f)]
    public float spiralRadiusFeather = 0f;
    [Range(0f, 100f)]
    public float spiralOffsetFeather = 0f;
    [Range(0f, 100f)]
    public float spiralFrequency = 2;
    public Vector3 spiralCenter = Vector3.zero;
    public float spiralOffset;
    [Range(0f, 0.001f)]
    public float noiseStrength = 0.1f;
    [Range(0f, 1f)]
    public float noiseFrequency = 0.1f;
    [Range(1f, 8f)]
    public int noiseOctaves = 1;
    [Range(1f, 4f)]
    public float noiseLacunarity = 2f;
    [Range(0f, 1f)]
    public float noisePersistence = 0.5f;
    public float spiralDecimation = 1f;
    [Range(0f, 10f)]
    public float spiralSpeed = 0.001f;
    public override void Init(int randomSeed = 1337) {
        Random.InitState(randomSeed);

        CreatePosVelNormTextures();

        var halfBounds_x = boidParams.SPAWN_SIZE.x;
        var halfBounds_y = boidParams.SPAWN_SIZE.y;
        var halfBounds_z = boidParams.SPAWN_SIZE.z;
        
        var positionList = new List<float>();
        var velocityList = new List<float>();
        var normalList = new List<float>();
        var randList = new List<float>();
        var mappingList = new List<float>();
        var mappingProgress = 0f;
        // Each boid's index in texel order, 0 to N-1, goes into the position's w.
        var boidZProgress = 0f;
        for(int i = 0;i < boidTexSize;i++)
        {
            for(int j = 0;j < boidTexSize;j++)
            {
                var pos = new Vector3(Random.Range(-halfBounds_x, halfBounds_x), Random.Range(-halfBounds_y, halfBounds_y), Random.Range(-halfBounds_z, halfBounds_z));
                positionList.Add(pos.x);
                positionList.Add(pos.y);
                positionList.Add(pos.z);
                positionList.Add(boidZProgress);
                velocityList.Add(0f);
                velocityList.Add(0f);
                velocityList.Add(0f);
                velocityList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                // The pre-increment gives the first boid 1/NUM_BOIDS rather than 0. With NUM_BOIDS
                // 4 the values are 0.25, 0.5, 0.75 and 1. UpdateMappingTexture replaces this
                // texture at the end of Init.
                mappingList.Add(mappingProgress += (1f / boidParams.NUM_BOIDS));
                mappingList.Add(0f);
                mappingList.Add(0f);
                mappingList.Add(0f);
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
                boidZProgress += 1f;
            }
        }
        positionData = positionList.ToArray();
        velocityData = velocityList.ToArray();
        normalsData = normalList.ToArray();
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        // The temp texture is seeded too, so the first normals pass sees matching last and next
        // positions.
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTextureTemp, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);
        randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, randList.ToArray());
        mappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, mappingList.ToArray());
        // Point filtering makes each boid read its own mapping texel exactly.
        mappingTexture.filterMode = FilterMode.Point;
        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);
        // This runs after the positions are uploaded, because it builds the mapping from
        // getPositionData.
        UpdateMappingTexture();
        initialised = true;
    }

    public override void UpdateSim(float simulationTime)
    {
        if (!initialised) return;
        if (!simulationEnabled && !DEBUG_MODE) return;
        morphOffset += morphSpeed;
        morphOffset = morphOffset % (256f);
        // The spiral phase advances by spiralSpeed/10000 per step and wraps to [0,1). For example,
        // spiralSpeed 10 gives 0.001 per step, which is one full cycle every 1000 steps.
        spiralOffset += spiralSpeed * 0.0001f;
        spiralOffset = spiralOffset % 1f;
        UpdateCommonShaderUniforms();

        updateNormalsMaterial.SetFloat("_SteeringSmoothing", steeringSmoothing);
        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        // After the previous swap the temp texture holds the older positions, so the pass sees
        // both the previous and the current state.
        updateNormalsMaterial.SetTexture("_LastPositions", positionTextureTemp);
        updateNormalsMaterial.SetTexture("_NextPositions", positionTexture);
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);
        var _ = normalsTexture; normalsTexture = normalsTextureTemp; normalsTextureTemp = _;

        updatePositionsMaterial.SetTexture("_Mapping", mappingTexture);
        updatePositionsMaterial.SetTexture("_Positions", positionTexture);
        updatePositionsMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updatePositionsMaterial.SetFloat("_SpiralRadius", spiralRadius);
        updatePositionsMaterial.SetFloat("_SpiralRadiusFeather", spiralRadiusFeather);
        updatePositionsMaterial.SetFloat("_SpiralOffsetFeather", spiralOffsetFeather);
        updatePositionsMaterial.SetFloat("_SpiralFrequency", spiralFrequency);
        updatePositionsMaterial.SetVector("_center", spiralCenter);
        updatePositionsMaterial.SetFloat("_SpiralOffset", spiralOffset);
        updatePositionsMaterial.SetFloat("_NoiseStrength", noiseStrength);
        updatePositionsMaterial.SetFloat("_NoiseFrequency", noiseFrequency);
        updatePositionsMaterial.SetFloat("_NoiseMorphOffset", morphOffset);
        updatePositionsMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updatePositionsMaterial.SetFloat("_NoisePersistence", noisePersistence);
        updatePositionsMaterial.SetInt("_NoiseOctaves", noiseOctaves);
        updatePositionsMaterial.SetFloat("_SimulationTime", simulationTime);
        updatePositionsMaterial.SetFloat("_BoidTexSize", boidTexSize);
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);
        // The position pass writes into the temp texture, and the swap makes the result current.
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);
        var __ = positionTexture; positionTexture = positionTextureTemp; positionTextureTemp = __;

        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;

        PostUpdateSim();
    }

    private void Update() {
        if (!initialised) return;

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

    public void UpdateMappingTexture()
    {
        positionData = getPositionData();
        var positionMapping = new Dictionary<int, float>();
        var validMappingIndices = new List<float>();
        var mappingData = new float[boidParams.NUM_BOIDS * 4];
        // (int)spiralDecimation must be at least 1, or the integer division fails. With NUM_BOIDS
        // 1024 and a decimation of 4 there are 256 spiral slots.
        var decimatedSpiralBoids = Mathf.FloorToInt(boidParams.NUM_BOIDS / (int)spiralDecimation);
        var _idx = 0;
        // mappingData is sized by NUM_BOIDS, so this needs NUM_BOIDS to equal boidTexSize squared.
        // The red values written here are overwritten in the final loop.
        for(int i = 0;i < boidTexSize * boidTexSize;i++)
        {
            positionMapping.Add(i, positionData[_idx]);
            // This maps x from [-W, W] to [0,1] without clamping. For example, with W 50, x = -25
            // gives 0.25.
            mappingData[_idx] = 0.5f + ((positionData[_idx] / boidParams.WORLD_SIZE.x) * 0.5f);
            mappingData[_idx + 1] = 0f;
            mappingData[_idx + 2] = 0f;
            mappingData[_idx + 3] = 0f;
            _idx += 4;
        }

        // The slots are spaced evenly from -W up to one step below W. With 4 slots and W 50 they
        // are -50, -25, 0 and 25.
        for(int i = 0; i < decimatedSpiralBoids;i++)
        {
            var t = ((float)i) / ((float)decimatedSpiralBoids);
            var mappedT = -boidParams.WORLD_SIZE.x + (t * boidParams.WORLD_SIZE.x * 2f);
            validMappingIndices.Add(mappedT);
        }

        // The assignment is greedy: each kept boid takes the nearest slot still free, so boids
        // handled earlier can push later ones further away.
        foreach(var kvp in positionMapping)
        {
            // Only boids whose index is a multiple of the decimation get a slot. With 16 boids and
            // a decimation of 4 these are boids 0, 4, 8 and 12, for exactly 4 slots.
            var r = kvp.Key % ((int)spiralDecimation);
            if (r == 0)
            {
                var closest_idx = 0; 
                // The starting distance of 4W is larger than the gap between any in-bounds
                // position and any slot.
                var closest_dist = boidParams.WORLD_SIZE.x * 4f;
                for(int i = 0; i < validMappingIndices.Count;i++)
                {
                    var dist = Mathf.Abs(kvp.Value - validMappingIndices[i]);
                    if (dist < closest_dist)
                    {
                        closest_idx = i;
                        closest_dist = dist;
                    }

                }
                // When every slot is taken, the boid is marked -1 like a boid that was not kept.
                if (closest_idx > validMappingIndices.Count || validMappingIndices.Count == 0)
                {
                    Debug.Log("Warning, no more available slots with index " + closest_idx);
                    mappingData[kvp.Key * 4] = -1f;
                }
                else
                {
                    // The slot is turned back into [0,1], so -25 with W 50 gives 0.25. It is then
                    // removed, so no two boids share a slot.
                    mappingData[kvp.Key * 4] = 0.5f + ((validMappingIndices[closest_idx] / boidParams.WORLD_SIZE.x) * 0.5f);
                    validMappingIndices.RemoveAt(closest_idx);
                }

            }
            else
            {
                // non decimated won't have information so dump them
                mappingData[kvp.Key * 4] = -1f;
            }
        }

        // The new texture replaces mappingTexture without the Point filter mode set in Init.
        mappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, mappingData);

    }

    /// <summary>
    /// The positions are copied first because UpdateMappingTexture builds the slots from them. The
    /// spiral phase restarts at 0.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        Graphics.Blit(activePositions, positionTexture);
        Graphics.Blit(activePositions, positionTextureTemp);
        Graphics.Blit(activeVelocities, veloctityTexture);
        positionsDirty = true;
        spiralOffset = 0f;
        UpdateMappingTexture();

    }

}
