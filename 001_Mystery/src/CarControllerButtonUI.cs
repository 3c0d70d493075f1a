/*
 * Turns touchpad and click-button input into two callbacks: side clicks on the pad edges, and
 * effect on/off changes chosen by hotspot. Each frame, Update reads the pad position, fires
 * sideClick and punches the paddle on an edge click, then locks the effect whose hotspot is
 * pointed at while the button is held and releases it when the button is let go. The lock state
 * drives the guide fade, and the pad edge drives the paddle fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CarControllerButtonUI : MonoBehaviour
{
    public Action<int, bool> fxChange; 
    public Action<int> sideClick;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second instance destroys its whole root object.
    /// </summary>
    private static CarControllerButtonUI _instance;

    public float targetAlpha = 0;
    private float currentAlpha;

    public bool effectLocked;
    public bool effectActive;

    public bool planeHighlight;

    private int touchSide;

    public GameObject pitchGuide, rollGuide, paddle;
    private Material paddleMat;


    public List<CarEffectHotspot> effectHotspots = new List<CarEffectHotspot>();
    public List<CarEffectIndicator> effectIndicators = new List<CarEffectIndicator>();

    public int currentEffect = -1;

    private float targetPaddleAlpha;
    private float currentPaddleAlpha;
    private List<Material> mats = new List<Material>();

    public bool currentEffectState = false;

    public static CarControllerButtonUI Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new Exception("Please make sure an instance of CarControllerEffectUI exists in the scene");
            }

            return _instance;
        }
    }

    /// <summary>
    /// Update overwrites targetAlpha from effectLocked every frame, so a value set here only lasts
    /// until the next Update.
    /// </summary>
    public static float TargetAlpha
    {
        get
        {
            return _instance.targetAlpha;
        }
        set
        {
            _instance.targetAlpha = value;
        }
    }

    void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("More than two instances of CarControllerEffectUI exist. Destroying this one");
            Destroy(transform.root.gameObject);
            return;
        }

        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Material instances are cached so that Update can write _Alpha on them each frame.
        mats.Add(pitchGuide.GetComponent<MeshRenderer>().material);
        mats.Add(rollGuide.GetComponent<MeshRenderer>().material);

        paddleMat = paddle.GetComponent<MeshRenderer>().material;

        // Pairs indicators with hotspots by index, so effectIndicators needs at least as many
        // entries as effectHotspots.
        for (int i = 0; i < effectHotspots.Count; i++)
        {
            effectIndicators[i].hotspot = effectHotspots[i];
        }
    }

    // Update is called once per frame
    void Update()
    {        
        touchSide = 0;
        if (GvrController.IsTouching && !effectLocked)
        {
            // The pad's x value is split into bands: above 0.8 is the right edge (1), below 0.2 is
            // the left edge (-1), and the middle gives 0. No side is read while an effect is
            // locked.
            if (Controller.PadXY.x > 0.8f)
            {
                touchSide = 1;
            }
            else if (Controller.PadXY.x < 0.2f)
            {
                touchSide = -1;
            }
        }

        if(GvrController.ClickButtonDown && touchSide != 0)
        {
            sideClick.Dispatch(touchSide);
            triggerPaddle(touchSide);
        }

        targetPaddleAlpha = Mathf.Abs(touchSide);
        float pad_d = targetPaddleAlpha - currentPaddleAlpha;
        // Eases toward the target by 25% of the gap each frame and snaps once the gap is under
        // 0.05. For example, from 0 toward 1 the values are 0.25, then 0.4375.
        if (Mathf.Abs(pad_d) < 0.05f)
        {
            currentPaddleAlpha = targetPaddleAlpha;
        }
        currentPaddleAlpha += pad_d * 0.25f;

        paddleMat.SetFloat("_Alpha", currentPaddleAlpha);

        if (!GvrController.ClickButton)
        {
            // currentEffect keeps its index after release. Only the lock flag gates the "false"
            // dispatch.
            if(effectLocked && currentEffect != -1)
            {
                fxChange.Dispatch(currentEffect, false);
                Debug.Log(currentEffect + " =  false");
            }
            
            effectLocked = false;
        }
        else
        {
            if(effectLocked == false)
            {
                //check for valid detection area
                bool hotspotActive = false;
                int activeHotspot = -1;

                // If several hotspots pass 0.75, the last one in the list wins.
                for (int i = 0; i < effectHotspots.Count; i++)
                {
                    if(effectHotspots[i].pointed > 0.75f)
                    {
                        hotspotActive = true;
                        activeHotspot = i;
                    }
                }

                if (hotspotActive)
                {
                    effectLocked = true;
                    currentEffect = activeHotspot;
                    fxChange.Dispatch(currentEffect, true);
                    Debug.Log(currentEffect + " =  true");
                }
            }
        }

        targetAlpha = effectLocked ? 1 : 0;

        // The alpha is written before it is eased, so the material shows last frame's value.
        // Fading pauses while no controller is connected.
        if (Controller.Connected)
        {
            for (int i = 0; i < mats.Count; i++)
            {
                mats[i].SetFloat("_Alpha", currentAlpha);
            }

            float d = targetAlpha - currentAlpha;
            if (Mathf.Abs(d) < 0.05f)
            {
                currentAlpha = targetAlpha;
            }
            
            currentAlpha += d * 0.25f;            
        }
    }

    public void triggerPaddle(int direction)
    {
        // A half-turn punch about x, signed by the side, over 0.2 s.
        paddle.transform.DOPunchRotation(new Vector3(direction > 0 ? 180 : -180, 0, 0), 0.2f, 2, 1.0f);
    }
}
