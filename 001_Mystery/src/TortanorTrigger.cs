/*
 * Runs one draggable trigger through a MonsterLove state machine, which calls methods named after
 * each state with _Enter, _Update and _Exit suffixes. Every change is republished through the
 * observable state field that the panel, background, gaze and ignite animation bind to. The
 * trigger sits in Attract until Ignite hands it a flame, then waits for the flame's
 * InConsumedPosition event and stays in Animating until OnAnimationComplete moves it to Out. After
 * that, hover events from TortanorTargeter switch between Out and Over, and the controller click
 * switches between Over and Selected.
 */
using System.Collections.Generic;
using MonsterLove.StateMachine;
using UnityEngine;

using MonsterLove.Data;
using DG.Tweening;

public class TortanorTrigger : MonoBehaviour, ITortanorRingVisible
{
    /// <summary>
    /// Starts as Out and is then updated from the machine's Changed event.
    /// </summary>
    public PropertyStore<States> state = new PropertyStore<States>(States.Out);
    public enum States
    {
        Attract,
        Ignited,
        Animating,
        Out,
        Over,
        Selected
    }

    //-----
    public SpriteRenderer circle;
    /// <summary>
    /// Published through RingVisible. It is set true only on entering Over, and Selected turns it
    /// off while still showing the circle.
    /// </summary>
    PropertyStore<bool> ringVisible = new PropertyStore<bool>(false);

    public ParticleSystem pxAttract;
    public ParticleSystem pxAbsorb;
    public ParticleSystem pxFlame;
    public ParticleSystem pxBurst;
    public ParticleSystem pxLit;
    TortanorFlame flame;
    bool ignited;

    Rigidbody rigidbody3D;

    StateMachine<States> fsm;
    public PreethamSky sky;
    bool flameOver;

    List<Tween> tweens = new List<Tween>();

    void Start()
    {
        // All effects start hidden. Later states and TortanorXYIgniteAnim switch them on one at a
        // time.
        pxAttract.gameObject.SetActive(false);
        pxAbsorb.gameObject.SetActive(false);
        pxBurst.gameObject.SetActive(false);
        pxLit.gameObject.SetActive(false);
        pxFlame.gameObject.SetActive(false);

        // Loops until TortanorXYIgniteAnim turns looping off when the animation begins.
        pxAttract.loop = true;

        fsm = StateMachine<States>.Initialize(this, States.Attract);
        fsm.Changed += OnStateChanged;

        ignited = false;

        rigidbody3D = GetComponent<Rigidbody>();
    }

    void OnStateChanged(States newState)
    {
        state.Value = newState;
    }

    void Attract_Enter()
    {
        this.ringVisible.Value = false;
        this.circle.gameObject.SetActive(false);

        this.UpdateParticleColors();
        this.pxAttract.gameObject.SetActive(true);
    }

    void Attract_Update () {
    }

    /// <summary>
    /// Bursts 128 white particles of size 0.15 from the attract system, then restarts it.
    /// </summary>
    public void FlameOver()
    {
        var pxEmitParams = new ParticleSystem.EmitParams();
        pxEmitParams.startColor = Color.white;
        pxEmitParams.startSize = 0.15f;

        pxAttract.Emit(pxEmitParams, 128);
        pxAttract.Play();
    }

    public bool IsIgnited { get { return ignited; } }

    /// <summary>
    /// Returns false outside Attract. No transition here leads back to Attract, so a trigger takes
    /// at most one flame.
    /// </summary>
    public bool Ignite(TortanorFlame flame)
    {
        if (fsm.State != States.Attract)
            return false;

        this.flame = flame;
        fsm.ChangeState(States.Ignited);
        return true;
    }

    /// <summary>
    /// Waits for the flame to reach its consumed position. Ignited_Ready unsubscribes itself before
    /// changing state, so it runs only once.
    /// </summary>
    void Ignited_Enter()
    {
        ignited = true;
        flame.InConsumedPosition += Ignited_Ready;
    }

    void Ignited_Ready()
    {
        flame.InConsumedPosition -= Ignited_Ready;
        fsm.ChangeState(States.Animating);
    }

    public void OnAnimationComplete()
    {
        fsm.ChangeState(States.Out);
    }

    void Animating_Exit()
    {
    }

    /// <summary>
    /// Hover is listened for only while in Out, and Out_Exit removes the handler so repeated visits
    /// do not stack subscriptions.
    /// </summary>
    void Out_Enter()
    {
        this.ringVisible.Value = false;
        this.circle.gameObject.SetActive(false);
        TortanorTargeter.Instance.PointerOver += Out_PointerOver;
    }

    /// <summary>
    /// Moves to Over only when the hovered collider belongs to this trigger's own Rigidbody. A null
    /// collider means nothing is hovered.
    /// </summary>
    void Out_PointerOver(Collider collider)
    {
        if (collider != null && collider.attachedRigidbody == rigidbody3D)
        {
            fsm.ChangeState(States.Over);
        }
    }

    void Out_Exit()
    {
        TortanorTargeter.Instance.PointerOver -= Out_PointerOver;
    }

    void Over_Enter()
    {
        this.ringVisible.Value = true;
        this.circle.gameObject.SetActive(true);

        TortanorTargeter.Instance.PointerOver += Over_PointerOver;
    }

