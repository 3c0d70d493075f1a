/*
 * Starts the scene once the Heavy audio samples have loaded, or after half a second in manual
 * mode. In normal mode it connects Heavy events to the visuals, the controls and the tutorial, and
 * connects control events back to Heavy. The effect-toggle event always goes to the visuals. Stage
 * changes, from Heavy or from the manual launch stage, choose a settings entry and pass it to the
 * visuals, the controls, the tutorial and analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CarMain : MonoBehaviour
{
    [Header("This contains everything to be switched on after Heavy samples load")]
    public GameObject sceneContainer;
    public CarEffectTutorial tutorial;

    [Space(10f)] public List<CarStageSettings> stageSettings;
    CarStageSettings currentStageSettings;

    [Space(10f)] public HeavyCarInterface hvy;
    public CarUserInput ctrl;
    public CarVisualController visuals;

    [Space(10f)]
    [Header("ManualMode")]
    public bool manualMode = false;
    public List<GameObject> ManualDeactivateList;
    public int manualLaunchStage = 0;
    public bool gotoStage0, gotoStage1, gotoStage2, gotoStage3, gotoStage4, gotoStage5, gotoStage6;

    [Range(-1, 1)]
    public float manualOrientX = 0;
    [Range(-1, 1)]
    public float manualOrientY = 0;
    [Range(-1, 1)]
    public float manualOrientZ = 0;


    [Header("Auto Advance")]
    public bool autoAdvance;
    public float advanceInterval;
    public float advanceIndex;
    float advanceCounter = 0;

    void Start()
    {
        if (!manualMode)
        {
            // Covers both orders: if loading already finished, the handler runs now; otherwise it
            // waits for the load event.
            if (hvy.loadComplete)
            {
                HeavyAudioLoadComplete();
            }
            else
            {
                hvy.OnAudioLoaded += HeavyAudioLoadComplete;
            }
        }
        else
        {
            // Calls the load handler by name after 0.5 s without waiting for Heavy.
            Invoke("HeavyAudioLoadComplete", 0.5f);
        }

        
    }

    void HeavyAudioLoadComplete()
    {
        sceneContainer.SetActive(true);
        tutorial.StartTutorial();

        // Heavy and orientation wiring happens only outside manual mode; the effect-toggle link
        // below is made in both modes.
        if (!manualMode)
        {
            hvy.state += OnStateChange;
            hvy.drum_play += visuals.onDrumPlay;
            hvy.vox_play += visuals.onVoxPlay;
            hvy.organ_lop_actual += visuals.OnOrganFilterChange;

            hvy.build_progress += ctrl.OnBuildProgress;
            hvy.build_progress += visuals.OnBuildProgress;
            hvy.build_progress += tutorial.OnHeavyBuildProgress;

            ctrl.fxChange += hvy.OnFxChange;

            ctrl.orientation += visuals.OnControlOrientation;
            ctrl.orientation += hvy.OnOrientation;
        }

        ctrl.fxChange += visuals.OnFxChange;

        if(manualMode)
        {
            foreach (var go in ManualDeactivateList)
            {
                go.SetActive(false);
            }
            OnStateChange(manualLaunchStage);
        }
    }

    void OnStateChange(float newState)
    {
        // The float state is floored to a stage index, so 2.7 picks stageSettings[2]; it must be a
        // valid index into the list.
        int floored = Mathf.FloorToInt(newState);
        currentStageSettings = stageSettings[floored];
        // Writes the index onto the chosen settings entry before it is handed on.
        currentStageSettings.stageNumber = floored;
        Debug.Log("********** STATE CHANGED TO " + floored + " ***************");
        
        
        visuals.SetState(currentStageSettings);
        // The controls are optional here, and an empty completion callback is passed.
        if(ctrl != null)
            ctrl.SetState(currentStageSettings, () => { });

        tutorial.OnHeavyStateChange(floored);
        HorizonsAnalytics.Ev("carStage", floored.ToString());
    }

    public static float TEMPO = 116f;


    // Update is called once per frame
    void Update()
    {

    }


}
