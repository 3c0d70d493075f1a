/*
 * Seeds a GPU flock along an ordered list of path transforms and then advances it on the GPU. Init
 * packs each boid's position, velocity, normal and four random values into float textures, bakes
 * the path into a position texture and an Euler-angle texture, and binds them to newly created
 * shader materials. Each UpdateSim runs a full-screen normals pass and then a position pass, and
 * swaps each target with its temp texture so the newest state is always in the main field. Remap
 * turns the current x positions into a mapping texture that the position pass samples.
 * SetFromActive must copy positions before Remap and must rebind the rebuilt path textures.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathGPUFlockingBoids : GPUBoidsSource
{
    public int flyerParticleIndex;
    public bool DEBUG_FLYER;
    public List<Transform> path;
    public Texture2D pathPositionTexture;
    public Texture2D pathNormalsTexture;
    private Texture2D mappingTexture;
    public List<Vector4> pathPositions;
    public List<Matrix4x4> pathMatrices;

    [Range(0f, 0.1f)]
    public float pathSpeed = 0.01f;
    [Range(0.01f, 10f)]
    public float pathScale = 1f;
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
    [Range(0f, 10f)]
    public float pathFeatherAmount;
    [Range(0f, 10f)]
    public float pathTimeFeatherAmount;
    [Range(0f, 1f)]
    public float pathTimeFeatherMorphSpeed;
    private float pathTimeFeatherMorphOffset;
    [Range(-1f, 1f)]
    public float steerTimeOffset;
    public Vector3 pathGlobalOffset = Vector3.zero;
    public float pathOffset = 0f;
    [InspectorButton("Remap")]
    public bool doRemapRepeats = false;
    public override void Init(int randomSeed = 1337)
    {
        Random.InitState(randomSeed);

        CreatePosVelNormTextures();

        var positionList = new List<float>();
        var velocityList = new List<float>();
        var normalList = new List<float>();

        var randoms = new List<float>();

        var randomCount = 0f;
        // The loops fill one RGBA texel per boid, in row-major order, so the boid count is
        // boidTexSize squared.
        for(int i = 0;i < boidTexSize;i++)
        {
            for(int j = 0;j < boidTexSize;j++)
            {
                // The boid's share of the flock picks its path point. For example, with 16 boids
                // and 3 transforms, boid 5 gives 5/16*3 = 0.94, which floors to 0, and boid 6
                // gives 1.125, which floors to 1. randomCount stays below the boid count, so the
                // index stays below path.Count, but path needs at least one transform.
                var path_idx = Mathf.FloorToInt(randomCount / (boidTexSize * boidTexSize) * path.Count);
                var pos = path[path_idx].position;
                positionList.Add(pos.x);
                positionList.Add(pos.y);
                positionList.Add(pos.z);
                // The w channel holds the boid's normalised order in [0,1), which is the same
                // fraction that chose its path point.
                positionList.Add(randomCount / (boidTexSize * boidTexSize));
                // The starting velocity has a random direction and a length of startingVelocity.
                var velocity = Random.onUnitSphere * startingVelocity;
                velocityList.Add(velocity.x);
                velocityList.Add(velocity.y);
                velocityList.Add(velocity.z);
                velocityList.Add(0f);
                var normal = Vector3.up;
                normalList.Add(normal.x);
                normalList.Add(normal.y);
                normalList.Add(normal.z);
                normalList.Add(0f);

                // Four randoms per boid fill one RGBA texel of the randoms texture.
                randoms.Add(Random.Range(-1f, 1f));
                randoms.Add(Random.Range(-1f, 1f));
                randoms.Add(Random.Range(-1f, 1f));
                randoms.Add(Random.Range(-1f, 1f));
                randomCount += 1f;
            }
        }
        positionData = positionList.ToArray();
        velocityData = velocityList.ToArray();
        normalsData = normalList.ToArray();

        // The CPU arrays match what is uploaded next, so none of them is marked stale.
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);

        randomsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, randoms.ToArray());

        // This must run before the SetTexture calls below, because it assigns pathPositionTexture
        // and pathNormalsTexture.
        CreatePathTexture();
        CreatePathRepeatMatrixes();

        updateVelocitiesMaterial = new Material(updateVelocitiesShader);
        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);

        updateVelocitiesMaterial.SetTexture("_Randoms", randomsTexture);
        updateVelocitiesMaterial.SetTexture("_PathPositions", pathPositionTexture);

        updateNormalsMaterial.SetTexture("_Randoms", randomsTexture);
        updateNormalsMaterial.SetTexture("_PathNormals", pathNormalsTexture);

        updatePositionsMaterial.SetTexture("_Randoms", randomsTexture);
        updatePositionsMaterial.SetTexture("_PathPositions", pathPositionTexture);

        initialised = true;
    }

    public void CreatePathTexture()
    {
        var pathPosData = new List<float>();
        var pathNormData = new List<float>();

        // The outer loop repeats the whole path path.Count times and tags each copy with its
        // repeat index in w. For example, 3 transforms give a 3x3 texture of 9 texels, and the
        // texels of the third copy carry w = 2.
        for(int i = 0;i < path.Count;i++)
        {
            for(int j = 0;j < path.Count;j++)
            {
                pathPosData.Add(path[j].position.x);
                pathPosData.Add(path[j].position.y);
                pathPosData.Add(path[j].position.z);
                pathPosData.Add(i);
                // The normals texture stores local Euler angles in degrees, not a direction
                // vector.
                var eulerAngles = path[j].localRotation.eulerAngles;
                pathNormData.Add(eulerAngles.x);
                pathNormData.Add(eulerAngles.y);
                pathNormData.Add(eulerAngles.z);
                pathNormData.Add(0f);
            }
        }

        pathPositionTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(path.Count, path.Count, pathPosData.ToArray());
        pathNormalsTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(path.Count, path.Count, pathNormData.ToArray());

        // Bilinear filtering blends neighbouring path points when a sample falls between texels,
        // and Repeat wraps coordinates outside [0,1].
        pathPositionTexture.filterMode = FilterMode.Bilinear;
        pathPositionTexture.wrapMode = TextureWrapMode.Repeat;

        // Point filtering returns each stored angle triple whole instead of averaging angles from
        // neighbouring texels.
        pathNormalsTexture.filterMode = FilterMode.Point;
        pathNormalsTexture.wrapMode = TextureWrapMode.Repeat;
    }

    public void CreatePathRepeatMatrixes()
    {
    }

    public override void UpdateSim(float simulationTime)
    {
        if (!initialised) return;
        if (!simulationEnabled && !DEBUG_MODE) return;

        UpdateCommonShaderUniforms();

        // morphOffset wraps at 256. pathOffset and the feather morph offset grow by a fixed amount
        // on each call, whatever simulationTime is.
        morphOffset += morphSpeed;
        morphOffset = morphOffset % (256f);
        pathOffset += pathSpeed;
        pathTimeFeatherMorphOffset += pathTimeFeatherMorphSpeed;
        updateNormalsMaterial.SetFloat("_PathOffset", pathOffset);

        updateNormalsMaterial.SetTexture("_Normals", normalsTexture);
        updateNormalsMaterial.SetTexture("_LastVelocities", veloctityTexture);
        updateNormalsMaterial.SetTexture("_NextVelocities", velocityTextureTemp);
        updateNormalsMaterial.SetFloat("_SteerTimeOffset", steerTimeOffset);
        updateNormalsMaterial.SetFloat("_PathTimeFeather", pathTimeFeatherAmount);
        updateNormalsMaterial.SetFloat("_PathTimeFeatherMorph", pathTimeFeatherMorphOffset);
        updateNormalsMaterial.SetFloat("_NoiseMorphOffset", morphOffset);
        updateNormalsMaterial.SetFloat("_PathScale", pathScale);
        // The normals pass reads the current velocity textures and writes into the temp target.
        Graphics.Blit(sourceTexture, normalsTextureTemp, updateNormalsMaterial);
        // The swap leaves the new normals in normalsTexture and makes the old texture the next
        // target.
        var _ = normalsTexture; normalsTexture = normalsTextureTemp; normalsTextureTemp = _;

        updatePositionsMaterial.SetTexture("_Positions", positionTexture);
        updatePositionsMaterial.SetTexture("_Velocities", veloctityTexture);
        updatePositionsMaterial.SetFloat("_NoiseFrequency", noiseFrequency);
        updatePositionsMaterial.SetFloat("_NoiseStrength", noiseStrength);
        updatePositionsMaterial.SetInt("_NoiseOctaves", noiseOctaves);
        updatePositionsMaterial.SetFloat("_NoiseLacunarity", noiseLacunarity);
        updatePositionsMaterial.SetFloat("_NoisePersistence", noisePersistence);
        updatePositionsMaterial.SetFloat("_NoiseMorphOffset", morphOffset);
        updatePositionsMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updatePositionsMaterial.SetVector("_PathGlobalOffset", pathGlobalOffset);
        updatePositionsMaterial.SetFloat("_PathScale", pathScale);
        updatePositionsMaterial.SetFloat("_PathOffset", pathOffset);
        updatePositionsMaterial.SetFloat("_PathFeather", pathFeatherAmount);
        updatePositionsMaterial.SetFloat("_PathTimeFeather", pathTimeFeatherAmount);
        updatePositionsMaterial.SetFloat("_PathTimeFeatherMorph", pathTimeFeatherMorphOffset);
        // _Mapping is whatever texture the last Remap call built.
        updatePositionsMaterial.SetTexture("_Mapping", mappingTexture);
        updatePositionsMaterial.SetTexture("_Positions", positionTexture);
        updatePositionsMaterial.SetTexture("_Velocities", veloctityTexture);
        updatePositionsMaterial.SetVector("_WorldBounds", boidParams.WORLD_SIZE);
        updatePositionsMaterial.SetFloat("_DebugOffset", pathOffset);
        // The position pass writes into the temp texture, and the swap below makes it current.
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);

        var __ = positionTexture; positionTexture = positionTextureTemp; positionTextureTemp = __;


        // The GPU textures have changed, so the CPU arrays are marked stale.
        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;

        PostUpdateSim();
    }

    /// <summary>
    /// Nothing runs until Init has finished. In debug mode it refreshes the CPU positions and
    /// drives the debug particle system; otherwise it hides that system if it is still active.
    /// </summary>
    private void Update() {
        if (!initialised) return;

        base.Update();

        if (DEBUG_MODE)
        {
            positionData = getPositionData();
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
    /// Takes over the active flock's state. Remap needs the copied positions, so the copy must come
    /// first. The path texture is then rebuilt from the transforms' current placement and given to
    /// the materials.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        Graphics.Blit(activePositions, positionTexture);
        Graphics.Blit(activeVelocities, veloctityTexture);
        // The temp texture gets the same positions, so the next pass starts from a matching pair.
        Graphics.Blit(activePositions, positionTextureTemp);
        positionsDirty = true;

        Remap();
        CreatePathTexture();
        // CreatePathTexture makes new texture objects, so each material has to be pointed at them
        // again.
        updateVelocitiesMaterial.SetTexture("_PathPositions", pathPositionTexture);
        updateNormalsMaterial.SetTexture("_PathNormals", pathNormalsTexture);
        updatePositionsMaterial.SetTexture("_PathPositions", pathPositionTexture);
    }

    public void Remap()
    {
        CreatePathRepeatMatrixes();
        // CreatePathRepeatMatrixes runs before this guard, so it runs even when the flock is not
        // initialised.
        if (!initialised) return;
        positionData = getPositionData();
        var normalisedPositions = new List<float>();
        var idx = 0;
        // The read steps by 4 floats and keeps only each boid's x.
        for(int i = 0;i < boidTexSize * boidTexSize;i++)
        {
            var x = positionData[idx];
            // InverseLerp clamps x from [-W, W] to [0,1]. For example, with WORLD_SIZE.x 50, x =
            // 25 gives 0.75 and x = -80 gives 0.
            normalisedPositions.Add(Mathf.InverseLerp(-boidParams.WORLD_SIZE.x, boidParams.WORLD_SIZE.x, x));
            idx += 4;
        }
        var mappingData = new List<float>();
        var _idx = 0;
        // Each texel has one normalised position.
        for(int i = 0;i < boidTexSize;i++)
        {
            for(int j = 0;j < boidTexSize;j++)
            {
                
                // Each texel stores its boid's normalised x in red, with the other channels zero.
                mappingData.Add(normalisedPositions[_idx]);
                mappingData.Add(0f);
                mappingData.Add(0f);
                mappingData.Add(0f);
                _idx += 1;
            }
        }
        // The new texture replaces mappingTexture, and the next UpdateSim binds it.
        mappingTexture = GPUtils.GPUtils.createFloatingPointTextureFromData(boidTexSize, boidTexSize, mappingData.ToArray());
    }


}
