/*
 * Runs the intro stage. Stage_Enter sets world bounds, boid sources and lighting, then returns 0.
 * Stage_Update eases introProgress toward targetProgress and maps it to a state value between 0
 * and 0.1. OnNextStageTriggered detaches itself, sets the main patch's Reso_master parameter and
 * fades the particle brightness floor to zero.
 */
using UnityEngine;

using DG.Tweening;

public class BonoboIntroController : StageController, IStageController
{
    public float baseState;

    public float environmentParticlesMinBrightness = 0.4f;
    public float targetProgress;

    private float introProgress;

    public void Start()
    {

        this.trackHeight = true;
    }

    public float Stage_Enter()
    {
        Debug.Log("entered intro state");

        this.main.sands.y = 0.0f;
        this.main.sands.maxZ = 9999.0f;
        this.main.ocean.minZ = 9999.0f;
        this.main.terrain.maxZ = -9999.0f;

        Stage_Enter(false);

        DOVirtual.Float(this.baseState, this.baseState + 0.01f, 5.0f, (val) => { this.baseState = val; });

        this.main.boidGroups.boidSource.SetSourceA(MultiGPUBoids.SourceType.FlockingSpherical);
        this.main.boidGroups.boidSource.SetSourceB(MultiGPUBoids.SourceType.Attractor);
        // Copies source A's positions into the live position texture, so boids start from the
        // spherical flock instead of stale positions.
        Graphics.Blit(this.main.boidGroups.boidSource.sourceA.positionTexture, main.boidGroups.boidSource.positionTexture);

        this.main.boidGroups.SetBlendOnAllGroups(0.0f);
        this.main.boidGroups.SetFormationScaleOnAllGroups(0.0f);
        this.main.boidGroups.SetBlendFeatherOnAllGroups(0.0f);

        this.main.environmentParticles.minBrightness = this.environmentParticlesMinBrightness;

        this.main.sandGreebles.armed = true;

        this.main.lights.attractorModePoleDimAmount = 0.99f;

        // 0 is the same value Stage_Update returns while introProgress is still 0.
        return 0.0f;  // fixed animations

    }

    public override void OnNextStageTriggered()
    {
        Debug.Log("Intro trigger activated, going to stage 1");

        this.main.stageTriggerManager.stageTriggered -= this.OnNextStageTriggered;

        this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Reso_master, 1.0f);

        DOVirtual.Float(this.environmentParticlesMinBrightness, 0.0f, 1.0f, (val) => { this.main.environmentParticles.minBrightness = val; });
    }

    public float Stage_Update()
    {
        base.Stage_Update();

        // Each call moves 10% of the remaining gap. For example, from 0 toward a target of 1 it
        // goes 0.1, 0.19, 0.271. The clamp keeps the value in [0,1] even if targetProgress is
        // outside that range.
        this.introProgress = Mathf.Clamp01(Mathf.Lerp(this.introProgress, this.targetProgress, 0.1f));

        // A full introProgress gives 0.1, which is the value BonoboStage1Controller.Stage_Enter
        // returns, so the state value hands over without a jump.
        return Mathf.Lerp(
            0.0f,                   // 20 (no user interaction) --> (0)         INTRO
            0.1f,
            this.introProgress
        );
    }

    public void Stage_Exit()
    {
        // Removes the handler again so that leaving the stage without the trigger firing also
        // detaches it. Removing a delegate that is not subscribed does nothing in C#.
        this.main.stageTriggerManager.stageTriggered -= this.OnNextStageTriggered;
    }

    public void OnHeavyMessage(string name, float value)
    {
        if (name == "global_tick")
        {
            var tick = (int)value;
        }
    }
}
