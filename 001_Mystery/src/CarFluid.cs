/*
 * Runs a grid heightfield simulation on the GPU with two float render textures used as ping-pong
 * buffers. Each frame Update runs the advect shader advectionSteps times, reading one buffer and
 * writing the other, then swapping the two. addImpulse adds a local disturbance through the
 * impulse shader in the same read, write and swap pattern, so heightfieldTexture always refers to
 * the newest state.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CarFluid : MonoBehaviour {

    public Shader advectShader;
    Material advectMaterial;

    public Shader impulseShader;
    Material impulseMaterial;

    public int simulationResolution = 256;

    public int advectionSteps = 3;

    Texture sourceTexture;
    /// <summary>
    /// The field is swapped after every pass, so readers must read it again each frame rather than
    /// keep the reference.
    /// </summary>
    public RenderTexture heightfieldTexture;
    RenderTexture heightfieldTextureTemp;


    /// <summary>
    /// Maps x and y from -1..1 to texture coordinates, so -1 becomes 0, 0 becomes 0.5 and 1 becomes
    /// 1.
    /// </summary>
    public void addImpulse(float x, float y, float magnitude, float radius = 0.04f) {
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        
        impulseMaterial.SetTexture("u_heightfieldTexture", heightfieldTexture);
        impulseMaterial.SetVector("u_position", new Vector4(x*0.5f + 0.5f, y*0.5f + 0.5f, 0, 0));
        impulseMaterial.SetFloat("u_magnitude", magnitude);
        impulseMaterial.SetFloat("u_radius", radius);

        Graphics.Blit(sourceTexture, heightfieldTextureTemp, impulseMaterial);

        // After the swap, heightfieldTexture holds the result with the impulse added.
        RenderTexture t = heightfieldTexture;
        heightfieldTexture = heightfieldTextureTemp;
        heightfieldTextureTemp = t;
    }

    [Range(0,1)]
    public float damping = 0.97f;
    [Range(0,1)]
    public float heightDamping = 0.97f;
    void Start () {
        // A float format holds signed and unbounded heights, and Repeat wrapping makes samples
        // past one edge read from the opposite edge.
        heightfieldTexture = new RenderTexture(simulationResolution, simulationResolution, 0, RenderTextureFormat.ARGBFloat);
        heightfieldTexture.wrapMode = TextureWrapMode.Repeat;
        heightfieldTexture.Create();

        heightfieldTextureTemp = new RenderTexture(simulationResolution, simulationResolution, 0, RenderTextureFormat.ARGBFloat);
        heightfieldTextureTemp.wrapMode = TextureWrapMode.Repeat;
        heightfieldTextureTemp.Create();

        // Both buffers are cleared to black so the simulation starts from zero height.
        CommandBuffer cb = new CommandBuffer();
        cb.SetRenderTarget(heightfieldTexture);
        cb.ClearRenderTarget(true, true, Color.black);
        cb.SetRenderTarget(heightfieldTextureTemp);
        cb.ClearRenderTarget(true, true, Color.black);
        Graphics.ExecuteCommandBuffer(cb);


        advectMaterial = new Material(advectShader);
        impulseMaterial = new Material(impulseShader);
    }
	
	// Update is called once per frame
	void Update () {
		
        // With an odd step count the two buffers end up swapped at the end of each frame; readers
        // only see the field, so this does not matter to them.
        for (int i=0; i<advectionSteps; i++) {
            //ADVECT A -> B
            advectMaterial.SetTexture("u_heightfieldTexture", heightfieldTexture);
            // Lets the shader work out the size of one texel from the grid resolution.
            advectMaterial.SetFloat("u_resolution", simulationResolution);
            advectMaterial.SetFloat("u_damping",        damping);
            advectMaterial.SetFloat("u_heightDamping",  heightDamping);
            Graphics.Blit(sourceTexture, heightfieldTextureTemp, advectMaterial);

            RenderTexture t = heightfieldTexture;
            heightfieldTexture = heightfieldTextureTemp;
            heightfieldTextureTemp = t;
        }
    }
}
