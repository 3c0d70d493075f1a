/*
 * Drives scene colors and sky settings from a palette: on each frame the state machine's Idle or
 * Transition update samples a palette's gradients and curves at a progress value, writes per-group
 * colors and emission into the group outputs, then copies them into the SHMesh color arrays and
 * the PreethamSky fields. SetChapter picks one of three chapter palettes and, if it differs,
 * stores it with the progress at change and enters Transition, which builds transPalette as a
 * two-key blend from the old palette at that progress to the new palette's start. Transition
 * returns to Idle once model.chapterTransition drives its value to zero; the exit then swaps in
 * the new palette and dispatches ChapterTransitionComplete.
 */
using MonsterLove.StateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SHColorManager : MonoBehaviour
{
    public enum States { Idle, Transition }

    public SHColorPalette colorPalette;
    public Action ChapterTransitionComplete;
    public TortanorModel model;

    /// <summary>
    /// Idle_Update samples colorPalette at this value; the Progress property clamps writes to 0..1.
    /// </summary>
    [Range(0f, 0.999999f)]
    public float progress;
    [Range(0f, 1f)]
    public float DEBUG_LERP_VALUE;
    public bool DEBUG_MANUAL_TRANSITION;
    public States currentState;
    public float DEBUG_LAST_USED_PROGRESS = -1f;

    public SHColorPalette chapter1;
    public SHColorPalette chapter2;
    public SHColorPalette chapter3;

    public PreethamSky sky;
    public float transitionDuration;
    
    private SHMesh mesh;
    private StateMachine<States> fsm;
    private SHColorPalette nextPalette;
    private float prevProgress;


    private void Awake()
    {
        mesh = GetComponent<SHMesh>();
        // MonsterLove's StateMachine calls methods named after states, such as Idle_Update and
        // Transition_Enter, so those run through it rather than from Update.
        fsm = StateMachine<States>.Initialize(this, States.Idle);
        fsm.Changed += OnStateChange;
        // This flag makes LerpPaletteColors blend emission between start and end colors instead of
        // using a single color.
        transPalette.isTransPalette = true;
    }

    private void OnStateChange(States newState)
    {
        currentState = newState;
        DebugGraph.Write("state changed : "+newState);
    }

    [InspectorButton("DebugTransitionChapter2")]
    public bool DebugTransition2;


    public void Update()
    {
    }

    void Idle_Update()
    {
        float t = progress;
        DEBUG_LERP_VALUE = t;
        LerpPaletteColors(colorPalette, t);
        ApplyPalette(colorPalette, t);
    }

    public SHColorPalette transPalette;
    private float transTime;

    void Transition_Enter()
    {
        DebugGraph.Write("Transition enter");
        DebugGraph.Write("prevProgress : " + prevProgress);
        // colorPalette and nextPalette are read with the same index, so each needs at least as
        // many groups as transPalette, in matching order.
        for (int i = 0; i < transPalette.groups.Count; i++)
        {
            // these are palettes that are morphing
            SHColorItem paletteA = colorPalette.groups[i];      // current palette
            SHColorItem paletteB = nextPalette.groups[i];       // palette to transition to
            SHColorItem transitionCol = transPalette.groups[i]; // transition palette being morphed

            // sets the transition's values from the current state.
            transitionCol.colorMain = new Gradient();
            transitionCol.hasColorFade = paletteA.hasColorFade || paletteB.hasColorFade;
            // Key times are reversed, with the old color at time 1 and the new start at time 0,
            // because the transition's t runs from 1 down to 0.
            GradientColorKey mainA = new GradientColorKey(paletteA.colorMain.Evaluate(prevProgress), 1);
            GradientColorKey mainB = new GradientColorKey(paletteB.colorMain.Evaluate(0), 0);
            GradientColorKey accentA = new GradientColorKey(paletteA.colorAccent.Evaluate(prevProgress), 1);
            GradientColorKey accentB = new GradientColorKey(paletteB.colorAccent.Evaluate(0), 0);
            GradientAlphaKey alphaA = new GradientAlphaKey(1, 0);
            GradientAlphaKey alphaB = new GradientAlphaKey(1, 1);
            transitionCol.colorMain.SetKeys(new[] { mainA, mainB }, new[] { alphaA, alphaB });
            transitionCol.colorAccent.SetKeys(new[] { accentA, accentB }, new[] { alphaA, alphaB });
            // Start and end emission are stored separately; LerpPaletteColors blends them with 1 -
            // t.
            transitionCol.colorEmission = paletteA.colorEmission;
            transitionCol.endColorEmission = paletteB.colorEmission;
            // Copying the old output emission and scale makes the blend start from the old
            // palette's illumination.
            transitionCol.output.emission = paletteA.output.emission;
            transitionCol.output.emissionScale = paletteA.output.emissionScale;
            transitionCol.interactiveEmission = paletteA.interactiveEmission;
        }

        transPalette.hueShift = CreateTransCurve(colorPalette.hueShift, nextPalette.hueShift, prevProgress);
        transPalette.sunTheta = CreateTransCurve(colorPalette.sunTheta, nextPalette.sunTheta, prevProgress);
        transPalette.sunPhi = CreateTransCurve(colorPalette.sunPhi, nextPalette.sunPhi, prevProgress);
        transPalette.turbidity = CreateTransCurve(colorPalette.turbidity, nextPalette.turbidity, prevProgress);
        transPalette.sunScale = CreateTransCurve(colorPalette.sunScale, nextPalette.sunScale, prevProgress);
        transPalette.skyboxBrightness = CreateTransCurve(colorPalette.skyboxBrightness, nextPalette.skyboxBrightness, prevProgress);
        transPalette.coefficientStrength = CreateTransCurve(colorPalette.coefficientStrength, nextPalette.coefficientStrength, prevProgress);

        transTime = 1;

        // Running one update here means the blended values apply on the entering frame.
        Transition_Update();
    }

    AnimationCurve CreateTransCurve(AnimationCurve start, AnimationCurve end, float progress)
    {
        AnimationCurve curve = new AnimationCurve();

        // Same reversed layout as the gradients. Example: if start gives 0.8 at progress and end
        // gives 0.2 at 0, the curve runs from 0.2 at time 0 to 0.8 at time 1.
        curve.AddKey(0, end.Evaluate(0));
        curve.AddKey(1, start.Evaluate(progress));

        return curve;
    }

    void Transition_Update()
    {
        // t is the inverse of the model's transition value, so a value of 0.25 gives t 0.75, near
        // the old palette, and values of 1 or more give 0.
        float t = Mathf.Clamp01(1f - model.chapterTransition.Value);
        LerpPaletteColors(transPalette, t);
        ApplyPalette(transPalette, t);
        DEBUG_LERP_VALUE = t;

        if (t <= 0)
        {
            // Leaving the state runs Transition_Exit before the return.
            fsm.ChangeState(States.Idle);
            return;
        }
    }

    void Transition_Exit()
    {
        // Idle then samples the new palette at the current progress field, which is not reset
        // here.
        colorPalette = nextPalette;
        ChapterTransitionComplete.Dispatch();
    }


    /// <summary>
    /// Lerps the colors in the specified palette. Also lerps emission
    /// </summary>
    /// <param name="palette">Palette.</param>
    /// <param name="t">T.</param>
    void LerpPaletteColors(SHColorPalette palette, float t)
    {
        // ApplyPalette remaps its own copy of t through the same curve, so colors and sky use the
        // same remapped time.
        t = palette.progressCurve.Evaluate(t);
        t = Mathf.Clamp01(t);

        for (int i = 0; i < palette.groups.Count; i++)
        {
            SHColorItem group = palette.groups[i];
            SHColorItemOutput output = group.output;

            output.colorA = group.colorMain.Evaluate(t);
            if (group.hasColorFade)
            {
                output.colorB = group.colorAccent.Evaluate(t);
            }
            else
            {
                // Without a fade both vertex colors of the group are the main color.
                output.colorB = output.colorA;
            }

            if (!palette.isTransPalette)
            {
                output.emission = group.colorEmission * output.emissionScale;
            }
            else
            {
                // Because keys are reversed, t = 1 gives the old palette's emission and t = 0 the
                // new one's.
                output.emission = Color.Lerp(group.colorEmission, group.endColorEmission, 1f - t) * output.emissionScale;
            }
        }
    }

    /// <summary>
    /// Applies the palette.
    /// </summary>
    /// <param name="palette">Palette.</param>
    /// <param name="t">T.</param>
    void ApplyPalette(SHColorPalette palette, float t)
    {
        // A null palette is skipped silently, but a missing sky throws.
        if (palette == null)
        {
            return;
        }
        if (sky == null)
        {
            throw new Exception("Make sure this component has a valid Sky reference");
        }

        t = palette.progressCurve.Evaluate(t);
        t = Mathf.Clamp01(t);
        DEBUG_LAST_USED_PROGRESS = t;
        sky.hueShift = palette.hueShift.Evaluate(t);
        sky.sunTheta = palette.sunTheta.Evaluate(t);
        sky.sunPhi = palette.sunPhi.Evaluate(t);
        sky.turbidity = palette.turbidity.Evaluate(t);
        sky.sunScale = palette.sunScale.Evaluate(t);
        sky.skyboxBrightness = palette.skyboxBrightness.Evaluate(t);
        sky.coefficientsScale = palette.coefficientStrength.Evaluate(t);

        List<SHColorItem> groups = palette.groups;

        // The arrays must reach the highest group ID. Example: maxID 3 needs 8 colors (two per ID)
        // and 4 emission colors.
        int maxID = 0;
        for (int i = 0; i < groups.Count; i++)
        {
            maxID = Mathf.Max(groups[i].groupID, maxID);
        }

        // Arrays only ever grow here; existing entries past the palette's IDs are kept.
        if (mesh.colors.Length <= maxID * 2 + 1)
        {
            Array.Resize(ref mesh.colors, maxID * 2 + 2);
        }

        if (mesh.emissionColors.Length <= maxID)
        {
            Array.Resize(ref mesh.emissionColors, maxID + 1);
        }

        for (int i = 0; i < palette.groups.Count; i++)
        {
            SHColorItem color = palette.groups[i];

            // Group ID g owns slots 2g for the main color and 2g + 1 for the accent.
            mesh.colors[color.groupID * 2] = color.output.colorA;
            mesh.colors[color.groupID * 2 + 1] = color.output.colorB;
            mesh.emissionColors[color.groupID] = color.output.emission;
        }
    }

    public void SetChapter(TortanorChapterChangeData chapterData)
    {
        // Any chapter other than these three changes nothing and dispatches no completion.
        switch (chapterData.chapter)
        {
            case TortanorModel.Chapters.Chapter1:
                SetPalette(chapter1, chapterData.progressAtChange);
                break;
            case TortanorModel.Chapters.Chapter2:
                SetPalette(chapter2, chapterData.progressAtChange);
                break;
            case TortanorModel.Chapters.Chapter3:
                SetPalette(chapter3, chapterData.progressAtChange);
                break;
        }
    }

    public void DebugTransitionChapter2()
    {
        TortanorChapterChangeData chapterData = new TortanorChapterChangeData
        {
            chapter = TortanorModel.Chapters.Chapter2,
            progressAtChange = 0.99f
        };
        SetChapter(chapterData);
    }

    private void SetPalette(SHColorPalette newPalette, float progressAtChange)
    {
        // When the palette is already current, no transition runs and completion is dispatched at
        // once.
        if (colorPalette == newPalette)
        {
            ChapterTransitionComplete.Dispatch();
            return;
        }

        nextPalette = newPalette;
        // Transition_Enter samples the old palette at this progress.
        prevProgress = progressAtChange;

        DebugGraph.Write("SHColorManager.SetPalette progressAtChange", progressAtChange);

        // Entering the state runs Transition_Enter, which reads nextPalette and prevProgress, so
        // both must be set before this call.
        fsm.ChangeState(States.Transition);
    }

    #region Emission Controls

    public string FindNameByID(int id)
    {
        // Searches only colorPalette and returns the first group with a matching ID.
        for (int i = 0; i < colorPalette.groups.Count; i++)
        {
            if(colorPalette.groups[i].groupID == id)
            {
                return colorPalette.groups[i].name;
            }
        }
        return "No Group with ID: " + id;
    }

    public float GetIllumination(int groupID)
    {
        if (GetCurrentPalette() == null)
        {
            return 0;
        }

        SHColorItem group = GetCurrentPalette().FindGroup(groupID);
        if (group == null)
        {
            Debug.LogWarning("No group found with ID " + groupID);
            return 0;
        }

        // Returns the scale, not the computed emission color.
        return group.output.emissionScale;
    }

    public void SetIllumination(int groupID, float emission)
    {
        SHColorItem group = GetCurrentPalette().FindGroup(groupID);
        if (group == null)
        {
            Debug.LogWarning("No group found with ID " + groupID);
            return;
        }

        // The scale is clamped to 0..1 here.
        group.output.emissionScale = Mathf.Clamp01(emission);
    }

    public void SetIlluminationAll(float emission)
    {
        if (GetCurrentPalette() == null)
        {
            return;
        }
        for (int i = 0; i < GetCurrentPalette().groups.Count; i++)
        {
            SHColorItem group = GetCurrentPalette().groups[i];
            // Unlike SetIllumination, this writes the value unclamped.
            group.output.emissionScale = emission;
        }
    }

    #endregion

    public float Progress
    {
        get { return progress; }
        set { progress = Mathf.Clamp01(value); }
    }

    public SHColorPalette GetCurrentPalette()
    {
        // During a transition this returns transPalette, so illumination set then changes the
        // temporary palette, not the palette swapped in on exit. Before Awake creates the machine
        // it returns colorPalette.
        return fsm == null ? colorPalette : (fsm.State == States.Idle ? colorPalette : transPalette);
    }
}
