/*
 * Runs a GPU boid flock whose velocities are steered toward the position textures of up to three
 * other GPUBoidsSource simulations. Each source has its own weight and transform, each group has
 * its own blend and formation values, and terrain avoidance uses a height map. Init seeds the
 * position, velocity, normal and random textures and selects the FlockingSpherical and Attractor
 * sources. Each Update eases the A and B weights toward 1, ticks sources A and B, then runs
 * UpdateSim, which does three blit passes in order (velocities, normals, positions), each writing
 * into a temp texture that is then swapped in. Sources change either through SetSourceA/SetSourceB
 * or through one-shot isSourceA/isSourceB flags on entries of the sources array, which the next
 * UpdateSim consumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Inspector entry pairing a SourceType with a scene object; its isSourceA and isSourceB flags are
/// requests that MultiGPUBoids.UpdateSim reads and then clears.
/// </summary>
[Serializable]
public class MultiGPUBoidsSource
{
    public MultiGPUBoids.SourceType type;
    public GameObject sourceObject;
    GPUBoidsSource boidsSource;
    public bool isSourceA;
    public bool isSourceB;

    /// <summary>
    /// Resolves the component lazily and caches it, so changing sourceObject after the first
    /// successful call has no effect; while the lookup yields null it is retried on every call.
    /// </summary>
    public GPUBoidsSource getSource()
    {
        if (boidsSource == null)
        {
            boidsSource = sourceObject.GetComponent<GPUBoidsSource>();
        }
        return boidsSource;
    }
}

public class MultiGPUBoids : GPUBoidsSource
{
    /// <summary>
    /// Pool searched by GetSourceByType, where the first entry with a matching type wins.
    /// </summary>
    public MultiGPUBoidsSource[] sources;

    #region variables release dates

    /// <summary>
    /// A and B drive the velocity pass and are swapped at runtime; C is only read here, and its
    /// texture is bound only when it is non-null.
    /// </summary>
    public GPUBoidsSource sourceA;
    public GPUBoidsSource sourceB;
    public GPUBoidsSource sourceC;
    public SourceType sourceAType;
    public SourceType sourceBType;
    /// <summary>
    /// Sent as _weightA and _weightB; Update pulls each 1% of the way to 1 every frame, so a change
    /// such as the explosion fades out. Example: from -0.2 one Update gives -0.2 + 0.01 * 1.2 =
    /// -0.188.
    /// </summary>
    public float sourceAWeight = 1;
    public float sourceBWeight = 1;
    public float terrainAvoidStrength = 1;
    public Vector3 terrainScale = Vector3.one;
    public Vector3 terrainOffset = Vector3.zero;
    public List<BonoboidsGroup> groups;
    /// <summary>
    /// Sized to groups.Count in Init and refilled every UpdateSim, so the groups list must not grow
    /// after Init or the refill indexes past the end.
    /// </summary>
    float[] groupCrossfade;
    float[] groupFeatherCrossfade;
    float[] groupFormationScale;
    float[] groupGridFormation;
    Vector4[] groupPositions;

    public BonoboTerrain terrain;
    public BonoboSands sands;
    public BonoboMain main;

    public Transform sourceATransform;
    public Transform sourceBTransform;
    public Transform sourceCTransform;

    [Header("Motion params")]
    [Range(0.0f, 2f)]
    public float maxVelocity;
    [Range(0.0f, 1f)]
    public float brakingStrength;

    public bool doTerrainAvoid = true;

    /// <summary>
    /// Centre of the unit-radius sphere that Init spawns every boid in.
    /// </summary>
    public Vector3 startingPosition = Vector3.forward * 100;

    [Range(0f, 1f)]
    public float blendInertia = .99f;

    [Range(0f, 1f)]
    public float steeringSmoothing = 0.5f;

    [InspectorButton("SetSourceFormationA")]
    public bool DoSetFormationA;
    [InspectorButton("SetSourceFormationB")]
    public bool DoSetFormationB;
    [InspectorButton("SetSourceSpherical")]
    public bool DoSetSpherical;
    [InspectorButton("SetSourceNoisy")]
    public bool DoSetNoisy;
    
    public enum SourceType
    {
        None,
        FormationSpinning,
        FormationOffscreen,
        FormationWing,
        RaveSpherical,
        Noisy,
        FlockingSpherical,
        Attractor,
    }
    #endregion

    [Header("Used for special fx only")]
    public float explosionWeight = -.2f;
    public float negativeWeightReturnLerp = 0.01f;

    /// <summary>
    /// Seeding Unity's random state makes the same seed reproduce the same start state. Each texel
    /// gets a position within one unit of startingPosition, a random direction at startingVelocity,
    /// and random normal and random channels in [-1, 1].
    /// </summary>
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

        // Covers boidTexSize squared texels, each adding four floats (RGBA) to every list, in the
        // same row order as the textures.
        for (int i = 0; i < boidTexSize; i++)
        {
            for (int j = 0; j < boidTexSize; j++)
            {
                //Setup normalized start positions
                Vector3 pos = startingPosition + UnityEngine.Random.insideUnitSphere;

                posList.Add(pos.x);
                posList.Add(pos.y); 
                posList.Add(pos.z);
                posList.Add(0);

                Vector3 randomVel = UnityEngine.Random.onUnitSphere * startingVelocity;
                velList.Add(randomVel.x);
                velList.Add(randomVel.y);
                velList.Add(randomVel.z);
                velList.Add(0);

                // Setup normals
                normList.Add(UnityEngine.Random.Range(-1f, 1f));
                normList.Add(UnityEngine.Random.Range(-1f, 1f));
                normList.Add(UnityEngine.Random.Range(-1f, 1f));
                normList.Add(UnityEngine.Random.Range(-1f, 1f));

                // Setup random data
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
                rdmList.Add(UnityEngine.Random.Range(-1f, 1f));
            }
        }

        // The CPU arrays now match what is uploaded below, so the dirty flags are cleared.
        positionData = posList.ToArray();
        velocityData = velList.ToArray();
        normalsData = normList.ToArray();
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;

        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        // Both position textures get the same data, so on the first frame the normals pass, which
        // reads both, sees no displacement.
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTextureTemp, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);

        // pack into texture
        randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, rdmList.ToArray());

        updateVelocitiesMaterial = new Material(updateVelocitiesShader);
        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);


        // Runs after the textures are filled, because SetFromActive seeds each source from
        // positionTexture and veloctityTexture. SetSourceB returns early if sourceBType already
        // equals Attractor, and sourceB then stays as serialized.
        SetSourceA(SourceType.FlockingSpherical);
        SetSourceB(SourceType.Attractor);


        updateVelocitiesMaterial.SetTexture("_Randoms", randomsTexture);
        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);

        initialised = true;
        groupCrossfade = new float[groups.Count];
        groupFeatherCrossfade = new float[groups.Count];
        groupFormationScale = new float[groups.Count];
        groupGridFormation = new float[groups.Count];
        groupPositions = new Vector4[groups.Count];
    }

    /// <summary>
    /// Sources A and B are stepped before this flock, so the velocity pass reads their positions
    /// for the current time.
    /// </summary>
    public void Update()
    {
        sourceAWeight = Mathf.Lerp(sourceAWeight, 1, .01f);
        sourceBWeight = Mathf.Lerp(sourceBWeight, 1, .01f);
        // Terrain avoidance turns off while the camera is underwater, except in State4.
        doTerrainAvoid = !main.cameraIsUnderwater || main.currentState == BonoboMain.States.State4;
        if (sourceA != null)
        {
            sourceA.UpdateSim(Time.time);
        }
        if (sourceB != null)
        {
            sourceB.UpdateSim(Time.time);
        }

        UpdateSim(Time.time);
    }

    /// <summary>
    /// Returns until Init has run. The velocity pass reads the current positions and velocities,
    /// and the position pass then integrates with the velocities just computed.
    /// </summary>
    public override void UpdateSim(float simulationTime)
    {
        if (!initialised)
        {
            return;
        }

        // Blit destination must be a ARGBHalf (16 bits per channel as float) render texture
        // https://forum.unity.com/threads/from-compute-buffer-to-render-texture.734459/

        // Motion equarions:
        // Eq 1:       v += F(a, s, c) * t
        // Eq 2:       p += v * t
        // both solved with numerical integration
        // t is delta time
        // F is the Force

        if (sourceAWeight < 0)
        {
            // This pull toward 0 adds to the pull toward 1 in Update, so a negative weight
            // recovers faster than a positive one.
            sourceAWeight = Mathf.Lerp(sourceAWeight, 0, negativeWeightReturnLerp);
        }
        // for each group, stuff the group value buffer
        for(int i = 0; i < groups.Count; ++i) {
            BonoboidsGroup group = groups[i];
            groupCrossfade[i] = group.sourceBlend;
            groupFeatherCrossfade[i] = group.blendFeather;
            // The value is 0 only for a captured group while the attractor is enabled, and 1 in
            // every other case.
            groupGridFormation[i] = main.boidGroups.attractorEnabled ? (group.captured ? 0 : 1) : 1;
            groupFormationScale[i] = group.formationScale;
            Vector3 groupPos = group.transform.position;
            groupPositions[i] = new Vector4(groupPos.x, groupPos.y, groupPos.z, 1);
        }

        #region source setting
        // Flag-driven switching: if several entries are flagged, the last one wins. Unlike
        // SetSourceA, this path neither disables the previous source nor seeds the new one from
        // the current state.
        for (int i = 0; i < sources.Length; ++i)
        {
            if (sources[i].isSourceA)
            {
                sourceA = sources[i].getSource();
                sourceAType = sources[i].type;
                sources[i].isSourceA = false;
            }
            if (sources[i].isSourceB)
            {
                sourceB = sources[i].getSource();
                sourceBType = sources[i].type;
                sources[i].isSourceB = false;
            }
        }

        UpdateCommonShaderUniforms();

        #endregion

        #region update velocities
        // Writes into velocityTextureTemp; the swap comes after the normals pass, so that pass
        // still sees the old buffers.
        updateVelocitiesMaterial.SetTexture("_Positions", positionTexture);
		updateVelocitiesMaterial.SetTexture("_Velocities", veloctityTexture);
        updateVelocitiesMaterial.SetFloat("_MaxVelocity", maxVelocity);
        updateVelocitiesMaterial.SetFloat("_BrakingStrength", brakingStrength);
        updateVelocitiesMaterial.SetFloat("_BlendInertia", blendInertia);
        updateVelocitiesMaterial.SetFloatArray("_GroupBlend", groupCrossfade);
        updateVelocitiesMaterial.SetFloatArray("_GroupFormationScale", groupFormationScale);
        updateVelocitiesMaterial.SetVectorArray("_GroupPositions", groupPositions);

        updateVelocitiesMaterial.SetFloat("_weightA", sourceAWeight);
        updateVelocitiesMaterial.SetFloat("_weightB", sourceBWeight);
        updateVelocitiesMaterial.SetMatrix("_transformA", sourceATransform.localToWorldMatrix);
        updateVelocitiesMaterial.SetMatrix("_transformB", sourceBTransform.localToWorldMatrix);
        updateVelocitiesMaterial.SetMatrix("_transformC", sourceCTransform.localToWorldMatrix);

        // When a source is null, the texture set earlier stays bound on the material.
        if (sourceA != null)
        {
            updateVelocitiesMaterial.SetTexture("_sourceATexture", sourceA.getPositionTexture());
        }
        if (sourceB != null)
        {
            updateVelocitiesMaterial.SetTexture("_sourceBTexture", sourceB.getPositionTexture());
        }
        if (sourceC != null)
        {
            updateVelocitiesMaterial.SetTexture("_sourceCTexture", sourceC.getPositionTexture());
        }
        updateVelocitiesMaterial.SetFloat("_SimulationTime", simulationTime);
        updateVelocitiesMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updateVelocitiesMaterial.SetTexture("_HeightMap1", terrain.heightsTexture);
        updateVelocitiesMaterial.SetVector("_HeightMap1Dimensions", new Vector4(terrain.left, terrain.front, terrain.right, terrain.back));
        updateVelocitiesMaterial.SetVector("_HeightMap1Divisions", new Vector2(terrain.horizontalDivisions, terrain.verticalDivisions));
        // Wraps the terrain's scrolling row into the divisions, e.g. currentRow 37 with 16
        // divisions gives 5.
        updateVelocitiesMaterial.SetFloat("_HeightMap1StartRow", terrain.currentRow % terrain.verticalDivisions);
        updateVelocitiesMaterial.SetFloat("_FloorHeight", sands.y + sands.noiseOffset + sands.noiseScale);
        updateVelocitiesMaterial.SetVector("_TerrainScale", terrainScale);
        updateVelocitiesMaterial.SetVector("_TerrainOffset", terrainOffset);
        updateVelocitiesMaterial.SetFloat("_TerrainAvoidStrength", terrainAvoidStrength);
        updateVelocitiesMaterial.SetInt("_TerrainAvoidEnabled", doTerrainAvoid ? 1 : 0);
        Graphics.Blit(sourceTexture, velocityTextureTemp, updateVelocitiesMaterial);
        #endregion

        #region update normals
        updateNormalsMaterial.SetFloat("_SteeringSmoothing", steeringSmoothing);
        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        updateNormalsMaterial.SetTexture("_LastPositions", positionTextureTemp);
        // positionTexture holds the previous frame's positions and positionTextureTemp the frame
        // before, so this pass reads two frames of history, not a projection of this frame.
        updateNormalsMaterial.SetTexture("_NextPositions", positionTexture); //projected positions
        // The normals pair is ping-ponged the same way as velocities and positions: write the temp
        // texture, then swap the references.
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);
        RenderTexture normalsSwap = normalsTexture;
        normalsTexture = normalsTextureTemp;
        normalsTextureTemp = normalsSwap;
        #endregion

        // Wrangle buffers
        RenderTexture swap = veloctityTexture;
        veloctityTexture = velocityTextureTemp;
        velocityTextureTemp = swap;

        #region update positions
        updatePositionsMaterial.SetTexture("_Positions", positionTexture);

        updatePositionsMaterial.SetTexture("_Velocities", veloctityTexture);
        // After this swap positionTexture holds the new positions and positionTextureTemp the
        // previous ones, which is the pair the next normals pass reads.
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);
        swap = positionTexture;
        positionTexture = positionTextureTemp;
        positionTextureTemp = swap;
        #endregion

        #region retrieve data
        // In debug mode positions and normals are read back to the CPU every frame to drive the
        // debug particles.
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
        #endregion
        // set dirty
        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;
        PostUpdateSim();
    }

    /// <summary>
    /// Ignores incoming state; this flock keeps its own textures.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
    }

    public void SetWeightZero()
    {
    }

    // control sources


    void ClearSources()
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            sources[i].isSourceA = false;
            sources[i].isSourceB = false;
        }
    }

    /// <summary>
    /// Disables the current A and then enables the source of the given type. That source is seeded
    /// with this flock's positions and velocities and its weight is reset to 1. sources must
    /// contain an entry of that type. Choosing the current type again restarts and reseeds it.
    /// </summary>
    public void SetSourceA(SourceType type)
    {
        if (sourceA != null)
        {
            sourceA.SetSimulationEnabled(false);
        }
        MultiGPUBoidsSource mSource = GetSourceByType(type);
        sourceA = mSource.getSource();
        sourceAWeight = 1;
        // receive active params, so that it blends in nicely
        sourceA.SetSimulationEnabled(true);
        sourceA.SetFromActive(positionTexture, veloctityTexture);
        sourceAType = type;
    }

    public void UpdateSourceBFromActive()
    {
        if (sourceB != null)
        {
            sourceB.SetFromActive(positionTexture, veloctityTexture);
        }
    }

    public void DoExplosion()
    {
        sourceAWeight = explosionWeight;
        Debug.Log("explosion!");
    }

    /// <summary>
    /// Unlike SetSourceA, this returns when the type is unchanged and never disables the previous
    /// B.
    /// </summary>
    public void SetSourceB(SourceType type)
    {
        if (type == sourceBType)
        {
            return;
        }
        MultiGPUBoidsSource mSource = GetSourceByType(type);
        sourceB = mSource.getSource();
        sourceBWeight = 1;
        // receive active params, so that it blends in nicely
        sourceB.SetSimulationEnabled(true);
        sourceB.SetFromActive(positionTexture, veloctityTexture);
        sourceBType = type;

    }

    /// <summary>
    /// Returns the first entry of the type, or null when there is none.
    /// </summary>
    MultiGPUBoidsSource GetSourceByType(SourceType type)
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            if (sources[i].type == type)
            {
                return sources[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Reseeds every source from the current state; every entry's object must carry a
    /// GPUBoidsSource.
    /// </summary>
    public void SetSimulationParamsFromActive()
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            sources[i].getSource().SetFromActive(positionTexture, veloctityTexture);
        }
    }



    public void SetSourceFormationA()
    {
        SetSourceA(SourceType.FormationOffscreen);
    }

    public void SetSourceFormationB()
    {
        SetSourceA(SourceType.FormationWing);
    }

    public void SetSourceSpherical()
    {
        SetSourceA(SourceType.RaveSpherical);
    }

    public void SetSourceNoisy()
    {
        SetSourceA(SourceType.Noisy);
    }
}
