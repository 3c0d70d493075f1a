/*
 * Draws a cloud of particles as one mesh built in Start, and animates it each frame through
 * shared-material uniforms. Every particle is four vertices at the same random point inside a cube
 * of half-size bounds. The quad corner and a channel index are carried in the UV, so any spread
 * into a visible quad must happen in the shader. Update scrolls the cloud by the main speed,
 * passes on the glow-wave settings and lets each channel scale relax back to 1. Drum and tick
 * messages from main.heavy raise chosen channels to their peak values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BonoboEnvironmentParticles : MonoBehaviour
{
    public Shader particleShader;
    private Material particleMaterial;

    public GameObject camera;
    public BonoboGlowWave glowWave;
    public BonoboMain main;

    public float bounds;
    private float offset = 0.0f;
    public float minBrightness = 0.0f;

    public int particleCount;

    public static int numScaleChannels = 5;
    public float masterScale = 1.0f;
    public float[] channelScales = new float[numScaleChannels];
    public float channelScaleRelax = 0.1f;

    public float kickScalePeak = 2.0f;
    public float snareScalePeak = 2.0f;
    public float hatScalePeak = 1.5f;
    public float arbitaryScalePeak = 1.5f;
    public float arbitaryScalePeak2 = 1.5f;

    private MeshRenderer particleRenderer;

    void Start()
    {
        // Subscribing here needs main.heavy to exist by Start; messages are ignored anyway until
        // monitoringHeavyMessages is set.
        main.heavy.FloatReceivedCallback += onHeavyFloatMessage;

        particleMaterial = new Material(particleShader);
        Mesh mesh = new Mesh();
        List<Vector3> particleVertices = new List<Vector3>();
        List<Vector4> particleUVs = new List<Vector4>();
        float channel = 0.0f;
        for(int particle = 0; particle < particleCount; particle++) {
            Vector3 position = new Vector3(Random.Range(-bounds, bounds), Random.Range(-bounds, bounds), Random.Range(-bounds, bounds));
            for(int vertex = 0; vertex < 4; vertex++) {
                particleVertices.Add(position);
            }
            // Particles cycle through channels 0 to 4: particle 7 gets 7 % 5 = 2, stored in UV w
            // beside the corner in xy.
            channel = particle % numScaleChannels;
            particleUVs.Add(new Vector4(-1.0f, -1.0f, 0.0f, channel));
            particleUVs.Add(new Vector4( 1.0f, -1.0f, 0.0f, channel));
            particleUVs.Add(new Vector4(-1.0f,  1.0f, 0.0f, channel));
            particleUVs.Add(new Vector4( 1.0f,  1.0f, 0.0f, channel));
        }
        List<int> particleTriangleIndices = new List<int>();
        // Count / 4 equals particleCount; triangles (0,1,2) and (1,2,3) of each block of four
        // cover the whole quad.
        for(int particle = 0; particle < particleVertices.Count / 4; particle++) {
            particleTriangleIndices.Add(particle * 4 + 0);
            particleTriangleIndices.Add(particle * 4 + 1);
            particleTriangleIndices.Add(particle * 4 + 2);
            particleTriangleIndices.Add(particle * 4 + 1);
            particleTriangleIndices.Add(particle * 4 + 2);
            particleTriangleIndices.Add(particle * 4 + 3);
        }
        mesh.SetVertices(particleVertices);
        mesh.SetUVs(0, particleUVs);
        mesh.SetTriangles(particleTriangleIndices.ToArray(), 0);

        particleRenderer = gameObject.AddComponent<MeshRenderer>();
        particleRenderer.material = particleMaterial;
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        // Overwrites any inspector values so each channel starts at its rest scale of 1.
        for(int i = 0; i < numScaleChannels; i++) {
            channelScales[i] = 1.0f;
        }
    }

    public BonoboIlluminated illuminator;

    void Update()
    {
        if(main.cameraIsUnderwater) {
            illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        }
        else {
            illuminator.lightSet = BonoboLights.LightSet.POLE_LIGHTS;
        }

        offset -= main.GetSpeed();
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        particleRenderer.sharedMaterial.SetFloat("_Offset", offset);
        particleRenderer.sharedMaterial.SetFloat("_Bounds", bounds);
        particleRenderer.sharedMaterial.SetFloat("_MasterScale", masterScale);
        particleRenderer.sharedMaterial.SetFloat("_MinBrightness", minBrightness);
        particleRenderer.sharedMaterial.SetFloatArray("_ChannelScales", channelScales);
        glowWave.SetMaterialParams(particleRenderer.sharedMaterial);

        particleRenderer.SetPropertyBlock(properties);
        // Exponential decay toward 1: with relax 0.1 a kick peak of 2 becomes 1.9, then 1.81 and
        // so on, until the next message raises it again.
        for(int i = 0; i < numScaleChannels; i++) {
            channelScales[i] = Mathf.Lerp(channelScales[i], 1.0f, channelScaleRelax);
        }
    }

    public bool monitoringHeavyMessages = false;

    void onHeavyFloatMessage(Hv_outlier_main_AudioLib.FloatMessage message) {
        if(monitoringHeavyMessages) {
            if(message.receiverName == "drums_kick") {
                channelScales[0] = kickScalePeak;
            }
            else if(message.receiverName == "drums_snare") {
                channelScales[1] = snareScalePeak;
            }
            else if(message.receiverName == "global_tick") {
                // Only the first matching branch fires: tick 48 hits channel 2 even though 48 % 12
                // == 0, tick 72 hits channel 3 since 72 % 16 is 8, and tick 18 reaches channel 4.
                int tick = (int)message.value;
                if(tick % 16 == 0) {
                    channelScales[2] = hatScalePeak;
                }
                else if(tick % 12 == 0) {
                    channelScales[3] = arbitaryScalePeak;
                }
                else if(tick % 18 == 0) {
                    channelScales[4] = arbitaryScalePeak2;
                }
            }
        }
    }

}
