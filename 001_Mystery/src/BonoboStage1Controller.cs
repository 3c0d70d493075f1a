/*
 * Runs stage 1. On entry it disarms the stage trigger, silences the main amplitude and swell wash,
 * captures boid group 0 as the only active group and levitates the sand greebles. Each update maps
 * the player's normalised height to the Build_2 parameter and to a state value of 0.1–0.2. It also
 * pans sound by where the attractor lies relative to the camera's view and turns a controller
 * twist, made while touching, into audio and attractor-scale changes. Messages from the audio
 * patch pulse lights, trigger glow waves, morph the sands and re-arm the stage trigger.
 * OnNextStageTriggered stops height tracking and pins the target at 0.9.
 */
using UnityEngine;

public class BonoboStage1Controller : StageController, IStageController
{
    public float thumb_piano_target;

    private float startingTwistPos;
    /// <summary>
    /// True while no touch is held: the next TouchDown records the twist reference angle, and the
    /// next TouchUp ends the gesture.
    /// </summary>
    private bool listeningForStartingPos = true;

    public float baseState = 0.1f;
    public int glowWaveTriggerInterval = 16;
    public float effectTwistScale = 0.001f;

    public void Start()
    {
        this.trackHeight = true;
    }

    public float Stage_Enter()
    {
        this.main.sands.y = 0.0f;
        this.main.sands.maxZ = 9999.0f;
        this.main.ocean.minZ = 9999.0f;
        this.main.terrain.maxZ = -9999.0f;

        Stage_Enter(true);

        // Stays disarmed until the patch reports "1-bass_vol" at 1 in OnHeavyMessage.
        this.main.stageTriggerManager.armed = false;

        this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Amplitude, 0.0f);
        this.main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Fxwash1_amount, 0.0f);

        this.main.boidGroups.groups[0].SetCaptured();
        this.main.boidGroups.numGroupsActive = 1;

        this.main.lights.attractorModePoleDimAmount = 0.99f;

        this.main.environmentParticles.monitoringHeavyMessages = true;

        this.main.sandGreebles.SetLevitation(true);
        this.main.sandGreebles.PrepopulateGreebles();

        // 0.1 is where the intro's state value ends, and the low end of this stage's Lerp range.
        return 0.1f; // fixed mode interactive (just animations) (1) --> 2
    }

    public override void OnNextStageTriggered()
    {
        Debug.Log("Stage1 trigger activated, going to stage 2");

        this.main.stageTriggerManager.stageTriggered -= this.OnNextStageTriggered;

        this.main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_2);

        this.trackHeight = false;
        // With tracking off, Stage_Update eases Build_2 toward 0.9 and returns Lerp(0.1, 0.2, 0.9)
        // = 0.19.
        this.thumb_piano_target = 0.9f;
    }

    public float Stage_Update()
    {
        if (trackHeight)
        {
            thumb_piano_target = main.steering.normalisedHeight;
        }


        // Reads back the current Build_2 and moves 5% toward the target each frame. For example,
        // 0.2 toward 0.9 gives 0.235.
        var thumb_piano_smoothed = Mathf.Lerp(main.heavy.build_2, thumb_piano_target, 0.05f);

        DebugGraph.Log("thumb_piano_target", thumb_piano_target);

        this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Build_2, thumb_piano_smoothed);

        // Mathf.Lerp clamps t, and the Min caps it at 0.9, so the result stays in 0.1–0.19. A
        // target of 0.5 gives 0.15.
        var stateValue = Mathf.Lerp(0.1f, 0.2f, Mathf.Min(thumb_piano_target, 0.9f));

        // map to y rotation
        var angleBetweenAttractorAndPlayer = Mathf.Atan2(this.main.boidGroups.attractorPosition.z, this.main.boidGroups.attractorPosition.x);
        var lookingAngleofPlayerRad = Mathf.Atan2(Camera.main.transform.forward.z, Camera.main.transform.forward.x);
        // The Atan2 difference lies within ±360°, so adding 450 keeps it positive before the
        // modulo, giving 0–360. An attractor straight ahead gives 90, and a difference of -90°
        // gives 0.
        var angleBetweenAttractorAndPlayerNormalized = ((angleBetweenAttractorAndPlayer - lookingAngleofPlayerRad) * Mathf.Rad2Deg + 450.0f) % 360;

        var distanceBetweenAttractorAndPlayer = Vector3.Distance(Camera.main.transform.position, this.main.boidGroups.attractorPosition);

        if (GvrController.TouchDown && this.listeningForStartingPos)
        {
            // Stores the controller's roll at touch start as the zero point for the twist.
            startingTwistPos = GvrController.Orientation.eulerAngles.z;
            this.listeningForStartingPos = false;
        }

        if (GvrController.TouchUp && !this.listeningForStartingPos)
        {
            // Resetting to 0 makes later twists measure against absolute roll until the next touch
            // sets a new reference.
            startingTwistPos = 0;
            this.main.heavy.SendEvent(Hv_outlier_main_AudioLib.Event.Twist_release);
            this.listeningForStartingPos = true;
        }


        var actionAmount = StageController.GetStateSwitchValue(startingTwistPos, GvrController.Orientation.eulerAngles.z, effectTwistScale);
        var isIdle = 1.0f - actionAmount;

        // Abs makes the gradient lookup ignore the twist's sign.
        this.main.boidGroups.attractorLightColor = attractorColorGradient.Evaluate(Mathf.Abs(actionAmount));

        if (this.main.boidGroups.attractorEnabled)
        {
            this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Twist_amount, actionAmount * 0.9f);

            this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Amplitude, isIdle);
            this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_0_speed, 5.0f);
            this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_0_pan, 0.3f);
            // Eases 5% per frame toward max(2 × action, 0.45). An action of 0 aims at 0.45 and an
            // action of 0.5 aims at 1.
            this.main.boids.sourceTransformB.transform.localScale = Vector3.Lerp(this.main.boids.sourceTransformB.transform.localScale, Vector3.one * Mathf.Max(actionAmount * 2.0f, 0.45f), 0.05f);
            // An idle attractor spins about the up and right axes at 2 each, and a full twist
            // stops the spin.
            this.main.boids.sourceTransformB.rotationSpeed = Vector3.up * isIdle * 2.0f + Vector3.right * isIdle * 2.0f;
        }
        else
        {
            this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Amplitude, 0.0f);

            this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Twist_amount, 0.0f);
            this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_0_speed, 1.0f);
            this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_0_pan, 0.0f);
            // With the attractor off, the source eases back to unit scale and stops rotating.
            this.main.boids.sourceTransformB.transform.localScale = Vector3.Lerp(this.main.boids.sourceTransformB.transform.localScale, Vector3.one, 0.05f);
            this.main.boids.sourceTransformB.rotationSpeed = Vector3.zero;
        }

        this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Pan_2, angleBetweenAttractorAndPlayerNormalized);

        // Distance divided by 30 sets the flock speed scale, so 15 units gives 0.5.
        this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_speed_scale, distanceBetweenAttractorAndPlayer / 30.0f);
        this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Pan2, angleBetweenAttractorAndPlayerNormalized);
        this.main.heavyFlock.SetFloatParameter(Hv_outlier_flock_AudioLib.Parameter.Boid_speed_scale, distanceBetweenAttractorAndPlayer / 30.0f);

        return stateValue;
    }

    public void Stage_Exit()
    {
        this.main.stageTriggerManager.stageTriggered -= this.OnNextStageTriggered;
        this.main.heavy.SetFloatParameter(Hv_outlier_main_AudioLib.Parameter.Amplitude, 0.0f);
        this.main.heavySwells.SetFloatParameter(Hv_outlier_swells_AudioLib.Parameter.Fxwash1_amount, 0.0f);
        // Clearing firstTime after stage 1 is one of the exit steps the stage leaves on main.
        this.main.firstTime = false;

        this.main.sandGreebles.SetLevitation(false);
        // Update leaves the scale eased, so exit restores it directly.
        this.main.boids.sourceTransformB.transform.localScale = Vector3.one;
    }

    public void OnHeavyMessage(string type, float value)
    {
        if (type.StartsWith("chord_"))
        {
            if (value == 3.0f)
            {
                // main triad, reset object ball
                this.main.poles.PulseAllLights();
            }
        }

        else if (type.StartsWith("chordglitch_"))
        {
            this.main.poles.PulseAllLights();
        }

        else if (type == "global_tick")
        {
            var tick = (int)value;

            // Fires when the tick is a multiple of glowWaveTriggerInterval, for example ticks 0,
            // 16, 32 with the default 16. An interval of 0 would throw on the modulo.
            if (tick % glowWaveTriggerInterval == 0)
            {
                this.main.glowWave.TriggerWave();
            }
        }

        else if (type == "1-bass_vol")
        {
            if (value == 1.0)
            {
                Debug.Log("Bass in - arming portals = " + value);
                // Lets the stage trigger fire once the bass has fully entered, which allows the
                // move to stage 2.
                this.main.stageTriggerManager.armed = true;
            }
        }

        else if (type == "bass_note")
        {
            // Only these four note values morph the sands and boost the horizon; other notes are
            // ignored.
            if (value == 33.0 || value == 36.0 || value == 40.0 || value == 38.0)
            {
                this.main.sands.MorphImpulse();
                this.main.lights.BoostHorizon();
            }
        }
    }
}
