using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One chapter's colours: its colour groups, and the sky's settings as curves over the chapter's
/// progress from 0 to 1.
/// </summary>
public class SHColorPalette : ScriptableObject {
    public List<SHColorItem> groups = new List<SHColorItem>();
    public AnimationCurve progressCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public bool isTransPalette;

    public AnimationCurve hueShift = new AnimationCurve();
    public AnimationCurve sunTheta = new AnimationCurve();
    public AnimationCurve sunPhi = new AnimationCurve();
    public AnimationCurve turbidity = new AnimationCurve();
    public AnimationCurve sunScale = new AnimationCurve();
    public AnimationCurve skyboxBrightness = new AnimationCurve();
    public AnimationCurve coefficientStrength = new AnimationCurve();

    /// <summary>
    /// The group with that id, null when there is none.
    /// </summary>
    public SHColorItem FindGroup(int groupID) {
        foreach (SHColorItem group in groups) {
            if (group.groupID == groupID) return group;
        }
        return null;
    }
}

/// <summary>
/// A group of mesh parts that share colours: its main and accent gradients and its glow.
/// </summary>
[Serializable]
public class SHColorItem {
    public string name;
    public int groupID;
    public Gradient colorMain = new Gradient();
    public Gradient colorAccent = new Gradient();
    public bool hasColorFade;
    public Color colorEmission;
    public Color endColorEmission;
    public float interactiveEmission;
    public SHColorItemOutput output = new SHColorItemOutput();
}

/// <summary>
/// A group's colours at the current progress, and how strongly it glows.
/// </summary>
[Serializable]
public class SHColorItemOutput {
    public Color colorA;
    public Color colorB;
    public Color emission;
    public float emissionScale;
}