    /// <summary>
    /// A click press while hovering selects the trigger, which is what enables dragging in
    /// TortanorXYPanel.
    /// </summary>
    void Over_Update()
    {
        if (GvrController.ClickButtonDown)
        {
            fsm.ChangeState(States.Selected);
        }
    }

    /// <summary>
    /// A hover over empty space or over another body drops back to Out.
    /// </summary>
    void Over_PointerOver(Collider collider)
    {
        if (collider == null || collider.attachedRigidbody != rigidbody3D)
        {
            fsm.ChangeState(States.Out);
        }
    }

    void Over_Exit()
    {
        TortanorTargeter.Instance.PointerOver -= Over_PointerOver;
    }

    void Selected_Enter()
    {
        this.ringVisible.Value = false;
        this.circle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Release returns to Over. If the pointer has already left, the next hover event moves on to
    /// Out.
    /// </summary>
    void Selected_Update()
    {
        if (GvrController.ClickButtonUp)
        {
            fsm.ChangeState(States.Over);
        }
    }

    public PropertyStore<bool> RingVisible { get { return ringVisible; } }

    /// <summary>
    /// Fades the alpha of the lit and attract start colours from 0 to 1 over 5 seconds while
    /// keeping their RGB. The base colours are captured once, when Show is called.
    /// </summary>
    public void Show()
    {
        UpdateParticleColors();

        var baseColor = pxLit.startColor;
        DOVirtual.Float(0, 1, 5, val => 
        {
            pxLit.startColor = new Color(
                baseColor.r,
                baseColor.g,
                baseColor.b,
                val
            );
        });

        var baseColorA = pxAttract.startColor;
        DOVirtual.Float(0, 1, 5, val => 
        {
            pxAttract.startColor = new Color(
                baseColorA.r,
                baseColorA.g,
                baseColorA.b,
                val
            );
        });
    }

    /// <summary>
    /// Hides at once by zeroing the start-colour alpha. This affects newly emitted particles only.
    /// </summary>
    public void Hide()
    {
        var baseColor = pxLit.startColor;
        pxLit.startColor = new Color(
            baseColor.r,
            baseColor.g,
            baseColor.b,
            0f
        );

        var baseColorA = pxAttract.startColor;
        pxAttract.startColor = new Color(
            baseColorA.r,
            baseColorA.g,
            baseColorA.b,
            0f
        );
    }

    //Particle system color hardcoding
    public float particleSat = 0.8f;
    public float particleVal = 0.8f;

    public float hueShiftAttract = 0.2f;
    public float hueShiftLit = 0.2f;

    public void UpdateParticleColors()
    {
    }

    [InspectorButton("ManualParticleSystemsUpdate")] public bool debugColorUpdate;

    /// <summary>
    /// Retints the lit system's start colour and both systems' colour-over-lifetime gradients from
    /// the sky's averaged colour, shifting each hue by its own offset.
    /// </summary>
    public void ManualParticleSystemsUpdate()
    {

        UpdateParticleStartColor(pxLit, hueShiftLit);
        UpdateParticleLifetimeColor(pxAttract, hueShiftAttract);
        UpdateParticleLifetimeColor(pxLit, hueShiftLit);
    }


    void UpdateParticleStartColor(ParticleSystem p, float hueShift)
    {
        float h, s, v;
        Color.RGBToHSV(sky.averagedSky, out h, out s, out v);

        Debug.Log("Sky Hue : " + h * 255);

        // Wraps the hue into 0..1. For example, a sky hue of 0.9 with a shift of 0.2 gives 1.1 % 1
        // = 0.1.
        h = (h + hueShift) % 1f;

        // The sky's saturation and value are overwritten here by the particle's own, so only the
        // hue comes from the sky.
        Color.RGBToHSV(p.startColor, out var ph, out s, out v);
        p.startColor = Color.HSVToRGB(h, s, v);
    }

    /// <summary>
    /// Replaces the hue of every colour key in the lifetime gradient with the shifted sky hue,
    /// keeping each key's saturation, value and time as well as the alpha keys.
    /// </summary>
    void UpdateParticleLifetimeColor(ParticleSystem p, float hueShift)
    {
        float h, s, v;
        Color.RGBToHSV(sky.averagedSky, out h, out s, out v);

        h = (h + hueShift) % 1f;

        Gradient baseGradient = p.colorOverLifetime.color.gradient;

        var newGradientKeys = baseGradient.colorKeys;
        var newColorKeys = new GradientColorKey[baseGradient.colorKeys.Length];

        for (int i = 0; i < newGradientKeys.Length; i++)
        {
            var key = newGradientKeys[i];
            Color.RGBToHSV(key.color, out var ph, out var ps, out var pv);
            ph = h;
            key.color = Color.HSVToRGB(ph, ps, pv);
            newColorKeys[i] = key;
        }

        baseGradient.SetKeys(newColorKeys, baseGradient.alphaKeys);

        // Particle module structs write through to their system, so assigning to this local copy
        // updates the particles.
        var col = p.colorOverLifetime;
        col.color = new ParticleSystem.MinMaxGradient(baseGradient);
    }

}
