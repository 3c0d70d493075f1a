/*
 * Holds one stage's configuration as a ScriptableObject asset, created from the
 * Horizons/Car/StageSettings menu. It collects the effects list, nested settings for each visual
 * element, drum and vox hit lists, and the transition time, fluid ripple and lerp values.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CarStageData", menuName = "Horizons/Car/StageSettings", order = 1)]
public class CarStageSettings : ScriptableObject
{    
    [Header("N.B. Build_on is added by default")]
    public List<CarInputEffect> effects;

    public string stageName = "default stage";
    public int stageNumber = -1;

    [Header("Outer Sphere")]
    public CarOuterSphereSettings outerSphere;

    [Header("Particle Tunnel")]
    public ParticleTunnelSettings particleTunnel;

    [Header("Line Tunnel")]
    public ParticleTunnelSettings lineTunnel;
    


    

    [Header ("Hyperspace")]
    public CarHyperspaceSettings hyperspace;

    public CarTickEmitterSettings ticks;
    public CarHoopSettings hoops;

    public CarDaliSettings dali;

    public List<CarDrumHitSettings> drumHits;
    public List<CarDrumHitSettings> voxHits;

    public List<CarEffectVisualisation> effectVis;

    
    public CarBuildProgressSettings buildProgress;

    // how long a stage transition takes
    public float transitionTime = 5f; 

    // trigger a fluid transition?

    public bool triggerFluidTransition = true;

    // how strong is the ripple in the fluid?
    public float defaultFluidImpulseMagnitude = 0.5f; 

    [Range(0f, 1f)]
    public float lerpSpeed = 0.5f;

    /// <summary>
    /// Runs when Unity constructs the object, before serialized data is applied. A beats value
    /// stored in the asset therefore overrides this 8.
    /// </summary>
    public CarStageSettings() {
        particleTunnel.beats = 8;
    }
}
