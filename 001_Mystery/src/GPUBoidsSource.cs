/*
 * Holds the state and helpers shared by GPU flocking systems: six float render textures (current
 * and spare for positions, velocities and normals) sized one texel per boid, the update materials,
 * and CPU copies of the data. Subclasses override Init to fill the textures and UpdateSim to
 * render one step. Start calls Init once and then collects the nested systems that PostUpdateSim
 * steps after each parent step. The get*Data methods read a spare texture back to the CPU only
 * when a dirty flag says the GPU has moved on, and UpdateDebugParticles turns the CPU positions
 * and normals into particles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GPUBoidsSource : MonoBehaviour
{
    public BoidParams boidParams;
    public ParticleSystem debugPSystem;
    public ParticleSystem.Particle[] debugParticles;
    public float debugSize = 0.5f;
    /// <summary>
    /// Scales the unit-sphere start velocity in FollowingGPUBoids.
    /// </summary>
    public float startingVelocity = 0.001f;

    /// <summary>
    /// Width and height of every simulation texture; boidTexSize² boids are simulated.
    /// </summary>
    protected int boidTexSize;
    public bool DEBUG_MODE;

    public bool simulationEnabled = true;

    public Shader updatePositionsShader;
    public Shader updateVelocitiesShader;
    public Shader updateNormalsShader;

    protected Material updatePositionsMaterial;
    protected Material updateNormalsMaterial;
    protected Material updateVelocitiesMaterial;
    
    /// <summary>
    /// True when the GPU textures may differ from the matching CPU array; the getters clear them
    /// after a readback and UpdateSim sets them again.
    /// </summary>
    protected bool positionsDirty = true;
    protected bool velocitiesDirty = true;
    protected bool normalsDirty = true;

    public RenderTexture positionTexture;
    public RenderTexture normalsTexture;
    public RenderTexture veloctityTexture;

    /// <summary>
    /// Write targets for the next step; subclasses swap them with the current textures after each
    /// render.
    /// </summary>
    protected RenderTexture positionTextureTemp;
    protected RenderTexture normalsTextureTemp;
    protected RenderTexture velocityTextureTemp;

    protected Shader shader;
    protected Material material;

    /// <summary>
    /// Used as the Blit source for every pass; the materials get their inputs through SetTexture.
    /// </summary>
    protected Texture2D sourceTexture;
    public Texture2D randomsTexture;

    public bool initialised = false;

    /// <summary>
    /// RGBAFloat readback buffer: 16 bytes per texel, matching the ARGBFloat render textures, so
    /// raw bytes copy straight into float arrays.
    /// </summary>
    protected Texture2D tempTexture;

    //GPU data copyied from GPU to CPU for rendering
    protected float[] positionData;
    protected float[] velocityData;
    protected float[] normalsData;

    protected byte[] rawPositionData;
    /// <summary>
    /// Phase fed to the noise shaders as _NoiseMorphOffset; subclasses advance it.
    /// </summary>
    public float morphOffset;
    public float morphSpeed = 0.01f;

    public float zCenter;
    public float zBounds = 20f;
    public float zConstrainStrength;
    public float percentageInactive;

    public float inactiveYTarget = 20f;

    /// <summary>
    /// Reset to zero by UpdateDebugParticles.
    /// </summary>
    public int numLostBoids = 0;
    public bool doLoopPosition = true;

   
    // Child simulations
    public List<GPUBoidsSource> childSimulations;

    /// <summary>
    /// Set lazily, the first time UpdateDebugParticles runs, to a box centred at the origin with
    /// extents equal to WORLD_SIZE.
    /// </summary>
    private Bounds worldBounds;

    // ================================

    public virtual void Init(int randomSeed = 1337)
    {
        
    }

    /// <summary>
    /// The base versions do nothing, so a plain GPUBoidsSource never steps.
    /// </summary>
    public virtual void UpdateSim(float simulationTime)
    {
        
    }

    public virtual void SetFromActive(Texture positionTexture, Texture velocityTexture)
    {
        
    }

    // ================================

    public void Start()
    {
        // Init runs first, so the textures exist before any child or caller uses them.
        Init();
        
        //get the simulation that comes with this but is a child
        GPUBoidsSource[] childBoidsSources = GetComponentsInChildren<GPUBoidsSource>();
        for (int i = 0; i < childBoidsSources.Length; i++)
        {
            // GetComponentsInChildren also returns this component, so it is skipped;
            // childSimulations must already be a list for Add to work.
            if (childBoidsSources[i] != this)
                childSimulations.Add(childBoidsSources[i]);
        }
    }
    
    public void Update()
    {
        // Outside DEBUG_MODE this class does not step itself, so UpdateSim has to be called from
        // elsewhere.
        if (DEBUG_MODE)
        {
            UpdateSim(Time.time);
        }
    }
    
    // ================================ INIT 
    protected void CreatePosVelNormTextures()
    {
        // Recomputed here so the textures match the count the callers' fill loops use.
        boidTexSize = Mathf.FloorToInt(Mathf.Sqrt(boidParams.NUM_BOIDS));
        positionTexture = GPUtils.GPUtils.createFloatTex(boidTexSize);
        veloctityTexture = GPUtils.GPUtils.createFloatTex(boidTexSize);
        normalsTexture = GPUtils.GPUtils.createFloatTex(boidTexSize);
        
        positionTextureTemp = GPUtils.GPUtils.createFloatTex(boidTexSize);
        velocityTextureTemp = GPUtils.GPUtils.createFloatTex(boidTexSize);
        normalsTextureTemp = GPUtils.GPUtils.createFloatTex(boidTexSize);
        
        sourceTexture = new Texture2D(boidTexSize, boidTexSize);
        // Same float layout as the render textures, so a readback is a raw byte copy.
        tempTexture = new Texture2D(boidTexSize, boidTexSize,TextureFormat.RGBAFloat, false);
        
        //Clear the render textures
        UnityEngine.Rendering.CommandBuffer command = new UnityEngine.Rendering.CommandBuffer();
        
        // Clears all six targets, colour and depth, to black (all zeros) in one command buffer,
        // since new render textures have no defined contents.
        command.SetRenderTarget(positionTexture);
        command.ClearRenderTarget(true, true, Color.black);
        command.SetRenderTarget(veloctityTexture);
        command.ClearRenderTarget(true, true, Color.black);
        command.SetRenderTarget(normalsTexture);
        command.ClearRenderTarget(true, true, Color.black);
        
        command.SetRenderTarget(positionTextureTemp);
        command.ClearRenderTarget(true, true, Color.black);
        command.SetRenderTarget(velocityTextureTemp);
        command.ClearRenderTarget(true, true, Color.black);
        command.SetRenderTarget(normalsTextureTemp);
        command.ClearRenderTarget(true, true, Color.black);
        
        Graphics.ExecuteCommandBuffer(command);
    }
    // ================================

    public void UpdateCommonShaderUniforms()
    {
        // Each block is skipped while its material is null, so this can run before Init creates
        // the materials; the delta time is read from boidParams on every call.
        if(updateVelocitiesMaterial != null)
        {
            updateVelocitiesMaterial.SetFloat("_NormalisedDeltaTime", boidParams.GetNormalisedDeltaTime());
            updateVelocitiesMaterial.SetFloat("_ZCenter", zCenter);
            updateVelocitiesMaterial.SetFloat("_ZBounds", zBounds);
            updateVelocitiesMaterial.SetFloat("_ZConstrainStrength", zConstrainStrength);
            updateVelocitiesMaterial.SetFloat("_PercentageInactive", percentageInactive);
            updateVelocitiesMaterial.SetFloat("_InactiveYTarget", inactiveYTarget);
            // The velocity shader gets the size as a float, the position shader as an int
            // (_TexSize).
            updateVelocitiesMaterial.SetFloat("_BoidTexSize", boidTexSize);
            updateVelocitiesMaterial.SetInt("_DoLoopPosition", doLoopPosition ? 1 : 0);
        }
        
        if(updateNormalsMaterial != null)
        {
            updateNormalsMaterial.SetFloat("_NormalisedDeltaTime", boidParams.GetNormalisedDeltaTime());
        }
        if(updatePositionsMaterial != null)
        {
            updatePositionsMaterial.SetFloat("_NormalisedDeltaTime", boidParams.GetNormalisedDeltaTime());
            updatePositionsMaterial.SetInt("_DoLoopPosition", doLoopPosition ? 1 : 0);
            updatePositionsMaterial.SetFloat("_PercentageInactive", percentageInactive);
            updatePositionsMaterial.SetInt("_TexSize", boidTexSize);
        }
    }
    
    public void PostUpdateSim()
    {
        // Leaves no render target active; children then step with the same Time.time as their
        // clock.
        RenderTexture.active = null;
        foreach (GPUBoidsSource child in childSimulations)
        {
            child.UpdateSim(Time.time);
        }
    }
    
    // ================================ GETTERS & SETTERS

    public RenderTexture getPositionTexture()
    {
        return positionTexture;
    }

    public RenderTexture getVelocityTexture()
    {
        return veloctityTexture;
    }

    public RenderTexture getNormalTexture()
    {
        return normalsTexture;
    }

    /// <summary>
    /// Returns the configured count, which can exceed the boidTexSize² boids actually simulated.
    /// </summary>
    public int getNumBoids()
    {
        return boidParams.NUM_BOIDS;
    }

    public float[] getPositionData()
    {
        // Reads back only when the GPU has stepped since the last read and the textures exist;
        // otherwise the cached array, null before Init, is returned.
        if (positionsDirty && tempTexture != null)
        {
            // Reads the spare texture, which after a subclass's swap holds the positions from the
            // step before the latest one.
            RenderTexture.active = positionTextureTemp;
            // ReadPixels copies from RenderTexture.active, so the target must be set first; the
            // call waits for the GPU.
            tempTexture.ReadPixels(new Rect(0, 0, boidTexSize, boidTexSize), 0, 0);
            tempTexture.Apply();
            bytes = tempTexture.GetRawTextureData();

            // Four bytes per float: a 31×31 texture gives 15376 bytes, so 3844 floats, four per
            // boid. The array is reused when its size already matches.
            if (positionData == null || positionData.Length != bytes.Length / 4)
            {
                positionData = new float[bytes.Length / 4];
            }

            GPUtils.GPUtils.bytesToFloats(ref bytes, ref positionData);

            //clean up temp texture shish
            RenderTexture.active = null;
            
            // Further calls before the next step return the cached array.
            positionsDirty = false;
        }
        
        return positionData;
    }

    public float[] getVelocityData()
    {
        if (velocitiesDirty && tempTexture != null)
        {
            // Same readback as getPositionData, from the spare velocity texture.
            RenderTexture.active = velocityTextureTemp;
            tempTexture.ReadPixels(new Rect(0, 0, boidTexSize, boidTexSize), 0, 0);
            tempTexture.Apply();
            bytes = tempTexture.GetRawTextureData();

            if (velocityData == null || velocityData.Length != bytes.Length / 4)
            {
                velocityData = new float[bytes.Length / 4];
            }

            GPUtils.GPUtils.bytesToFloats(ref bytes, ref velocityData);

            //clean up temp texture shish
            RenderTexture.active = null;
            
            velocitiesDirty = false;
        }
        
        return velocityData;
    }
    
    public float[] getNormalData()
    {
        if (normalsDirty && tempTexture != null)
        {
            // Same readback, from the spare normals texture.
            RenderTexture.active = normalsTextureTemp;
            tempTexture.ReadPixels(new Rect(0, 0, boidTexSize, boidTexSize), 0, 0);
            tempTexture.Apply();
            bytes = tempTexture.GetRawTextureData();

            if (normalsData == null || normalsData.Length != bytes.Length / 4)
            {
                normalsData = new float[bytes.Length / 4];
            }

            GPUtils.GPUtils.bytesToFloats(ref bytes, ref normalsData);

            //clean up temp texture shish
            RenderTexture.active = null;
            
            normalsDirty = false;
        }
        
        return normalsData;
    }
    
    // ================================ DEBUG
    private byte[] bytes;
    /// <summary>
    /// Uses positionData and normalsData as they stand, so callers refresh them first, as the
    /// subclasses' Update does.
    /// </summary>
    protected void UpdateDebugParticles()
    {
        if (debugParticles == null)
        {
            // Sized to NUM_BOIDS once; later changes to the count do not resize it.
            debugParticles = new ParticleSystem.Particle[boidParams.NUM_BOIDS];
        }
        int j = 0;

        // A zero-size bounds means not yet set, so it is built once from WORLD_SIZE.
        if (worldBounds.size.magnitude == 0)
        {
            worldBounds = new Bounds(Vector3.zero, boidParams.WORLD_SIZE * 2f);
        }

        numLostBoids = 0;
        // j walks the float arrays four at a time (x, y, z, w per texel) while i indexes
        // particles: particle 2 starts at float 8.
        for (int i = 0; i < boidTexSize * boidTexSize; i++)
        {
            Vector3 pos = new Vector3(positionData[j + 0], positionData[j + 1], positionData[j + 2]);
            Vector3 norm = new Vector3(normalsData[j + 0], normalsData[j + 1], normalsData[j + 2]);

            debugParticles[i].position = pos;
            // Lifetime is reset on every call, so while this runs each frame the particles never
            // age out.
            debugParticles[i].remainingLifetime = 10f;
            
            //only set rotation if normals have a length
            if (norm.sqrMagnitude > 0.1f)
            {
                // LookRotation needs a non-zero forward vector; below the threshold the particle
                // keeps its previous rotation.
                debugParticles[i].rotation3D = Quaternion.LookRotation(norm).eulerAngles;
            }
            
            debugParticles[i].startSize = debugSize;

            j += 4;
        }

        // Passes NUM_BOIDS as the count, so particles past boidTexSize² are sent with whatever
        // values the array already holds.
        debugPSystem.SetParticles(debugParticles, boidParams.NUM_BOIDS);
    }

    #region Helpers

    public void SetSimulationEnabled(bool newState)
    {
        // Finds this component and every nested system on active objects, so one call toggles the
        // whole hierarchy; the last line sets this instance again.
        GPUBoidsSource[] sims = gameObject.GetComponentsInChildren<GPUBoidsSource>();
        foreach (var s in sims)
        {
            s.simulationEnabled = newState;
        }

        simulationEnabled = newState;
    }

    #endregion
}
