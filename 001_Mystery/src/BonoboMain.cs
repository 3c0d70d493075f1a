/*
 * Drives a staged audiovisual piece from float messages sent by a Heavy audio patch. The main
 * patch's callback maps a numeric current_state to one of the per-stage controllers through
 * ChangeState. ChangeState exits and deactivates the old controller, then enters and activates the
 * new one. Other receiver names either update instrument volumes or go on to the active
 * controller. Every frame, Update asks the active controller for a progress value, scrubs the
 * collected Animators to that normalized time, and feeds the patch the angle and distance to the
 * nearest stage trigger. Other components read the shared state through currentState,
 * mainProgress, GetSpeed and SelectOnStage.
 */
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.StateMachine;
using UnityEngine.UI;
using System;

public class BonoboMain : MonoBehaviour
{
    public enum States
    {
        None,
        Intro,
        State1,
        State2,
        State3,
        State4,
        State5,
        Testing
    }

    public enum ControllerMode
    {
        Idle,                   // Play the unnfluenced sequence, user input does nothing
        FXHighlighted,          // Play sequence influenced by user input, but not deviate
        FXLocked,               // Play sequence influenced by user input, but in a way that reduces the steering range a small amount?
        SteeringLocked          // Play sequence influenced by user input, and lock the steering range tight so user steering can only change speed
                                // i.e. yawing left or right is disabled, but up/down moving faster/slower respectively are still activated
    }

    /// <summary>
    /// When false, Update stops playback on every collected Animator instead of scrubbing it; Left
    /// Shift + T toggles it at runtime.
    /// </summary>
    public bool ANIMATOR_ACTIVE = true;
    public bool firstTime = true;
    public float DEBUG_ANIMATION_POSITION;
    /// <summary>
    /// When true, current_state messages from the main patch are still logged but no longer change
    /// state, so stages change only through direct ChangeState calls.
    /// </summary>
    public bool MANUAL_STATE_MODE = false;
    public ControllerMode controllerMode = ControllerMode.Idle;
    public MonoBehaviour controllerFocus = null;

    // States
    StateMachine<States> sm = null;

    [Header("State Control")]
    public States currentState = States.None;
    /// <summary>
    /// Set from the active controller's Stage_Enter and Stage_Update results; used as the
    /// normalized time for every animator and, times ten, as the stage index.
    /// </summary>
    public float mainProgress { get; private set; }

    public Text progressIndicator;
    /// <summary>
    /// Seconds since the last ChangeState, which reports it to analytics and then resets it.
    /// </summary>
    public float timeInStage { get; private set; }

    /// <summary>
    /// Refreshed at the end of Update from the ocean, so GetSpeed calls made earlier in a frame see
    /// the previous frame's value.
    /// </summary>
    public bool cameraIsUnderwater = false;
    /// <summary>
    /// Filled once in Start from animatableElements.
    /// </summary>
    List<Animator> animators = new List<Animator>();

    [Header("Per-stage controllers")]
    public IStageController activeController = null;

    public BonoboIntroController intro = null;
    public BonoboStage1Controller stage1 = null;
    public BonoboStage2Controller stage2 = null;
    public BonoboStage3Controller stage3 = null;
    public BonoboStage4Controller stage4 = null;
    public BonoboStage5Controller stage5 = null;
    public BonoboTestingController testingStage = null;


    [Header("Controllable elements")]
    public BonoboidsGPU boids = null;
    public BonoboidsFormationGenerator boidFormationA = null;
    public BonoboidsFormationGenerator boidFormationB = null;
    public BonoboidsTexture boidTexture;
    public BonoboidsGroupManager boidGroups = null;


    public BonoboTerrain terrain = null;
    public BonoboSands sands = null;
    public BonoboLights lights = null;
    public BonoboSky sky = null;
    public BonoboPoles poles = null;
    public BonoboSteer steering = null;
    public Bonobocean ocean = null;
    public Bonobuoys buoys = null;
    public BonoboUnderwaterLights underwaterLights = null;
    public Transform oceanGroup = null;
    public Transform landGroup = null;
    public BonoboStageTriggerManager stageTriggerManager = null;
    public BonoboTrails trails = null;
    public BonoboInstructions instructions;
    public BonoboSandGreeblesSingleMesh sandGreebles;
    public BonoboSandGreeblesSingleMesh pillarGreebles;
    public BonoboSandGreeblesSingleMesh terrainGreebles;
    public BonoboSandGreeblesSingleMesh seafloorGreebles;

