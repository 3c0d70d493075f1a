/*
 * Each frame scores the touchpad position against one hotspot per tool indicator. It sizes
 * indicators by closeness, reports hover changes through OnToolHover and reports selection through
 * OnToolChange. A click press over a hovered tool reports it on, and a click release reports the
 * current tool off. PadHotspots and ToolStatus need an entry for each index of ToolIndicators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToolSelector : MonoBehaviour
{
    public Action<int, bool> OnToolChange;
    public Action<int, bool> OnToolHover;

    public bool ClickIsDown;
    public bool padTouched;

    public List<GameObject> ToolIndicators = new List<GameObject>();
    public float accelX;
    public float accelY;
    public List<Vector2> PadHotspots = new List<Vector2>();
    public List<bool> ToolStatus = new List<bool>(4);
    public int CurrentActiveTool = -1;
    private Vector3 padIndicatorOrigin;

    public Color indicatorDefaultColor;
    public Color indicatorActiveColor;
    public Color indicatorActiveEmission;
    public Material indicatorMaterial;
    private Color indicatorDefaultEmission;

    [Range(0.0f, 1.0f)]
    public float userPadX = 0.5f;
    [Range(0.0f, 1.0f)]
    public float userPadY = 0.5f;
    private Vector2 padPosition = new Vector2(0.5f, 0.5f);
    private Vector2 padCenter = new Vector2(0.5f, 0.5f);
    public float PAD_RADIUS = 0.5f;
    public float INDICATOR_SCALE = 10.0f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (GvrController.State == GvrConnectionState.Connected)
        {
            accelX = GvrController.Accel.x / 50;
            accelY = GvrController.Accel.y / 50;
            ClickIsDown = GvrController.ClickButton;
            if (!GvrController.IsTouching)
            {
                // On lift, each tool still hovered sends a hover-off.
                for (int i = 0; i < ToolStatus.Count; i++)
                {
                    if (ToolStatus[i] != false)
                    {
                        ToolStatus[i] = false;
                        if (OnToolHover != null)
                        {
                            OnToolHover(i, ToolStatus[i]);
                        }
                    }
                }
            }

            // CurrentActiveTool is only ever replaced, never cleared, so a release reports the
            // last chosen tool off, or -1 before any choice.
            if(GvrController.ClickButtonUp) {
                if(OnToolChange != null) {
                    OnToolChange(CurrentActiveTool, false);
                }
            }

            padTouched = GvrController.IsTouching && !Controller.popupButtonMenuActive.Value;
        }

        padPosition = Controller.PadXY;

        for (int i = 0; i < ToolIndicators.Count; i++)
        {
            var toolItem = ToolIndicators[i];
            var toolPad = PadHotspots[i];
            if (toolItem != null)
            {

                var dist = Vector2.Distance(toolPad, padPosition);
                dist /= 0.5f;
                dist = 1.0f - Mathf.Clamp(dist, 0, 1);
                if (dist < 0.1f)
                {
                    dist = 0f;
                }

                // Uses the same closeness score as ToolIndicator but also requires a touch, so
                // lifting off marks every tool as not hovered.
                bool currentStatus = dist >= 0.25f && GvrController.IsTouching;

                // Runs on a hover change or on the press frame, so pressing while already resting
                // on a hotspot still reports that tool.
                if (ToolStatus[i] != currentStatus || GvrController.ClickButtonDown)
                {
                    if (OnToolHover != null)
                    {
                        OnToolHover(i, currentStatus);
                    }
                    // Moving onto a new tool first reports the previous one off, passing -1 if no
                    // tool has been chosen yet.
                    if (CurrentActiveTool != i && currentStatus)
                    {
                        if (OnToolChange != null)
                        {
                            OnToolChange(CurrentActiveTool, false);
                        }
                        CurrentActiveTool = i;
                    }
                    if (OnToolChange != null)
                    {
                        // Reports on only on the press frame while over the hotspot. Every other
                        // pass through here, including plain hover changes, reports the tool off.
                        OnToolChange(i, currentStatus && GvrController.ClickButtonDown);
                    }
                }

				ToolStatus [i] = currentStatus;

                // Indicators grow with the cube of closeness, but show only while the pad is
                // touched outside the popup menu and over their hotspot.
                dist = Mathf.Pow(dist, 3) * INDICATOR_SCALE;

                if(padTouched && currentStatus) {
                    toolItem.transform.localScale = new Vector3(dist, dist, dist);
                } else {
                    toolItem.transform.localScale = new Vector3(0, 0, 0);
                }
            }
        }

    }
}
