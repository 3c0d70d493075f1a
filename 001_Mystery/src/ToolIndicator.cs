/*
 * Each frame scores the touchpad position against one hotspot per effect indicator. It sizes each
 * indicator by closeness and, while the click is held, switches one effect at a time on through
 * OnFxChange. While the controller is connected it also tracks the click, scaled acceleration and
 * a buildupStrength value. PadHotspots and FxStatus need an entry for each index of FxIndicators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToolIndicator : MonoBehaviour
{
    public Action<int, bool> OnFxChange;

    public bool FxIsActive;
    public bool padActive;

    public List<GameObject> FxIndicators = new List<GameObject>();
    public float accelX;
    public float accelY;

    [Range(0.0f, 1.0f)]
    public float buildupStrength;
    public List<Vector2> PadHotspots = new List<Vector2>();
    public List<bool> FxStatus = new List<bool>(4);
    public int CurrentActiveFx = -1;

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

            if (GvrController.ClickButtonDown)
            {
                FxIsActive = true;
            }

            // Releasing the click or lifting off the pad turns the current effect off and resets
            // CurrentActiveFx to -1, which means none.
            if (GvrController.ClickButtonUp || GvrController.TouchUp)
            {
                FxIsActive = false;
                if (CurrentActiveFx >= 0)
                {
                    OnFxChange(CurrentActiveFx, FxIsActive);
                }
                CurrentActiveFx = -1;
            }

            padActive = GvrController.IsTouching && !Controller.popupButtonMenuActive.Value;

            if(GvrController.AppButton) {
                // Rises 0.01 per frame up to 0.5, and once the button is released it loses a fifth
                // each frame, for example 0.5, 0.4, 0.32.
                buildupStrength += 0.01f;
                if (buildupStrength > 0.5f)
                    buildupStrength = 0.5f;
            } else {
                buildupStrength *= 0.8f;
            }
        }

        padPosition = Controller.PadXY;

        for (int i = 0; i < FxIndicators.Count; i++)
        {
            var fxItem = FxIndicators[i];
            var fxPad = PadHotspots[i];
            if (fxItem != null)
            {

                // Closeness is distance over 0.5, clamped and inverted: 1 on the hotspot and 0 at
                // 0.5 away. A point 0.3 away scores 0.4, and scores under 0.1 become 0.
                var dist = Vector2.Distance(fxPad, padPosition);
                dist /= 0.5f;
                dist = 1.0f - Mathf.Clamp(dist, 0, 1);
                if (dist < 0.1f)
                {
                    dist = 0f;
                }

                // A closeness of at least 0.25 means the pad is within 0.375 of the hotspot.
                bool currentStatus = dist >= 0.25f;

                // Moving onto another hotspot while clicked switches the previous effect off and
                // this one on.
                if (currentStatus && FxIsActive && CurrentActiveFx != i)
                {
                    if (CurrentActiveFx >= 0) OnFxChange(CurrentActiveFx, false);
                    CurrentActiveFx = i;
                    OnFxChange(CurrentActiveFx, FxIsActive);
                }

                FxStatus[i] = currentStatus;

                // Cubing sharpens the falloff: closeness 0.4 gives 0.064 × INDICATOR_SCALE, which
                // is 0.64 at the default 10.
                dist = Mathf.Pow(dist, 3) * INDICATOR_SCALE;

                if(padActive && currentStatus) {
                    fxItem.transform.localScale = new Vector3(dist, dist, dist);
                } else {
                    fxItem.transform.localScale = new Vector3(0, 0, 0);
                }
            }
        }
    }
}