    public BonoboGlowWave glowWave;
    public BonoboEnvironmentParticles environmentParticles;
    public BonoboJellyfishes jellyfish;


    [Header("Heavy")]
    public Hv_outlier_main_AudioLib heavy = null;
    public Hv_outlier_swells_AudioLib heavySwells;
    public Hv_outlier_flock_AudioLib heavyFlock;

    public BonoboInstrumentVolume instrumentLevels = new BonoboInstrumentVolume();

    [Header("Internals")]
    public List<GameObject> animatableElements = new List<GameObject>();

    /// <summary>
    /// Starts at -1 so the first global_tick, even one carrying beat 0, counts as new.
    /// </summary>
    public int lastReceivedBeat = -1;
    public float baseSpeed = 0.1f;
    public float speedMultiplier = 1;
    public const int NUM_GROUPS = 16;

    void Awake()
    {
        
    }

    void Start()
    {
        // Keeps the application updating while it is not focused.
        Application.runInBackground = true;
        
        // Elements without an Animator are skipped, so animators can hold fewer entries than
        // animatableElements.
        for (int i = 0; i < this.animatableElements.Count; i++)
        {
            Animator anim = this.animatableElements[i].GetComponent<Animator>();

            if (anim != null)
            {
                animators.Add(anim);
            }
        }

        // Main-patch floats arrive in onHeavyFloatMessage and swell-patch floats in
        // OnSwellHeavyMessage.
        heavy.RegisterSendHook();
        heavy.FloatReceivedCallback += onHeavyFloatMessage;

        heavySwells.RegisterSendHook();
        heavySwells.FloatReceivedCallback += OnSwellHeavyMessage;

        this.mainProgress = 0;
        this.timeInStage = 0;
    }

