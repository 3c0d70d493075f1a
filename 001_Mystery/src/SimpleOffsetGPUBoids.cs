/*
 * Makes a flock that follows another GPUBoidsSource. Each step it transforms the source's position
 * texture on the GPU by a matrix built from offsetTransform, and it reuses the source's velocity
 * and normal textures. Init fills random spawn positions and zeroed velocities and normals, and it
 * can randomise the transform's starting rotation. UpdateSim needs sourceBoids and offsetTransform
 * to be set.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleOffsetGPUBoids : GPUBoidsSource
{
    public Matrix4x4 offsetMatrix;
    public Transform offsetTransform;
    public GPUBoidsSource sourceBoids;
    [Range(0f,1f)]
    public float steeringSmoothing = 0.5f;
    public Vector3 rotationLimit = Vector3.zero;
    public Vector3 rotationVariance = Vector3.zero;
    public bool shuffleRotationsAtStart = true;
    public override void Init(int randomSeed = 1337) {
        Random.InitState(randomSeed);

        CreatePosVelNormTextures();

        // SPAWN_SIZE is used as half extents, so with SPAWN_SIZE.x 10 each x falls in [-10, 10].
        var halfBounds_x = boidParams.SPAWN_SIZE.x;
        var halfBounds_y = boidParams.SPAWN_SIZE.y;
        var halfBounds_z = boidParams.SPAWN_SIZE.z;
        
        var positionList = new List<float>();
        var velocityList = new List<float>();
        var normalList = new List<float>();
        var randList = new List<float>();
        var mappingList = new List<float>();
        for(int i = 0;i < boidTexSize;i++)
        {
            for(int j = 0;j < boidTexSize;j++)
            {
                var pos = new Vector3(Random.Range(-halfBounds_x, halfBounds_x), Random.Range(-halfBounds_y, halfBounds_y), Random.Range(-halfBounds_z, halfBounds_z));
                positionList.Add(pos.x);
                positionList.Add(pos.y);
                positionList.Add(pos.z);
                positionList.Add(0f);
                velocityList.Add(0f);
                velocityList.Add(0f);
                velocityList.Add(0f);
                velocityList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                normalList.Add(0f);
                mappingList.Add(((float)i) / ((float)boidTexSize));
                mappingList.Add(0f);
                mappingList.Add(0f);
                mappingList.Add(0f);
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
                randList.Add(Random.Range(-1f, 1f));
            }
        }
        positionData = positionList.ToArray();
        velocityData = velocityList.ToArray();
        normalsData = normalList.ToArray();
        positionsDirty = false;
        velocitiesDirty = false;
        normalsDirty = false;
        GPUtils.GPUtils.setFloatingPointRenderTexture(positionTexture, positionData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(veloctityTexture, velocityData);
        GPUtils.GPUtils.setFloatingPointRenderTexture(normalsTexture, normalsData);
        // Only the position and normals materials are created here.
        updatePositionsMaterial = new Material(updatePositionsShader);
        updateNormalsMaterial = new Material(updateNormalsShader);

        // These Random calls come after the seeded grid loop, so the same seed gives the same
        // starting rotation.
        if (shuffleRotationsAtStart)
        {
            // Each axis gets a random Euler angle in [-limit, limit] degrees.
            offsetTransform.rotation = Quaternion.Euler(
                Random.Range(-rotationLimit.x, rotationLimit.x),
                Random.Range(-rotationLimit.y, rotationLimit.y),
                Random.Range(-rotationLimit.z, rotationLimit.z)
                );
        }

        initialised = true;
    }

    public override void UpdateSim(float simulationTime)
    {
        if (!initialised) return;
        if (!simulationEnabled && !DEBUG_MODE) return;
        morphOffset += morphSpeed;
        morphOffset = morphOffset % (256f);
        UpdateCommonShaderUniforms();

        // Rotate adds rotationVariance degrees on each call, in local space, so the offset keeps
        // turning while the simulation runs.
        offsetTransform.Rotate(rotationVariance);
        // The matrix is rebuilt from the transform every step, so moving the transform in the
        // scene takes effect on the next pass.
        offsetMatrix = Matrix4x4.TRS(offsetTransform.position, offsetTransform.rotation, offsetTransform.localScale);

        updatePositionsMaterial.SetTexture("_SourcePositions", sourceBoids.getPositionTexture());
        updatePositionsMaterial.SetMatrix("_OffsetMatrix", offsetMatrix);
        // The position pass writes the transformed source positions into the temp texture, and the
        // swap makes them current.
        Graphics.Blit(sourceTexture, positionTextureTemp, updatePositionsMaterial);

        var _ = positionTexture; positionTexture = positionTextureTemp; positionTextureTemp = _;

        // These are reference assignments, so this flock and sourceBoids use the same velocity and
        // normal textures.
        veloctityTexture = sourceBoids.veloctityTexture;
        normalsTexture = sourceBoids.normalsTexture;

        positionsDirty = true;
        velocitiesDirty = true;
        normalsDirty = true;

        PostUpdateSim();

    }

    /// <summary>
    /// In debug mode it pulls positions and normals into the CPU arrays for the debug particles;
    /// otherwise it hides the particle system.
    /// </summary>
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

    /// <summary>
    /// Only positions are copied, because velocities and normals come from sourceBoids on each
    /// step.
    /// </summary>
    public override void SetFromActive(Texture activePositions, Texture activeVelocities)
    {
        Graphics.Blit(activePositions, positionTexture);
        Graphics.Blit(activePositions, positionTextureTemp);
    }


}
