/*
 * Runs a small GPU heightfield simulation in two half-float render textures used as a ping-pong
 * pair. Every pass blits into the spare texture with a shader material and then swaps the
 * references, so heightfieldTexture always holds the newest state. Each frame first applies one
 * shift pass scaled by speed, then advectionSteps advection passes with the damping settings.
 * addImpulse can inject a disturbance between frames, but it needs Start to have created the
 * materials and textures.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BonoboFluid : MonoBehaviour
{

    public Shader advectShader;
    private Material advectMaterial;

    public Shader impulseShader;
    private Material impulseMaterial;

    public Shader shiftShader;
    private Material shiftMaterial;

    private Texture sourceTexture;

    public int simulationResolution = 256;

    /// <summary>
    /// Readers must fetch this field again after each pass, since the swaps make it point at a
    /// different texture from frame to frame.
    /// </summary>
    public RenderTexture heightfieldTexture;
    private RenderTexture heightfieldTextureTemp;

    public float speed;

    public int advectionSteps = 3;
    [Range(0f, 1f)]
    public float damping = 0.97f;

    [Range(0f, 1f)]
    public float heightDamping = 0.97f;

    public void addImpulse(float x, float y, float magnitude, float radius = 0.04f) {
        impulseMaterial.SetTexture("_HeightfieldTexture", heightfieldTexture);
        // Converts x and y from -1..1 to texture coordinates 0..1, e.g. x = -1 gives 0 and x = 0.5
        // gives 0.75.
        impulseMaterial.SetVector("_Position", new Vector4(x * 0.5f + 0.5f, y * 0.5f + 0.5f, 0f, 0f));
        impulseMaterial.SetFloat("_Magnitude", magnitude);
        impulseMaterial.SetFloat("_Radius", radius);
        Graphics.Blit(sourceTexture, heightfieldTextureTemp, impulseMaterial);
        RenderTexture swap = heightfieldTexture;
        heightfieldTexture = heightfieldTextureTemp;
        heightfieldTextureTemp = swap;
    }

    // Start is called before the first frame update
    void Start()
    {
        heightfieldTexture = new RenderTexture(simulationResolution, simulationResolution, 0, RenderTextureFormat.ARGBHalf);
        // Repeat wrapping makes samples past one edge come from the opposite edge.
        heightfieldTexture.wrapMode = TextureWrapMode.Repeat;
        heightfieldTexture.Create();
        heightfieldTextureTemp = new RenderTexture(simulationResolution, simulationResolution, 0, RenderTextureFormat.ARGBHalf);
        heightfieldTextureTemp.wrapMode = TextureWrapMode.Repeat;
        heightfieldTextureTemp.Create();

        CommandBuffer cb = new CommandBuffer();
        cb.SetRenderTarget(heightfieldTexture);
        cb.ClearRenderTarget(true, true, Color.black);
        cb.SetRenderTarget(heightfieldTextureTemp);
        cb.ClearRenderTarget(true, true, Color.black);
        // Both textures start cleared to black, with all channels zero.
        Graphics.ExecuteCommandBuffer(cb);

        advectMaterial = new Material(advectShader);
        impulseMaterial = new Material(impulseShader);
        shiftMaterial = new Material(shiftShader);
    }

    // Update is called once per frame
    void Update()
    {
        shiftMaterial.SetTexture("_HeightfieldTexture", heightfieldTexture);
        shiftMaterial.SetFloat("_Shift", speed);
        Graphics.Blit(sourceTexture, heightfieldTextureTemp, shiftMaterial);
        RenderTexture swap = heightfieldTexture;
        heightfieldTexture = heightfieldTextureTemp;
        heightfieldTextureTemp = swap;
        // With advectionSteps at 0 only the shift pass runs.
        for(int i = 0; i < advectionSteps; i++) {
            advectMaterial.SetTexture("_HeightfieldTexture", heightfieldTexture);
            advectMaterial.SetFloat("_Resolution", simulationResolution);
            advectMaterial.SetFloat("_Damping", damping);
            advectMaterial.SetFloat("_HeightDamping", heightDamping);
            Graphics.Blit(sourceTexture, heightfieldTextureTemp, advectMaterial);
            swap = heightfieldTexture;
            heightfieldTexture = heightfieldTextureTemp;
            heightfieldTextureTemp = swap;
        }
    }

    /// <summary>
    /// Releases the render textures and materials created in Start.
    /// </summary>
    void OnDestroy()
    {
        Destroy(heightfieldTexture);
        Destroy(heightfieldTextureTemp);
        Destroy(advectMaterial);
        Destroy(impulseMaterial);
        Destroy(shiftMaterial);
    }
}