    public float GetSpeed()
    {
        // Reduced motion slows the world further: 0.1 * 1 * 0.8 = 0.08 on land, 0.016 underwater.
        if (PlayerPrefs.GetInt ("reducedMotion") == 1)
            return this.baseSpeed * this.speedMultiplier * 0.8f * (this.cameraIsUnderwater ? 0.2f : 1.0f);
        else
            return this.baseSpeed * this.speedMultiplier * (this.cameraIsUnderwater ? 0.2f : 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        // Progress is read from the controller before the animators are scrubbed, so they show
        // this frame's value.
        if (activeController != null)
        {
            this.mainProgress = activeController.Stage_Update();
        }

        if (Input.GetKey (KeyCode.LeftShift) && Input.GetKeyDown (KeyCode.T))
        {
            ANIMATOR_ACTIVE = !ANIMATOR_ACTIVE;
            Debug.Log ("animator active = " + ANIMATOR_ACTIVE);
        }

        // Play with normalizedTime set to mainProgress jumps the "main" state on layer 0 to that
        // point, so animation follows the controller's progress rather than clock time; e.g.
        // progress 0.25 shows the clip a quarter of the way through. Inactive objects are skipped.
        for (int i = 0; i < animators.Count; i++)
        {
            if (ANIMATOR_ACTIVE) 
            {
                if (animators[i].gameObject.active)
                {
                    animators [i].Play("main", 0, mainProgress);
                }
            } 
            else 
            {
                // Stopping playback leaves each animator where the last scrub put it.
                animators [i].StopPlayback();
            }
        }

        // For debugging, look at this state in the inspecor
        this.DEBUG_ANIMATION_POSITION = mainProgress;
     
        // progressIndicator and stageTriggerManager must be assigned, or Update throws from here
        // on.
        this.progressIndicator.text = "progress : " + mainProgress + "\n state : " + currentState.ToString() + "\n beat : " + lastReceivedBeat;
    
        Vector3 nearestTrigger = stageTriggerManager.GetPositionOfNearestTrigger();
        // Both angles lie in the XZ plane via Atan2(z, x), and the trigger position is taken as a
        // direction from the world origin. Each Atan2 lies in (-π, π], so the difference in
        // degrees falls in (-360, 360); adding 450 keeps it positive before % 360, giving [0,
        // 360). Example: a trigger along the look direction gives 0 + 450 = 450, and 450 % 360 =
        // 90.
        float angleToClosestTrigger = Mathf.Atan2 (nearestTrigger.z, nearestTrigger.x);
        float angleToLookDirection = Mathf.Atan2 (Camera.main.transform.forward.z, Camera.main.transform.forward.x);
        float angleBetweenLookAndTrigger = ((angleToClosestTrigger - angleToLookDirection) * Mathf.Rad2Deg + 450f) % 360f;
        this.heavy.SetFloatParameter (Hv_outlier_main_AudioLib.Parameter.Vl8_scene_swells_theta_relative_to_look, angleBetweenLookAndTrigger);
        this.heavy.SetFloatParameter (Hv_outlier_main_AudioLib.Parameter.Pap_distanceToTrigger_0, stageTriggerManager.GetDistanceToNearestTrigger());

        this.timeInStage += Time.deltaTime;
        this.cameraIsUnderwater = this.ocean.CameraIsUnderwater();
    }

    // Heavy Sent us a message!
    void onHeavyFloatMessage(Hv_outlier_main_AudioLib.FloatMessage message) 
    {
        string name = message.receiverName;
        float val = message.value;

        // Each message, whatever its name, reaches the stage trigger manager before any other
        // handling.
        this.stageTriggerManager.OnHeavyMessage(name, val);

        if (name == "current_state")
        {
            DebugGraph.Log("current_state", val);

            // If we are playing the no manager mode, ignore Heavy state changes
            if (this.MANUAL_STATE_MODE)
            {
                return;
            }

            // Values 0 to 5 map to Intro through State5; any other value is ignored.
            switch ((int)val)
            {
                case 0:
                    // The equality checks avoid re-entering the current stage, which would exit
                    // and re-enter its controller and reset timeInStage.
                    if (currentState != States.Intro)
                        ChangeState(States.Intro);
                    break;

                case 1:
                    if (currentState != States.State1)
                        ChangeState(States.State1);
                    break;

                case 2:
                    if (currentState != States.State2)
                        ChangeState(States.State2);
                    break;

                case 3:
                    if (currentState != States.State3)
                        ChangeState(States.State3);
                    break;

                case 4:
                    if (currentState != States.State4)
                        ChangeState(States.State4);
                    break;

                case 5:
                    if (currentState != States.State5)
                        ChangeState(States.State5);
                    break;
            }
        }
        else if (name == "global_tick")
        {
            // Repeated ticks carrying the same beat are dropped, so the controller sees each new
            // beat number once.
            if ((int)val != lastReceivedBeat)
            {
                this.lastReceivedBeat = (int)val;

                if (this.activeController != null)
                {
                    this.activeController.OnHeavyMessage(name, val);
                }
            }
        }
        else if (name == "hv_bass_vol")
        {
            // Volume values are only stored for other components to read and are not forwarded to
            // the controller.
            this.instrumentLevels.bass = val;
        }
        else if (name == "hv_jupiter_vol")
        {
            this.instrumentLevels.jupiter = val;
        }
        else if (name == "hv_thumb_piano_vol")
        {
            this.instrumentLevels.piano = val;
        }
        else if (name == "hv_bells_vol")
        {
            this.instrumentLevels.bells = val;
        }
        else if (name == "hv_drums_vol")
        {
            this.instrumentLevels.drums = val;
        }
        else if (name == "hv_oberheim_vol")
        {
            this.instrumentLevels.oberheim = val;
        }
        else if (name == "hv_end_harps_vol")
        {
            this.instrumentLevels.harps = val;
        }

        // Pass Heavy messages onward to the controller deciding structure
        else if (this.activeController != null)
        {
            // Only names not matched above reach the controller here; current_state and the volume
            // names never do, and global_tick goes through its own branch.
            this.activeController.OnHeavyMessage(name, val);
        }
    }

    void OnSwellHeavyMessage (Hv_outlier_swells_AudioLib.FloatMessage message)
    {
        if (message.receiverName == "swell_hit_0")
        {
            // The swell value is divided by 1000 before reaching the poles, e.g. 500 becomes 0.5;
            // other receiver names from this patch are ignored.
            this.poles.OnSwell (message.value / 1000f);
        }
    }

    /// <summary>
    /// Order matters: the old controller is exited and deactivated first, then the new one is
    /// picked and entered, and its Stage_Enter result replaces mainProgress at once.
    /// </summary>
    public void ChangeState(States newState)
    {
        // Exit the current state
        if (activeController != null)
        {
            this.activeController.Stage_Exit();
            this.activeController.SetActiveStageController (false);
        }

        // A stage whose controller field is null leaves activeController null, so Update and
        // message forwarding skip the controller until the next change.
        switch (newState)
        {
            case States.Intro:
                activeController = intro;
                break;

            case States.State1:
                activeController = stage1;
                break;

            case States.State2:
                activeController = stage2;
                break;

            case States.State3:
                activeController = stage3;
                break;

            case States.State4:
                activeController = stage4;
                break;

            case States.State5:
                activeController = stage5;
                break;

            case States.Testing:
                activeController = testingStage;
                break;
        }

        // Let the new controller make us match their version of the current progress
        if (activeController != null)
        {
            this.mainProgress = activeController.Stage_Enter();
            this.activeController.SetActiveStageController (true);
        }

        // Logged before currentState and timeInStage change, so the event names the stage being
        // left and the time spent in it.
        HorizonsAnalytics.Ev ("outlierTimeInState" + currentState.ToString(), timeInStage.ToString());

        underwaterLights.UpdateStageColours();
        this.timeInStage = 0;
        currentState = newState;
        HorizonsAnalytics.Ev("outlierState", newState.ToString());
    }

    /// <summary>
    /// If starting the fade throws, the menu scene is loaded directly, without the fade.
    /// </summary>
    public void ExitToMenu()
    {
        try
        {
          ScreenFader.FadeOut(() => { Main.LoadScene(SceneID.Menu); } );
        }
        catch (Exception)
        {
          Main.LoadScene(SceneID.Menu);
        }
    }

    /// <summary>
    /// Snaps to b once it is within 1% of a, so repeated per-frame calls settle exactly on b; e.g.
    /// a = 100, b = 99.5 returns 99.5 because 0.5 &lt; 1. With a at or below zero the threshold is
    /// not positive, so it always lerps.
    /// </summary>
    public static float Lerpy(float a, float b, float t)
    {
        if (Mathf.Abs (a - b) < a * 0.01f)
        {
            return b;
        }

        return Mathf.Lerp (a, b, t);
    }

    /// <summary>
    /// Testing and None fall through to value0.
    /// </summary>
    public float SelectOnStage(float value0, float value1, float value2, float value3, float value4, float value5)
    {
        if (this.currentState == States.Intro) return value0;
        if (this.currentState == States.State1) return value1;
        if (this.currentState == States.State2) return value2;    
        if (this.currentState == States.State3) return value3;
        if (this.currentState == States.State4) return value4;
        if (this.currentState == States.State5) return value5;

        return value0;
    }

    /// <summary>
    /// Ten stages per unit of progress: 0.25 gives floor(2.5) = 2, and 0.599 gives 5.
    /// </summary>
    public int GetStageIndex()
    {
        return Mathf.FloorToInt (this.mainProgress * 10);
    }

    /// <summary>
    /// Index 0 clamps to itself, so the intro's previous controller is the intro. Array order
    /// matches the stage index: intro at 0 through stage5 at 5.
    /// </summary>
    public StageController GetPreviousStageController()
    {
        int index = GetStageIndex();
        int previousStageIndex = Mathf.Max (index - 1, 0);

        StageController[] controllers = new StageController[]
        {
            this.intro,
            this.stage1,
            this.stage2,
            this.stage3,
            this.stage4,
            this.stage5,
        };

        return controllers [previousStageIndex];
    }

    /// <summary>
    /// Uses the same six-entry order, so it expects mainProgress below 0.6 for the index to fall
    /// within the array.
    /// </summary>
    public StageController GetCurrentStageController()
    {
        int index = GetStageIndex();

        StageController[] controllers = new StageController[]
        {
            this.intro,
            this.stage1,
            this.stage2,
            this.stage3,
            this.stage4,
            this.stage5,
        };

        return controllers [index];
    }
}
