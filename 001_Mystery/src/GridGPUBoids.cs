/*
 * Moves boids toward fixed target positions on a flat grid, with noise, and derives their heading
 * from how they move. Init zeroes positions and normals, fills a randoms texture and builds the
 * grid of targets. Each UpdateSim renders positions from the grid texture, the randoms and the
 * noise settings, swaps, then renders normals from the old and new positions and swaps again. The
 * velocity texture is never written by this class beyond the clear in CreatePosVelNormTextures.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridGPUBoids : GPUBoidsSource
{

    /// <summary>
    /// Target position per texel, rebuilt by CreateGridTexture from gridSize and the offsets.
    /// </summary>
    public Texture2D gridTexture;
    
    [Range(0.0f, 2.0f)] public float noiseStrength = 0.1f;
    [Range(0.0f, 1.0f)] public float noiseFrequency = 0.1f;
    [Range(1, 8)] public int noiseOctaves = 1;
    [Range(1.0f, 4.0f)] public float noiseLacunarity = 2.0f;
    [Range(0.0f, 1.0f)] public float noisePersistence = 0.5f;

    /// <summary>
    /// Added to every target's y; offsetZ is every target's z, so the grid lies in one plane.
    /// </summary>
    [Range(-100f, 100f)] public float offsetY;
    [Range(-100f, 100f)] public float offsetZ;

    [Range(0f, 1f)] public float steeringSmoothing = 0.5f;

    /// <summary>
    /// Inspector button that rebuilds the grid texture, so size and offset changes apply without
    /// rerunning Init.
    /// </summary>
    [InspectorButton("CreateGridTexture")] public bool doCreateGridTexture;
    
    /// <summary>
    /// Half-extents: the grid spans -gridSize to +gridSize on x and y.
    /// </summary>
    public Vector3 gridSize = new Vector3(1f, 1f, 1f);

    // ================================ INIT
    
    public override void Init(int randomSeed = 1337)
    {
        UnityEngine.Random.InitState(randomSeed);
        CreatePosVelNormTextures();

        //create a bunch of random and normalised source values
        float spawnWidth = boidParams.WORLD_SIZE.x;
        float spawnHeight = boidParams.WORLD_SIZE.y;
        float spawnDepth = boidParams.WORLD_SIZE.z;

        List<float> positonSourceList = new List<float>();
        List<float> normalsSourceList = new List<float>();
        List<float> randomSourceList = new List<float>();

        // Positions and normals start at zero for every texel; only the randoms, four values in
        // [-1, 1] per texel, vary.
        for (int y = 0; y < boidTexSize; y++)
        {
            for (int x = 0; x < boidTexSize; x++)
            {
                //spawn
                positonSourceList.Add(0);
                positonSourceList.Add(0);
                positonSourceList.Add(0);
                positonSourceList.Add(0);
                
                //normals
                normalsSourceList.Add(0);
                normalsSourceList.Add(0);
                normalsSourceList.Add(0);
                normalsSourceList.Add(0);
                
                //random
                randomSourceList.Add(UnityEngine.Random.Range(-1f, 1f));
                randomSourceList.Add(UnityEngine.Random.Range(-1f, 1f));
                randomSourceList.Add(UnityEngine.Random.Range(-1f, 1f));
                randomSourceList.Add(UnityEngine.Random.Range(-1f, 1f));
            }
        }

        // convert position list and use to create position texture
        positionData = positonSourceList.ToArray();
        normalsData = normalsSourceList.ToArray();

        // The CPU copies match the upload, so no readback is needed until the first step.
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;

        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        // The velocity texture is not uploaded here and stays cleared to zero.
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);
        
        randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, randomSourceList.ToArray());

        updatePositionsMaterial = new Material(updatePositionsShader);
        updateVelocitiesMaterial = new Material(updateVelocitiesShader);
        updateNormalsMaterial = new Material(updateNormalsShader);

        //set common textures for position and velocity shaders
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);

        // Create grid texture
        CreateGridTexture();
        
        // Set last, after the grid texture exists, because UpdateSim returns early until this is
        // true.
        initialised = true;
    }

    // ================================ UPDATE
    public void CreateGridTexture()
    {
        //Calculate grid rows and columns
        float gridSpacing = GetGridSpacing(gridSize.x * 2f, gridSize.y * 2f, boidParams.NUM_BOIDS);
            
        // Worked example: gridSize (2, 1) and 8 boids give a 4 by 2 area and spacing 1, so 4
        // columns, 8 / 4 = 2 rows, and targets at x = -2, -1, 0, 1 and y = -1, 0 plus offsetY.
        int numColums = Mathf.FloorToInt((gridSize.x * 2f) / gridSpacing);

        // Integer division already floors; boids that don't fill a whole row are counted in
        // totalRemaining.
        int numRows = Mathf.FloorToInt(boidParams.NUM_BOIDS/numColums);
        List<float> gridTextureData = new List<float>();

        // Columns are the outer loop, so consecutive texels walk up one column before moving
        // right.
        for (int c = 0; c < numColums; c++)
        {
            for (int r =0 ; r < numRows; r++)
            {
                gridTextureData.Add(-gridSize.x + (c * gridSpacing));
                gridTextureData.Add(-gridSize.y + (r * gridSpacing) + offsetY);
                gridTextureData.Add(offsetZ);
                gridTextureData.Add(0f);
            }
        }

        // Example: 10 boids in 3 columns gives 3 rows, so 1 boid remains.
        int totalRemaining = boidParams.NUM_BOIDS - (numColums * numRows);
        

        //place the rest at the grid corner
        for (int i = 0; i < totalRemaining; i++)
        {
            // Extra boids share the bottom-left corner target, so they overlap there.
            gridTextureData.Add(-gridSize.x);
            gridTextureData.Add(-gridSize.y + offsetY);
            gridTextureData.Add(offsetZ);
            gridTextureData.Add(0f);
        }

        gridTexture =
            GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, gridTextureData.ToArray());
    }
    
    public override void UpdateSim(float simulationTime)
    {
        if (!initialised) return;

        if (!simulationEnabled && !DEBUG_MODE) return;

        // Advances by morphSpeed once per step, independent of frame time and without wrapping.
        morphOffset += morphSpeed;
        UpdateCommonShaderUniforms();

        //update positions
        updatePositionsMaterial.SetTexture("_GridPositions", gridTexture);
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);
        updatePositionsMaterial.SetFloat("_NoiseStrength", noiseStrength);
        updatePositionsMaterial.SetFloat("_NoiseFrequency", noiseFrequency);
        updatePositionsMaterial.SetInt("_NoiseOctaves", noiseOctaves);
        updatePositionsMaterial.SetFloat("_NoiseLacunarity", noiseLacunarity);
        updatePositionsMaterial.SetFloat("_NoisePersistence", noisePersistence);
        updatePositionsMaterial.SetFloat("_NoiseMorphOffset", morphOffset);
        updatePositionsMaterial.SetFloat("_SimulationTime", simulationTime);
       
        // Positions are written before normals so the normals pass can compare the old and new
        // positions from this same step.
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);

        //swap textures
        RenderTexture temp = positionTexture;
        positionTexture = positionTextureTemp;
        positionTextureTemp = temp;

        //update normals
        updateNormalsMaterial.SetFloat("_SteerSmoothing", steeringSmoothing);
        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        // After the swap positionTextureTemp holds the previous positions and positionTexture the
        // new ones.
        updateNormalsMaterial.SetTexture("_LastPositions", positionTextureTemp);
        updateNormalsMaterial.SetTexture("_NextPositions", positionTexture);
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);
        
        //swap textures
        temp = normalsTexture;
        normalsTexture = normalsTextureTemp;
        normalsTextureTemp = temp;

        // All three flags are set, so each getter reads back on its next call, velocities
        // included.
        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;

        PostUpdateSim();
    }

    /// <summary>
    /// Same debug flow as FollowingGPUBoids: step only in DEBUG_MODE, read back positions and
    /// normals, and show them as particles.
    /// </summary>
    void Update()
    {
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
                debugPSystem.gameObject.SetActive(false);
        }
    }
    
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        // Only positions are copied; activeVelocities is not used.
        Graphics.Blit(activePositions, positionTexture);
    }


    private float GetGridSpacing(float x, float y, int n)
    {
        // Columns for n points on an x by y area at square spacing: sqrt(n·x/y) rounded up, which
        // is 4 in the 4 by 2, 8-point example.
        float numColumns = Mathf.Ceil(Mathf.Sqrt(n * x/y));
        float spacingX;
        // If the rows that fit at that column count, floor(4 × 2/4) = 2, times the columns fall
        // short of n, spacing comes from the height instead; here 8 is not below 8, so spacingX =
        // 4 / 4 = 1.
        if (Mathf.Floor(numColumns* (y/x)) * numColumns < n)
        {
            spacingX = y / Mathf.Ceil(numColumns* y/x);
        }
        else
        {
            spacingX = x / numColumns;
        }
 
        float spacingY;
        // Same fit from the row side: ceil(sqrt(8 × 2/4)) = 2 rows, 4 × 2 = 8 fits, so spacingY =
        // 2 / 2 = 1.
        float numRows = Mathf.Ceil(Mathf.Sqrt(n * y/x));
        if (Mathf.Floor(numRows* x/y) * numRows < n)
        {
            spacingY = x / Mathf.Ceil(x* numRows/ y);
        }
        else
        {
            spacingY = y / numRows;
        }
        // The larger of the two candidates is returned, 1 in the example.
        return Mathf.Max(spacingY, spacingX);
    }
}
