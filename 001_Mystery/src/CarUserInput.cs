/*
 * Turns controller touchpad input into effect on/off events: the pad is split into numEffects
 * angular segments around a center build button, and each frame the touch is converted to polar
 * coordinates and tested against every segment. Per-slot state lives in the parallel lists
 * fxState, fxTypes, fxLabels and hotspots, which SetState rebuilds from stage settings with one
 * extra trailing slot at index numEffects for the build button. A change in a slot's state is sent
 * through fxChange and mirrored in segment and button colors on ui, while UpdateUI pulses the
 * build progress ring and places the thumb marker. When the controller is connected, its
 * orientation and acceleration are also rescaled and sent through orientation and acceleration.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using System;

public class CarUserInput : MonoBehaviour
{
    [System.Serializable]
    public enum EffectState { Off, Highlighted, Active };

    public CarStageSettings currentStageSettings;

    public GameObject source;
    public GameObject controller;
    public GameObject label;
    public RectTransform uiContainer;
    public TextMeshPro textLabel;

    //UI
    public CarUI ui;
    public CarUIThumb thumb;
    public Vector3 offset;
    public AnimationCurve buildProgressCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    //public events delegates
    public Action<CarInputEffect, bool> fxChange;
    public Action<Vector3> orientation;
    public Action<Vector3> acceleration;
    /// <summary>
    /// Starts at Idle, the enum default; only Idle and EffectsOpen are handled in Update.
    /// </summary>
    private CarControllerState state;

    //internal vars
    [Range(1, 4)] public int numEffects = 1;
    [Range(0f, 10f)] public float radius = 0.4f;
    [Range(0f, 180f)] public float tilt = 20f;
    [Range(0.001f, 2f)] public float defaultMarkerScale = 0.1f;
    [Range(0.001f, 2f)] public float highlightMarkerScale = 0.1f;
    public bool firstRun = true;
    /// <summary>
    /// After SetState these lists hold numEffects + 1 entries, the last one being the build button.
    /// </summary>
    public List<EffectState> fxState = new List<EffectState>();
    public List<CarInputEffect> fxTypes = new List<CarInputEffect>();
    public List<string> fxLabels = new List<string>();
    public List<string> effectLabelLibrary;

    /// <summary>
    /// Indexed by effect count: orientations[numEffects] is a rotation offset in degrees applied
    /// both to the segment layout and to touch angles.
    /// </summary>
    public List<float> orientations = new List<float>();
    public List<Vector2> hotspots = new List<Vector2>();

    public float markerHighlightSpeed = 15f;
    public float markerSelectSpeed = 25f;
    public Color markerDefaultColor = Color.white;
    public Color markerHighlightColor = Color.white;
    public Color markerActiveColor = Color.red;
    public Color thumbDefaultColor = Color.red;

    //debug
    public Vector2 debugTouchPosition;
    public bool manualOpen;
    public bool manualSetStage;
    [Range(-1f, 1f)] public float pitch;
    [Range(-1f, 1f)] public float roll;
    [Range(-1f, 1f)] public float yaw;
    [Range(-1f, 1f)] public float accelX;
    [Range(-1f, 1f)] public float accelY;
    [Range(-1f, 1f)] public float accelZ;
    /// <summary>
    /// Curve-mapped value from OnBuildProgress; 1 means the build is full.
    /// </summary>
    private float buildProgress = 0f;
    /// <summary>
    /// Running time in seconds that drives the sine pulses of the markers, the button and the ring.
    /// </summary>
    private float markerOpacityIndex = 0f;
    private enum CarControllerState { Idle, EffectsOpen, Transition = 3 }


    // Use this for initialization
    void Start ()
    {
        Controller.HideControllerModel();

        fxChange += OnFxChange;
        SetState(currentStageSettings, () =>
        {
        });

        
    }

    void Update ()
    {
        debugTouchPosition = Controller.PadXY;
        if (manualSetStage)
        {
            manualSetStage = false;
            SetState(currentStageSettings, () =>
            {
            });
        }

        // Copying the controller's pose each frame keeps the pad UI attached to it at the given
        // offset.
        transform.position = controller.transform.position + offset;
        transform.rotation = controller.transform.rotation;

        // UpdateUI runs here and again further down; since each call lerps ui.progress halfway
        // toward buildProgress, one frame closes 75% of the gap, e.g. from 0 toward 1 it reaches
        // 0.75.
        UpdateUI();

        //move marker opacity time forward
        markerOpacityIndex += Time.deltaTime;

        //state handling
        switch (state)
        {
            case CarControllerState.Idle:
                textLabel.SetText(string.Empty);
                if (GvrController.IsTouching)
                {
                    state = CarControllerState.EffectsOpen; 
                }
                break;

            case CarControllerState.EffectsOpen:
                if (GvrController.TouchUp)
                {
                    // Lifting the thumb switches every slot off and sends false for each, the
                    // build button included, even for slots that were already off.
                    for (int i = 0; i < numEffects; i++)
                    {
                        fxState[i] = EffectState.Off;
                        fxChange.Dispatch(fxTypes[i], false);
                    }
                    fxState[numEffects] = EffectState.Off;
                    fxChange.Dispatch(CarInputEffect.build_on, false);
                    SetMarkerState(numEffects, EffectState.Off, CarInputEffect.build_on);
                    state = CarControllerState.Idle;
                }
                else
                {
                    textLabel.SetText(string.Empty);
                    Vector2 polarTouch = CartesianToPolar(Controller.PadUnitCircle);
                    DebugGraph.MultiLog("polarTouch angle", Color.red, polarTouch.x);

                    // Half a segment: segments are 2π/numEffects wide, so with 4 effects a touch
                    // within 45 degrees on either side of a hotspot center counts as on it.
                    float fxAngleWidth = Mathf.PI / numEffects;


                    for (int i = 0; i < numEffects; i++)
                    {
                        CheckEffectHotspot(i, hotspots[i], fxTypes[i], polarTouch, fxAngleWidth);
                    }

                    // The build button is checked as slot numEffects with a zero hotspot; only the
                    // touch radius matters for it.
                    CheckEffectHotspot(numEffects, Vector2.zero, CarInputEffect.build_on, polarTouch, fxAngleWidth);

                }
                break;
        }

        // Instant per-frame colors pulse highlighted and active segments; only segment slots are
        // updated here, not the build button.
        for (int i = 0; i < numEffects; i++)
        {
            UpdateMarker(i, fxState[i]);
        }

        UpdateUI();

        //Get Debug data from controller
        if (GvrController.State == GvrConnectionState.Connected)
        {
            //On a scale of -1 - 1
            Vector3 gEuler = GvrController.Orientation.eulerAngles;
            // Euler angles in [0, 360) map to signed values: below 180 degrees gives 0 to -1,
            // above gives 1 down to 0. With x = 90, pitch is -0.5 doubled to -1, and with x = 270
            // it is 1; roll and yaw skip the doubling, so z = 90 gives roll -0.5.
            pitch = (gEuler.x < 180f ? gEuler.x / -180f : ((1f - (gEuler.x - 180f) / 180f))) * 2f;
            roll = (gEuler.z < 180f ? gEuler.z / -180f : ((1f - (gEuler.z - 180f) / 180f)));
            yaw = (gEuler.y < 180f ? gEuler.y / -180f : ((1f - (gEuler.y - 180f) / 180f))); 

            accelX = GvrController.Accel.x;
            accelY = GvrController.Accel.y;
            accelZ = GvrController.Accel.z;

            orientation.Dispatch(new Vector3(pitch, roll, yaw));
            acceleration.Dispatch(new Vector3(accelX, accelY, accelZ));
        }
        
    }

    void CheckEffectHotspot(int i, Vector2 hotspot, CarInputEffect type, Vector2 polarTouch, float fxAngleWidth)
    {
        // An active slot stays active when the touch leaves its range; it drops back only when the
        // touch is in range without the click button, or on touch up in Update.
        EffectState newState = fxState[i] == EffectState.Active ? EffectState.Active : EffectState.Off;

        bool touchInRange = false;

        if (type == CarInputEffect.build_on)
        {
            // The center circle of radius 0.3 belongs to the build button and the ring outside it
            // to the segments, so a touch can match only one kind.
            touchInRange = polarTouch.y < 0.3f;
        }
        else if (polarTouch.y > 0.3f)
        {
            // Removing the layout rotation puts touch angles in the same frame as hotspot angles;
            // AngleDiff wraps the gap, so a touch at 6.2 rad and a hotspot at 0.1 rad differ by
            // about 0.18 rad, not 6.1.
            float angleDiff = Mathf.Abs(AngleDiff(polarTouch.x - (orientations[numEffects] * Mathf.Deg2Rad), hotspot.x));

            DebugGraph.MultiLog(new Color((float)i / numEffects, (float)i / numEffects, (float)i / numEffects), angleDiff);
            
            touchInRange = angleDiff < fxAngleWidth;                

        }

        if (touchInRange)
        {
            //check that polarTouch angle and radius is in the marker's sphere of influence
            //if so, highlight, if button is pressed, activate
            newState = EffectState.Highlighted;
            if (GvrController.ClickButton)
            {
                newState = EffectState.Active;

            }

            // Once the build is nearly full, the center label asks for release instead of showing
            // the build label.
            if (type == CarInputEffect.build_on && buildProgress > 0.99f)
            {
                textLabel.SetText("Release");
            }
            else
            {
                textLabel.SetText(fxLabels[i]);
            }
        }

        //if our effect state has changed, dispatch to the game and call the state-change method
        if (newState != fxState[i])
        {
            // Only transitions dispatch: becoming Active sends true, going from Active to
            // Highlighted sends false, and any move to Off sends false.
            switch (newState)
            {
                case EffectState.Off:
                    fxChange.Dispatch(type, false);

                    break;
                case EffectState.Highlighted:
                    if (fxState[i] == EffectState.Active)
                    {
                        fxChange.Dispatch(type, false);
                    }

                    break;
                case EffectState.Active:
                    fxChange.Dispatch(type, true);

                    break;
            }

            SetMarkerState(i, newState, type);
        }

        //update internal state
        fxState[i] = newState;
    }

    /// <summary>
    /// Rebuilds every per-slot list for a stage, then calls callback. Build progress resets; a drop
    /// in stageNumber clears firstRun, and from then on every stage uses the fixed four effects
    /// instead of its own list.
    /// </summary>
    public void SetState(CarStageSettings newSettings, Action callback)
    {
        buildProgress = 0f;

        if (currentStageSettings != newSettings)
        {
            HideProgressRing();
        }

        if (currentStageSettings.stageNumber > newSettings.stageNumber)
        {
            firstRun = false;
        }

        // The effect list edits below act on the instantiated object rather than on newSettings.
        currentStageSettings = Instantiate(newSettings);

        fxTypes.Clear();
        fxLabels.Clear();

        if (!firstRun)
        {
            currentStageSettings.effects.Clear();
            currentStageSettings.effects.Add(CarInputEffect.drum_break_on);
            currentStageSettings.effects.Add(CarInputEffect.glitcher_on);
            currentStageSettings.effects.Add(CarInputEffect.delay_on);
            currentStageSettings.effects.Add(CarInputEffect.solo_synth_on);
        }

        numEffects = currentStageSettings.effects.Count;

        for (int i = 0; i < numEffects; i++)
        {
            CarInputEffect type = currentStageSettings.effects[i];

            fxTypes.Add(type);
            // effectLabelLibrary is indexed by the effect's enum value, and its entry 0 is the
            // build button label.
            fxLabels.Add(effectLabelLibrary[(int)type]);
        }



        //set up the layout of markers for UI and interaction
        float segmentAngleWidth = (numEffects > 0) ? (2f * Mathf.PI) / numEffects : 0f;
        // Markers sit at segment centers: with 4 effects the width is π/2 and the hotspots fall at
        // π/4, 3π/4, 5π/4 and 7π/4.
        float currentMarkerAngle = segmentAngleWidth / 2f;

        ui.SetSegmentCount(numEffects, Mathf.Deg2Rad * orientations[numEffects]);

        hotspots.Clear();
        fxState.Clear();

        for (int i = 0; i < numEffects; i++)
        {
            hotspots.Add(new Vector2(currentMarkerAngle, radius));
            fxState.Add(EffectState.Off);

            SetMarkerState(i, EffectState.Off, fxTypes[i]);

            currentMarkerAngle += segmentAngleWidth;
        }

        // Appended after the loop so that index numEffects refers to the build button in every
        // list.
        hotspots.Add(new Vector2(0f, 0f));
        fxState.Add(EffectState.Off);
        fxTypes.Add(CarInputEffect.build_on);
        fxLabels.Add(effectLabelLibrary[0]);
        SetMarkerState(numEffects, EffectState.Off, CarInputEffect.build_on);

        if (callback != null)
        {
            callback.Dispatch();
        }
    }
	
    /// <summary>
    /// Tweens a segment's color, or sets the center button color when type is build_on; an index
    /// above ui.segmentCount is logged and skipped.
    /// </summary>
    private void SetMarkerState(int index, EffectState newState, CarInputEffect type)
    {
        if (type != CarInputEffect.build_on)
        {
            if (ui.segmentCount < index)
            {
                Debug.LogWarning("ERROR : tried to access an out-of-range marker");
                return;
            }
            switch (newState)
            {
                case EffectState.Off:
                    ui.SetSegmentColor(index, markerDefaultColor, 0.25f);
                    break;
                case EffectState.Highlighted:
                    ui.SetSegmentColor(index, markerHighlightColor, 0.25f);
                    break;
                case EffectState.Active:
                    ui.SetSegmentColor(index, markerActiveColor, 0.25f);
                    break;
            }
        }
        else  //its the "build meter"
        {
            switch (newState)
            {
                case EffectState.Off:
                    ui.button.color = markerDefaultColor;
                    break;
                case EffectState.Highlighted:
                    ui.button.color = markerHighlightColor;
                    break;
                case EffectState.Active:
                    // A full build shows the default color even while held, while the label reads
                    // Release.
                    if (buildProgress < 1f)
                    {
                        ui.button.color = markerActiveColor;
                    }
                    else
                    {
                        ui.button.color = markerDefaultColor;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Highlighted alpha is 0.8·(1 + sin(t·15))/2, swinging between 0 and 0.8 about every 0.42 s at
    /// the default speed; Active alpha swings between 0 and 1 about every 0.25 s at speed 25.
    /// </summary>
    private void UpdateMarker(int index, EffectState s)
    {
        float opacity = 0f;
        Color c = markerHighlightColor;

        switch (s)
        {
            case EffectState.Highlighted:
                opacity = 0.8f * (1f + Mathf.Sin(markerOpacityIndex * markerHighlightSpeed)) / 2f;
                c.a = opacity;
                ui.SetSegmentColorInstant(index, c);
                break;
            case EffectState.Active:
                c = markerActiveColor;
                opacity = (1f + Mathf.Sin(markerOpacityIndex * markerSelectSpeed)) / 2f;
                c.a = opacity;
                ui.SetSegmentColorInstant(index, c);
                break;
            case EffectState.Off:
                ui.SetSegmentColorInstant(index, markerDefaultColor);
                break;
        }        
    }

    public void OnFxChange(CarInputEffect type, bool value)
    {
        switch (type)
        {
            // This object listens to its own fxChange, so build_on events show or hide the
            // progress ring.
            case CarInputEffect.build_on:
                if (value)
                {
                    ShowProgressRing();
                }
                else
                {
                    HideProgressRing();
                }
                break;
        }
    }

    public void OnBuildProgress(float value)
    {
        // The default curve is linear from 0 to 1, so value passes through unchanged.
        buildProgress = buildProgressCurve.Evaluate(value);
    }

    private void ShowProgressRing()
    {
    }

    private void HideProgressRing()
    {
    }


	void UpdateUI ()
    {
        ui.progress = Mathf.Lerp(ui.progress, buildProgress, 0.5f);

        // Below 0.9 the ring is solid; from there it pulses at markerSelectSpeed.
        if (ui.progress < 0.9f)
        {
            ui.progressCircle.color = markerActiveColor;
        }
        else
        {
            Color c = markerActiveColor;
            float opacity = (1f + Mathf.Sin(markerOpacityIndex * markerSelectSpeed)) / 2f;
            c.a = opacity;

            ui.progressCircle.color = c;
        }

        // While the build slot is active the button pulses, overriding the color SetMarkerState
        // set.
        if (fxState[numEffects] == EffectState.Active)
        {
            Color c = markerActiveColor;
            float opacity = (1f + Mathf.Sin(markerOpacityIndex * markerSelectSpeed)) / 2f;
            c.a = opacity;

            ui.button.color = c;
        }

        if (GvrController.IsTouching)
        {
            // The thumb mirrors the pad's x; when not touching, Color.white * 0 makes it fully
            // transparent.
            thumb.positionX = -Controller.PadUnitCircle.x;
            thumb.positionY = Controller.PadUnitCircle.y;
            thumb.color = thumbDefaultColor;
        }
        else
        {
            thumb.color = Color.white * 0f;
        }
    }



    //pass in pointer by reference
    public static void SphericalToCartesian(float radius, float polar, float elevation, out Vector3 outCart)
    {
        // Elevation is measured up from the xz plane with y up: radius 1, polar 0 and elevation 0
        // give (1, 0, 0), while elevation π/2 gives (0, 1, 0).
        float a = radius * Mathf.Cos(elevation);
        outCart.x = a * Mathf.Cos(polar);
        outCart.y = radius * Mathf.Sin(elevation);
        outCart.z = a * Mathf.Sin(polar);
    }

    public static Vector2 CartesianToPolar(Vector2 point)
    {
        // The angle is π − atan2(y, x), in [0, 2π]: (1, 0) gives π, (0, 1) gives π/2 and (−1, 0)
        // gives 0; y holds the distance from the center.
        Vector2 polar;

        //calculate longitude
        polar.x = -(Mathf.Atan2(point.y, point.x)) + Mathf.PI;

        //latitude - not enough information in paramaters to calculate in the Spherical coord system (would be when: ((r=0) => (θ=undefined)) if this was using standard spherical coords); using simplified polar coords for now
        polar.y = point.magnitude;

        return polar;
    }

    //angle utilities
    public static float AngleDiff(float a, float b)
    {
        // The result is b − a wrapped into [−π, π], signed toward b.
        float dif = b - a;
        while (dif > Mathf.PI) dif -= 2f * Mathf.PI;
        while (dif < -Mathf.PI) dif += 2f * Mathf.PI;
        return dif;
    }

    public static float mod(float a, float n)
    {
        // Floored modulo, so the result takes the sign of n: mod(-1, 360) is 359, where C#'s %
        // would give -1.
        return a - Mathf.Floor(a / n) * n;
    }
}
