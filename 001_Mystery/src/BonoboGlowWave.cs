/*
 * Tracks a glow wave that travels along z, plus a boost strength, and writes them as shader
 * parameters to a material or a property block for other components. TriggerWave raises the boost
 * target, which Update eases toward and decays. In stage 3, with the boid attractor enabled, the
 * reported boost is blended toward a fixed 3.
 */
using UnityEngine;

public class BonoboGlowWave : MonoBehaviour
{

    public BonoboMain main;

    public float waveZ;
    public float waveWidth;
    public float waveBoost;
    private float waveBoostTarget;

    [InspectorButton("TriggerWave")]
    public bool doTriggerWave = false;
    public float waveBoostDecay = 0.99f;
    public float waveTriggerValue = 10f;
    public float waveSpeed = 0.1f;
    public float back;
    public float front = 100.0f;
    public float waveMod = 100f;
    [Range(0f, 1f)]
    public float waveRadial = 0f;

    SmoothedFloat stage3EffectScale = new SmoothedFloat(0f, 0.1f);

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Boost moves 10% of the way to the target each frame and is then clamped to at least 1: a
        // trigger of 10 from 1 gives 1.9 on the first frame, while the target decays to 9.9.
        waveBoost = Mathf.Lerp(waveBoost, waveBoostTarget, 0.1f);
        waveZ += waveSpeed * Time.deltaTime;
        if(waveZ > waveMod) {
            waveZ = back;
        }
        waveBoostTarget *= waveBoostDecay;
        waveBoost = Mathf.Max(1f, waveBoost);
        bool stage3 = main.currentState == BonoboMain.States.State3;
        if(stage3 && main.boidGroups.attractorEnabled) {
            stage3EffectScale.SetSmoothing(0.1f);
            stage3EffectScale.Set(1f);
        }
        else {
            stage3EffectScale.SetSmoothing(0.02f);
            stage3EffectScale.Set(0f);
        }
        stage3EffectScale.Step();
    }

    private float GetWaveBoost(float waveBoostAdjust) { 
        // At full stage-3 scale the result is 3 whatever the adjust factor; at 0 it is waveBoost
        // times the adjust.
        return Mathf.Lerp(waveBoost * waveBoostAdjust, 3f, stage3EffectScale.Get());
    }

    public void SetMaterialPropertyBlockParams(MaterialPropertyBlock block, float waveBoostAdjust = 1f) {
        block.SetFloat("_WaveZ", waveZ);
        block.SetFloat("_WaveWidth", waveWidth);
        block.SetFloat("_WaveBoost", GetWaveBoost(waveBoostAdjust));
        block.SetFloat("_WaveMod", waveMod);
        block.SetFloat("_WaveRadial", waveRadial);
    }

    public void SetMaterialParams(Material material, float waveBoostAdjust = 1f) {
        material.SetFloat("_WaveZ", waveZ);
        material.SetFloat("_WaveWidth", waveWidth);
        material.SetFloat("_WaveBoost", GetWaveBoost(waveBoostAdjust));
        material.SetFloat("_WaveMod", waveMod);
        material.SetFloat("_WaveRadial", waveRadial);
    }

    public void TriggerWave() {
        if(waveBoost < 1f) {
            waveZ = back;
        }
        waveBoostTarget = waveTriggerValue;
    }

}
