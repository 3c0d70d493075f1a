/*
 * Steps a flock on the GPU whose velocities are pulled toward another system's positions. Init
 * seeds random positions, velocities, normals and a constant randoms texture, uploads them and
 * builds one material per update shader. Each UpdateSim renders new velocities into a spare
 * texture and derives normals from the two most recent position textures. It swaps both, then
 * integrates positions from the fresh velocities and swaps again, so every pass writes into a
 * texture it does not read. Init must run first, since UpdateSim returns early until initialised
 * is set; after each step, child simulations are stepped and the CPU copies are marked stale.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowingGPUBoids : GPUBoidsSource
{
    /// <summary>
    /// System whose current position texture is bound as _LeaderPositions on every step; this class
    /// only reads it.
    /// </summary>
    public GPUBoidsSource leaderSystem;


    [Range(0f, 2f)] public float maxVelocity;
    [Range(0f, 1f)] public float noiseStrength = 0.1f;
    [Range(0f, 1f)] public float noiseFrequency = 0.1f;
    [Range(0f, 0.5f)] public float brakingStrength;
    [Range(1, 8)] public int noiseOctaves = 1;
    [Range(1f, 4f)] public float noiseLacunarity = 2.0f;
    [Range(0f, 1f)] public float noisePersistence = 0.5f;
    [Range(0f, 10f)] public float noiseMinMagnitude = 0.5f;

    [Range(0, 500f)] public float leaderDistanceLimit;

    /// <summary>
    /// These strength and feather values go straight to the velocity shader each step; nothing on
    /// the CPU uses them.
    /// </summary>
    [Range(0f, 1f)] public float leaderStrength = 0.1f;
    [Range(0f, 1f)] public float leaderStrengthFeather = 0.1f;
    [Range(0f, 10f)] public float leaderPositionFeather = 0.1f;


    [Range(0f, 1f)] public float steeringSmoothing = 0.5f;

    //---------------------------------------------------------------------------------
    public override void Init(int randomSeed = 1337)
    {
        Random.InitState(randomSeed);
        // One boid per texel of a square texture, so the count is rounded down to a square: 1000
        // boids gives floor(31.62) = 31, or 961 simulated boids. CreatePosVelNormTextures computes
        // the same value again, so the two agree.
        boidTexSize = Mathf.FloorToInt(Mathf.Sqrt(boidParams.NUM_BOIDS));
        CreatePosVelNormTextures();

        //create a bunch of random and normalised source values
        float spawnWidth = boidParams.SPAWN_SIZE.x;
        float spawnHeight = boidParams.SPAWN_SIZE.y;
        float spawnDepth = boidParams.SPAWN_SIZE.z;

        List<float> positonSourceList = new List<float>();
        List<float> velocitySourceList = new List<float>();
        List<float> normalsSourceList = new List<float>();
        List<float> randomSourceList = new List<float>();

        // Each texel gets four floats (x, y, z, w) in row order, matching the RGBA layout of the
        // float textures, so each list ends with boidTexSize² × 4 entries.
        for (int y = 0; y < boidTexSize; y++)
        {
            for (int x = 0; x < boidTexSize; x++)
            {
                //spawn
                Vector3 pos = new Vector3(Random.Range(-spawnWidth, spawnWidth), Random.Range(-spawnHeight, spawnHeight),
                    Random.Range(-spawnDepth, spawnDepth));
                positonSourceList.Add(pos.x);
                positonSourceList.Add(pos.y);
                positonSourceList.Add(pos.z);
                positonSourceList.Add(0);

                //velocity need a welocity applied for some reason or they collapse in on themselves
                Vector3 velocity = Random.onUnitSphere * startingVelocity;
                velocitySourceList.Add(velocity.x);
                velocitySourceList.Add(velocity.y);
                velocitySourceList.Add(velocity.z);
                velocitySourceList.Add(0);
                
                //normals
                normalsSourceList.Add(Random.Range(-1f, 1f));
                // The four normal components are independent values in [-1, 1], not a unit vector;
                // UpdateDebugParticles only orients a particle when xyz has squared length above
                // 0.1.
                normalsSourceList.Add(Random.Range(-1f, 1f));
                normalsSourceList.Add(Random.Range(-1f, 1f));
                normalsSourceList.Add(Random.Range(-1f, 1f));

                //random
                Vector3 randomNormalisedVector3 = Random.insideUnitSphere;
                // xyz lies inside the unit sphere, so its length is at most 1, while w is a
                // separate value in [-1, 1].
                randomSourceList.Add(randomNormalisedVector3.x);
                randomSourceList.Add(randomNormalisedVector3.y);
                randomSourceList.Add(randomNormalisedVector3.z);
                randomSourceList.Add(Random.Range(-1f, 1f));
            }
        }

        // convert position list and use to create position texture
        positionData = positonSourceList.ToArray();
        velocityData = velocitySourceList.ToArray();
        normalsData = normalsSourceList.ToArray();

        // The CPU arrays match what is being uploaded, so the dirty flags start false and the
        // first getter call returns them without a GPU readback.
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;

        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        // Both position textures get the start positions, so on the first step the normals pass
        // sees identical last and next positions.
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTextureTemp, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);

        //create textures for shader interface
        randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, randomSourceList.ToArray());

        // Fresh material instances per system, so uniforms set here do not affect other objects
        // using the same shaders.
        updateVelocitiesMaterial = new Material(updateVelocitiesShader);
        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);

        //set common textures for position and velocity shaders
        updateVelocitiesMaterial.SetTexture("_Randoms", randomsTexture);
        // _Randoms is bound once because the randoms texture never changes; the per-step textures
        // are rebound in UpdateSim because the swaps change which object holds them.
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);

        initialised = true;
    }

    public override void UpdateSim(float simulationTime)
    {
        if (!initialised) return;

        // A disabled simulation still steps while DEBUG_MODE is on.
        if (!simulationEnabled && !DEBUG_MODE) return;
        UpdateCommonShaderUniforms();
        // The noise morph phase advances with frame time and wraps at 256: 255.9 plus 0.2 gives
        // 0.1.
        morphOffset += Time.deltaTime * morphSpeed;
        morphOffset = morphOffset % 256;

        updateVelocitiesMaterial.SetTexture("_Positions", positionTexture);
        updateVelocitiesMaterial.SetTexture("_Velocities", veloctityTexture);
        updateVelocitiesMaterial.SetFloat("_NoiseFrequency", noiseFrequency);
        updateVelocitiesMaterial.SetFloat("_NoiseStrength", noiseStrength);
        updateVelocitiesMaterial.SetFloat("_BrakingStrength", brakingStrength);
        updateVelocitiesMaterial.SetFloat("_NoiseMinMagnitude", noiseMinMagnitude);
        updateVelocitiesMaterial.SetInt("_NoiseOctaves", noiseOctaves);
        updateVelocitiesMaterial.SetFloat("_NoiseLacunarity", noiseLacunarity);
        updateVelocitiesMaterial.SetFloat("_NoisePersistence", noisePersistence);
        updateVelocitiesMaterial.SetFloat("_NoiseMorphOffset", morphOffset);
        updateVelocitiesMaterial.SetFloat("_MaxVelocity", maxVelocity);

        updateVelocitiesMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updateVelocitiesMaterial.SetFloat("_SimulationTime", simulationTime);

        // Fetched every step because the shown subclasses swap their position textures each step,
        // so the object holding the leader's latest positions keeps changing.
        updateVelocitiesMaterial.SetTexture("_LeaderPositions", leaderSystem.getPositionTexture());
        updateVelocitiesMaterial.SetFloat("_LeaderStrength", leaderStrength);
        updateVelocitiesMaterial.SetFloat("_LeaderStrengthFeather", leaderStrengthFeather);
        updateVelocitiesMaterial.SetFloat("_LeaderPositionFeather", leaderPositionFeather);
        updateVelocitiesMaterial.SetFloat("_LeaderDistanceLimit", leaderDistanceLimit);
        // Repulsors are switched off for this system on every step.
        updateVelocitiesMaterial.SetInt("_RepulsorsEnabled", 0);

        //update velocities
        Graphics.Blit(sourceTexture, velocityTextureTemp, updateVelocitiesMaterial);
        
        //update normals
        updateNormalsMaterial.SetFloat("_SteerSmoothing", steeringSmoothing);
        // Normals are built before this step's positions exist: positionTextureTemp holds the
        // positions from two steps back and positionTexture those from the last step, so the
        // steering direction trails the position update by one step.
        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        updateNormalsMaterial.SetTexture("_LastPositions", positionTextureTemp);
        updateNormalsMaterial.SetTexture("_NextPositions", positionTexture);
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);



        //swap textures
        RenderTexture temp = normalsTexture;
        // Swapping references rather than copying makes the freshly written textures current; the
        // old ones become the next step's write targets.
        normalsTexture = normalsTextureTemp;
        normalsTextureTemp = temp;

        temp = veloctityTexture;
        veloctityTexture = velocityTextureTemp;
        velocityTextureTemp = temp;
        
        //update positions with velocities
        updatePositionsMaterial.SetTexture("_Positions", positionTexture);
        // veloctityTexture now refers to the velocities written moments ago, so positions
        // integrate this step's velocities.
        updatePositionsMaterial.SetTexture("_Velocities", veloctityTexture);
        updatePositionsMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);
        
        //swap textures
        temp = positionTexture;
        // After this swap positionTextureTemp keeps the previous positions, which the next step's
        // normals pass reads as _LastPositions.
        positionTexture = positionTextureTemp;
        positionTextureTemp = temp;

        // The GPU now differs from the CPU copies, so the next getter call reads back.
        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;

        // Children run after this system's swaps, so they see its newest textures.
        PostUpdateSim();
    }

    /// <summary>
    /// Hides the base Update and is what Unity calls on this type; base.Update steps the simulation
    /// only in DEBUG_MODE, and the results are then read back for the debug particle system.
    /// </summary>
    void Update()
    {
        if (!initialised) return;
        base.Update();
        if (DEBUG_MODE)
        {
            // Each getter is a synchronous GPU readback, done here only in debug mode.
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

    /// <summary>
    /// Copies another system's current positions and velocities into this one's current textures;
    /// the spare textures keep their old contents until the next step overwrites them.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        Graphics.Blit(activePositions, positionTexture);
        Graphics.Blit(activeVelocities, veloctityTexture);
    }
}
