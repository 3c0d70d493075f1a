/*
 * Drives a set of audio-reactive tunnel, hyperspace, skybox, fluid and emitter visuals from stage
 * settings and incoming musical events. SetState copies a stage's values into per-group target
 * fields and resets transitions. Update then eases each live visual property toward those targets
 * every frame and layers on any active effect overrides. Drum and vox callbacks fire one-shot
 * triggers such as emitter bursts, fluid impulses and envelope kicks, scaled by the latest
 * controller orientation. Start must run before any callback, because it creates the dictionaries
 * that OnFxChange and onDrumPlay write to.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CarVisualController : MonoBehaviour {
    [Header("Transition")]
    public float transitionTime = 5f;
    /// <summary>
    /// Fraction of the remaining gap that Lerpy closes per frame; SetState overwrites it with the
    /// stage's own value.
    /// </summary>
    [Range(0f, 1f)] public float lerpSpeed = 0.5f;

    [Header("Current State")]
    public int stateNumber;
    /// <summary>
    /// Stage currently applied; Update, the drum and vox callbacks and the build and organ handlers
    /// all read it, so it must be assigned before the first frame.
    /// </summary>
    public CarStageSettings pSetting;
    /// <summary>
    /// Floor for fluid impulse strength in drum and vox hits; SetState resets it from the stage and
    /// an active effect overwrites it every frame.
    /// </summary>
    public float defaultFluidImpMagnitude = 0.5f;
    /// <summary>
    /// Damping values that SetState restores to the fluid, undoing any override an effect applied.
    /// </summary>
    public float defaultFluidDamping = 0.99f;
    public float defaultFluidHeightDamping = 0.99f;
    
    [Header("Solid Tunnel")]
    public CarTunnelControlGroup cgSolidTunnel = new CarTunnelControlGroup();
    [Space(10)]
    public CarFluid fluid;
    public RotateEffect solidRotate;
    public CarSimpleEnv solidBeatAlpha;
    private float solidOfstTgt;
    private float solidDispTgt;
    private float solidSidesTgt;

    [Space(10)]
    [Header("Skybox")]
    public TunnelTexture skyboxTex;
    public CarLFO skyboxTexLFO;
    public GameObject skyboxSphere;
    public AnimationCurve skyboxTransitionCurve;
    
    [Space(10)]
    [Header("Particle Tunnel")]
    public CarTunnelControlGroup cgParticleTunnel = new CarTunnelControlGroup();
    [Space(10)]
    [Header("Line Tunnel")]
    public CarTunnelControlGroup cgLineTunnel = new CarTunnelControlGroup();
    [Space(10)]
    [Header("Hyperspace")]
    public HyperspaceControlGroup cgHyperspace = new HyperspaceControlGroup();
    
    [Space(10)]
    [Header("Drums")]
    public DaliEmitter hoops;
    public DaliEmitter dali;
    public CarClockTick kickClock;
    /// <summary>
    /// Last orientation passed to OnControlOrientation; its magnitude scales fluid impulses and
    /// effect strength, so a zero vector silences both.
    /// </summary>
    public Vector3 cOrientation;
    
    /// <summary>
    /// Hit count per drum channel, used with beatInterval to fire only on every Nth hit; SetState
    /// does not reset it, so counts carry across stages.
    /// </summary>
    [Space(10)] private Dictionary<int, int> drumChannelCount;
    /// <summary>
    /// On/off state per effect; an effect absent from the dictionary counts as off.
    /// </summary>
    private Dictionary<CarInputEffect, bool> fxState;

    public bool PRINT_HEAVY = false;

    [Header("DEBUG")] 
    private bool debugFlip = false;
    public bool debugKick;
    public bool debugSnare;
    
    void Start () {
        fxState = new Dictionary<CarInputEffect, bool>();
        drumChannelCount = new Dictionary<int, int>();
    }

    /// <summary>
    /// Order matters: groups are eased first and effect overrides are written afterwards, so an
    /// active effect's direct writes win for the frame before the next easing pulls them back.
    /// </summary>
    void Update () {
        _UpdateTunnelControlGroup(cgParticleTunnel);
        _UpdateTunnelControlGroup(cgLineTunnel);
        _UpdateHyperspaceControlGroup(cgHyperspace);
        
        foreach(var fx in pSetting.effectVis) {
            if (fxState.ContainsKey(fx.effect) && fxState[fx.effect]) {
                _FxUpdate(fx);
            }
        }
        
        if (debugFlip) {
            debugKick = false;
            debugSnare = false;
        }
        debugFlip = !debugFlip;
    }
    
    private void _UpdateTunnelControlGroup(CarTunnelControlGroup g) {
        g.tunnel.textureAlpha = Lerpy(g.tunnel.textureAlpha, g.alphaTgt, lerpSpeed);
        g.tunnel.angleSpeed = Lerpy(g.tunnel.angleSpeed, g.angleSpeedTgt, lerpSpeed);
        // The static angle offset is only eased when the target spin speed is zero; otherwise the
        // tunnel rotates by angleSpeed and the offset is left alone.
        if (g.angleSpeedTgt == 0)
            g.tunnel.angleOffset = Lerpy(g.tunnel.angleOffset, g.angleOffsetTgt, lerpSpeed);
        g.tunnel.lineeness = Lerpy(g.tunnel.lineeness, g.linenessTgt, lerpSpeed);
        g.pSizeEnv.minValue = Lerpy(g.pSizeEnv.minValue, g.particleRadiusTgt, lerpSpeed);
        // The envelope's maximum eases toward the larger of scale and radius, so its peak never
        // targets less than its resting minimum.
        g.pSizeEnv.maxValue = Lerpy(g.pSizeEnv.maxValue, Mathf.Max(g.particleScaleTgt, g.particleRadiusTgt), lerpSpeed);
        g.tunnel.particleRadius = Lerpy(g.tunnel.particleRadius, g.particleRadiusTgt, lerpSpeed);
        g.baseTunnelRadiusX = Lerpy(g.baseTunnelRadiusX, g.radiusXTgt, lerpSpeed);
        g.baseTunnelRadiusY = Lerpy(g.baseTunnelRadiusY, g.radiusYTgt, lerpSpeed);
        g.tunnel.displacement = Lerpy(g.tunnel.displacement, g.displacementTgt, lerpSpeed);
        // Not eased: everyOther switches straight to its target, at least 1.
        g.tunnel.everyOther = Mathf.Max(1, g.everyOtherTgt);
        g.tunnel.normalFeather = Lerpy(g.tunnel.normalFeather, g.normalFeatherTgt, lerpSpeed);
        g.tunnel.fogFraction = Mathf.Clamp01(Lerpy(g.tunnel.fogFraction, g.fogFractTgt, lerpSpeed));
        g.tunnel.sides = Lerpy(g.tunnel.sides, g.sidesTgt, lerpSpeed);
        g.tunnel.speed = Mathf.Clamp01(Lerpy(g.tunnel.speed, g.speedTgt, lerpSpeed));
        g.tunnel.tunnelLength = Lerpy(g.tunnel.tunnelLength, g.lengthTgt, lerpSpeed);
        // A running blend LFO drives splatBlend directly; with LFO speed zero the blend eases
        // toward blendTgt instead.
        if (g.blendLFO.speed != 0) {
            g.tunnel.splatBlend = Mathf.Clamp01(g.blendLFO.value);
        }
        else {
            g.tunnel.splatBlend = Mathf.Clamp01(Lerpy(g.tunnel.splatBlend, g.blendTgt, lerpSpeed));
        }
        // Particle scale follows the envelope, which drum and vox hits kick via SetValue.
        g.tunnel.particleScale = g.pSizeEnv.value;
        // LFO wobble is scaled by transitionProgress, which SetState resets to 0, so it fades in
        // after a stage change. With lerpSpeed 0.5 the weights run 0, 0.5, 0.75, and so on,
        // because progress is updated after it is used here.
        g.tunnel.tunnelRadius.x = g.baseTunnelRadiusX + Lerpy(0, g.radiusXLFO.value, g.transitionProgress);
        g.tunnel.tunnelRadius.y = g.baseTunnelRadiusY + Lerpy(0, g.radiusYLFO.value, g.transitionProgress);
      
        g.transitionProgress = Lerpy(g.transitionProgress, 1, lerpSpeed);
    }

    private void _UpdateHyperspaceControlGroup(HyperspaceControlGroup g) {
        // Angle follows the LFO when it has amplitude; otherwise it eases at a fixed rate of 0.5,
        // regardless of lerpSpeed.
        if (g.angleLFO.amplitude > 0) {
            g.hyperspace.angle = g.angleLFO.value;
        }
        else {
            g.hyperspace.angle = Lerpy(g.hyperspace.angle, g.angleTgt, 0.5f);
        }
        
        g.hyperspace.angleSpread = Lerpy(g.hyperspace.angleSpread, g.angleSpreadTgt, lerpSpeed);
        g.hyperspace.everyOther = Mathf.Max(1, g.everyOtherTgt);
        g.hyperspace.fogFraction = Mathf.Clamp01(Lerpy(g.hyperspace.fogFraction, g.fogFractTgt, lerpSpeed));
        g.hyperspace.tunnelLength = Lerpy(g.hyperspace.tunnelLength, g.tunnelLengthTgt, lerpSpeed);
        g.hyperspace.radius = Lerpy(g.hyperspace.radius, g.radiusTgt, lerpSpeed);
        g.hyperspace.radiusSpread = Lerpy(g.hyperspace.radiusSpread, g.radiusSpreadTgt, lerpSpeed);
        g.hyperspace.speed = Lerpy(g.hyperspace.speed, g.speedTgt, lerpSpeed);
        g.hyperspace.splatBlend = Lerpy(g.hyperspace.splatBlend, g.blendTgt, lerpSpeed);
        g.hyperspace.textureAlpha = Lerpy(g.hyperspace.textureAlpha, g.alphaTgt, lerpSpeed);
        g.hyperspace.lineWidth = Lerpy(g.hyperspace.lineWidth, g.widthTgt, lerpSpeed);
        g.hyperspace.lineLength = Lerpy(g.hyperspace.lineLength, g.lengthTgt, lerpSpeed);
    }

    /// <summary>
    /// Turning an effect on only records the state, and Update starts applying it next frame.
    /// Turning it off re-applies the current stage once for every matching entry in effectVis,
    /// restoring the targets and direct values the effect changed.
    /// </summary>
    public void OnFxChange(CarInputEffect id, bool value) {
        if (!fxState.ContainsKey(id))
            fxState.Add(id, false);
        fxState[id] = value;

        foreach(var fxVis in pSetting.effectVis) {
            if (fxVis.effect != id) continue;
            if (!value) {
                // the effect has been turned off, so restore the stage settings
                SetState(pSetting);
            }
        }
    }
    
    /// <summary>
    /// Runs every frame while the effect is on. The effect strength is orientation magnitude times
    /// staticAmount, clamped to ±1. For example, a magnitude of 0.8 and staticAmount of 2 give 1.6,
    /// which clamps to 1.
    /// </summary>
    private void _FxUpdate(CarEffectVisualisation v) {
        float staticAmtAlpha = Mathf.Clamp(cOrientation.magnitude * v.staticAmount, -1.0f, 1.0f);
        
        _FxChangeTunnelParams(v.particleTunnelParams, cgParticleTunnel, staticAmtAlpha);
        _FxChangeTunnelParams(v.lineTunnelParams, cgLineTunnel, staticAmtAlpha);
        _FxChangeHyperspaceParams(v.hyperspaceParams, cgHyperspace, staticAmtAlpha);

        defaultFluidImpMagnitude = v.fluidImpulseMagnitude;
        // Zero or negative damping in the effect means keep the current fluid damping.
        if (v.fluidDamping > 0) {
            fluid.damping = v.fluidDamping;
        }
        
        if (v.fluidHeightDamping > 0) {
            fluid.heightDamping = v.fluidHeightDamping;
        }

        // Effects can arm the emitters but never disarm them; beats are held at 1 or more.
        hoops.armed = hoops.armed || v.armHoops;
        if (v.armHoops) {
            hoops.beats = Mathf.Max(v.hoopBeats, 1);
        }
        dali.armed = dali.armed || v.armDali;
        if (v.armDali) {
            dali.beats = Mathf.Max(v.daliBeats, 1);
        }

        // These are static fields on CarTickWiggle, so they are shared by every instance.
        // Orientation y and x scale them by ten times the axis value; for example, y = 0.1 leaves
        // the stage origin unchanged.
        CarTickWiggle.origin = pSetting.ticks.tickOrigin * (cOrientation.y * 10);
        CarTickWiggle.wiggleAmplitude = (pSetting.ticks.wiggleAmplitude + v.tickParams.wiggleAmplitude) * (cOrientation.x * 10);
        CarTickWiggle.wiggleSpeed = Mathf.Max(v.tickParams.wiggleSpeed, pSetting.ticks.wiggleSpeed);
        kickClock.trailTime = Mathf.Max(pSetting.ticks.trailTime, v.tickParams.trailTime);
        kickClock.armed = kickClock.armed || v.armTicks;
    }
    
    /// <summary>
    /// Some fields are written straight to the tunnel each frame, scaled by amt or blended 90%
    /// toward the effect value. Others only replace a target, which Update then eases toward.
    /// Direct writes are partly pulled back by the next Update before this runs again.
    /// </summary>
    private void _FxChangeTunnelParams(CarEffectVisTunnelParams p, CarTunnelControlGroup g, float amt) {
        if (p.changeNormalFeather) {
            g.tunnel.normalFeather = Mathf.Lerp(g.tunnel.normalFeather, p.normalFeather * amt, 0.9f);
        }
        if (p.changeParticleRadius) {
            g.particleRadiusTgt = p.particleRadius;
        }
        if (p.changeRotateSpeed) {
            g.tunnel.angleSpeed = p.tunnelRotateSpeed * amt;
        }
        if (p.changeEveryOther) {
            g.tunnel.everyOther = Mathf.Max(1, p.everyOther);
        }
        if (p.changeLineeness) {
           g.tunnel.lineeness = p.lineeness;
        }
        if (p.changeDisplacement) {
            g.displacementTgt = p.displacement;
        }
        if (p.changeRadius) {
            g.tunnel.tunnelRadius = Vector2.Lerp(g.tunnel.tunnelRadius, p.tunnelRadius, 0.9f);
        }
        if (p.changeSides) {
            g.tunnel.sides = p.tunnelSides;
        }
        if (p.changeModFraction) {
            // A zero orientation gives modFraction 1, a magnitude of 1 gives 0.5, and 2 or more
            // gives 0; the stage resets it to 1.
            g.tunnel.modFraction = Mathf.Clamp01(1.0f - cOrientation.magnitude * 0.5f);
        }
        if (p.changeLength) {
            g.lengthTgt = p.tunnelLength;
        }
        if (p.changeTex) {
            _SetTextureSettingsForTunnel(g, p.particleTunnelTex);
        }
    }
    
    private void _FxChangeHyperspaceParams(CarEffectVisHyperspaceParams p, HyperspaceControlGroup g, float amt) {
        if (p.changeRadius) {
            g.radiusTgt = p.radius;
        }
        if (p.changeRadiusSpread) {
            g.radiusSpreadTgt = p.radiusSpread;
        }
        if (p.changeAngleSpread) {
            g.angleSpreadTgt = p.angleSpread;
        }
        if (p.changeWidth) {
            g.widthTgt = p.width;
        }
        if (p.changeLength) {
            g.lengthTgt = p.length;
        }
        if (p.changeTunnelLength) {
            g.tunnelLengthTgt = p.tunnelLength;
        }
        if (p.controllerToAngle) {
            // Maps orientation x from -1..1 onto an angle from 0 to about 2π. For example, x = 0
            // gives π and x = 1 gives 2π, capped at 6.28.
            g.angleTgt = Mathf.Min(6.28f, Mathf.Max(0, (cOrientation.x + 1) * Mathf.PI));
        }
        if (p.changeTex) {
            _SetTextureSettingsForHyperspace(g, p.hyperspaceTex);
        }
    }
    
    /// <summary>
    /// The float value is floored to a channel, so 2.7 becomes channel 2. The count is incremented
    /// before matching, even when no hit uses that channel.
    /// </summary>
    public void onDrumPlay(float value) {
        int ch = Mathf.FloorToInt(value);
        if (!drumChannelCount.ContainsKey(ch)) {
            drumChannelCount.Add(ch, 0);
        }
        drumChannelCount[ch]++;
        foreach(var hit in pSetting.drumHits) {
            if (hit.channel != ch)
                continue;
            // A beatInterval of 0 fires on every hit. An interval of 4 fires only on the 4th, 8th,
            // and later hits of that channel.
            if (hit.beatInterval != 0 && drumChannelCount[ch] % hit.beatInterval != 0)
                continue;
            
            if (hit.triggerDali)
                dali.trigger();
            if (hit.rotateDali)
                dali.rotate();
            if (hit.triggerHoop)
                hoops.trigger();
            if (hit.triggerKick)
                kickClock.newTick();
            if (hit.triggerFluid) {
                // The impulse lands at a random point in the unit circle. Its strength is the
                // larger of the hit's and default magnitudes, times orientation magnitude, so a
                // zero orientation adds none.
                Vector2 cUnitCircle = UnityEngine.Random.insideUnitCircle;
                fluid.addImpulse(
                    cUnitCircle.x,
                    cUnitCircle.y,
                    Mathf.Max(hit.fluidImpulseMagnitude, defaultFluidImpMagnitude) * cOrientation.magnitude,
                    0.04f);
            }

           
            // Picks new random splat rows across the texture height for both rows.
            if (hit.resetTunnelSplatRow) {
                cgSolidTunnel.tunnelTex.splatRowA = UnityEngine.Random.Range(0, cgSolidTunnel.tunnelTex.height);
                cgSolidTunnel.tunnelTex.splatRowB = UnityEngine.Random.Range(0, cgSolidTunnel.tunnelTex.height);
            }
            if (hit.resetSkyboxSplatRow) {
                skyboxTex.splatRowA = UnityEngine.Random.Range(0, skyboxTex.height);
                skyboxTex.splatRowB = UnityEngine.Random.Range(0, skyboxTex.height);
            }

            // A zero size or alpha in a hit means leave that envelope untouched; a positive one
            // kicks the envelope to that value.
            if (hit.tunnelAlpha > 0) {
                solidBeatAlpha.SetValue(hit.tunnelAlpha);
            }
            
            if (hit.particleSize > 0) {
                cgParticleTunnel.pSizeEnv.SetValue(hit.particleSize);
            }
            
            if (hit.lineSize > 0) {
                cgLineTunnel.pSizeEnv.SetValue(hit.lineSize);
            }
        }
    }
    
    /// <summary>
    /// Same trigger handling as onDrumPlay, but with no per-channel counter or beatInterval; every
    /// matching vox hit fires each time.
    /// </summary>
    public void onVoxPlay(float value) {
        int ch = Mathf.FloorToInt(value);
    foreach(var hit in pSetting.voxHits) {
            if (hit.channel != ch)
                continue;
            
            if (hit.triggerDali)
                dali.trigger();
            if (hit.rotateDali)
                dali.rotate();
            if (hit.triggerHoop)
                hoops.trigger();
            if (hit.triggerKick)
                kickClock.newTick();
            if (hit.triggerFluid) {
                Vector2 cUnitCircle = UnityEngine.Random.insideUnitCircle;
                fluid.addImpulse(
                    cUnitCircle.x,
                    cUnitCircle.y,
                    Mathf.Max(hit.fluidImpulseMagnitude, defaultFluidImpMagnitude) * cOrientation.magnitude,
                    0.04f);
            }
            
            if (hit.resetTunnelSplatRow) {
                cgSolidTunnel.tunnelTex.splatRowA = UnityEngine.Random.Range(0, cgSolidTunnel.tunnelTex.height);
                cgSolidTunnel.tunnelTex.splatRowB = UnityEngine.Random.Range(0, cgSolidTunnel.tunnelTex.height);
            }

            if (hit.resetSkyboxSplatRow) {
                skyboxTex.splatRowA = UnityEngine.Random.Range(0, skyboxTex.height);
                skyboxTex.splatRowB = UnityEngine.Random.Range(0, skyboxTex.height);
            }

            if (hit.tunnelAlpha > 0) {
                solidBeatAlpha.SetValue(hit.tunnelAlpha);
            }
            
            if (hit.particleSize > 0) {
                cgParticleTunnel.pSizeEnv.SetValue(hit.particleSize);
            }
            
            if (hit.lineSize > 0) {
                cgLineTunnel.pSizeEnv.SetValue(hit.lineSize);
            }
        }
    }
    
    public void SetState(CarStageSettings tSetting)
    {
        // transitionTime must be copied before the outer sphere is set, because its tweens read
        // this field.
        if (transitionTime != tSetting.transitionTime) {
            transitionTime = tSetting.transitionTime;
        }
        if (lerpSpeed != tSetting.lerpSpeed) {
            lerpSpeed = tSetting.lerpSpeed;
        }
        
        defaultFluidImpMagnitude = tSetting.defaultFluidImpulseMagnitude;
        // Restores fluid damping from this component's defaults, not from the stage, undoing
        // effect overrides.
        fluid.damping = defaultFluidDamping;
        fluid.heightDamping = defaultFluidHeightDamping;

        // The transition impulse fires only when tSetting differs from the stage already applied.
        // Re-applying the current stage, as OnFxChange does, adds no kick.
        if (tSetting.triggerFluidTransition && pSetting != tSetting) {
            fluid.addImpulse(0.0f, 1.0f, 10.0f, 0.04f);
        }

        _SetStageForOuterSphere(tSetting.outerSphere);
        _SetStageForParticleTunnel(cgParticleTunnel, tSetting.particleTunnel);
        _SetStageForParticleTunnel(cgLineTunnel, tSetting.lineTunnel);
        _SetStageForHyperspace(cgHyperspace, tSetting.hyperspace);
        
        kickClock.armed = tSetting.ticks.active;
        kickClock.tickGradient = tSetting.ticks.tickGradient;
        kickClock.trailTime = tSetting.ticks.trailTime;
        CarTickWiggle.wiggleAmplitude = tSetting.ticks.wiggleAmplitude;
        CarTickWiggle.wiggleSpeed = tSetting.ticks.wiggleSpeed;
        CarTickWiggle.wiggleDirection = tSetting.ticks.wiggleDirection;
        CarTickWiggle.origin = tSetting.ticks.tickOrigin;

        hoops.armed = tSetting.hoops.active;
        hoops.SetLibrary(tSetting.hoops.sources);
        hoops.beats = tSetting.hoops.beats;
        // A zero hoopScale means tween back to unit scale over one second.
        if (tSetting.hoops.hoopScale.magnitude > 0) {
            hoops.transform.DOScale(tSetting.hoops.hoopScale, 1.0f).SetEase(Ease.InOutSine);
        }
        else {
            hoops.transform.DOScale(Vector3.one, 1.0f).SetEase(Ease.InOutSine);
        }
        
        dali.armed = tSetting.dali.active;
        dali.SetLibrary(tSetting.dali.sources);
        dali.emitterRadius = tSetting.dali.radius;
        dali.emitterMaxRadius = tSetting.dali.maxRadius;
        dali.beats = tSetting.dali.beats;
        dali.randomiseRotation = tSetting.dali.randomiseRotation;
        dali.rotationRange = tSetting.dali.rotationRange;
        dali.randomiseScale = tSetting.dali.randomiseScale;
        dali.scaleRange = tSetting.dali.scaleRange;
        dali.scaleTime = tSetting.dali.scaleTime;
        dali.flightRotation = tSetting.dali.flightRotation;
        
        stateNumber = tSetting.stageNumber;
        // Assigned last so the comparison above still sees the previous stage.
        pSetting = tSetting;
    }

    /// <summary>
    /// Scales the skybox sphere and blends its textures over transitionTime. A texture change also
    /// runs a fixed 5-second tween that sets the texture speed from skyboxTransitionCurve, floored
    /// and kept at 1 or more.
    /// </summary>
    public void _SetStageForOuterSphere(CarOuterSphereSettings tOuterSphere) {
        float r = tOuterSphere.radius;
        skyboxSphere.transform.DOScale(new Vector3(r, r, r), transitionTime).SetEase(Ease.InOutQuad);
        
        skyboxTex.SetBlendOverTime(tOuterSphere.texSettings.blend, transitionTime);
        skyboxTex.splatBlack = tOuterSphere.texSettings.splatBlack;
        skyboxTexLFO.speed = tOuterSphere.texSettings.blendLFOSpeed;

        // Compared before the textures are assigned below, so this detects a change of texture.
        if (skyboxTex.splatTextureA != tOuterSphere.texSettings.texA ||
            skyboxTex.splatTextureB != tOuterSphere.texSettings.texB)
        {
            DOVirtual.Float(0, 1, 5,
                (float val) => {
                    skyboxTex.speed = Mathf.FloorToInt(Mathf.Max(1, (skyboxTransitionCurve.Evaluate(val))));
                    skyboxTex.speed = Mathf.FloorToInt(Mathf.Max(1, (skyboxTransitionCurve.Evaluate(val))));
                });
        }
        
        // Null textures in the settings keep the current ones.
        if (tOuterSphere.texSettings.texA != null) {
            skyboxTex.splatTextureA = tOuterSphere.texSettings.texA;
        }
        if (tOuterSphere.texSettings.texB != null) {
            skyboxTex.splatTextureB = tOuterSphere.texSettings.texB;
        }

        skyboxTex.alpha = tOuterSphere.texSettings.alpha;
        skyboxSphere.SetActive(tOuterSphere.visible);
    }
    
    /// <summary>
    /// Only sets targets, which Update eases toward. It also resets modFraction and the LFO
    /// fade-in.
    /// </summary>
    public void _SetStageForParticleTunnel(CarTunnelControlGroup g, ParticleTunnelSettings s) {
        g.tunnel.modFraction = 1.0f;
        g.displacementTgt = s.displacement;
        g.radiusXTgt = s.radiusX;
        g.radiusYTgt = s.radiusY;
        _UpdateLFOSettings(g.radiusXLFO, s.radiusXSettings);
        _UpdateLFOSettings(g.radiusYLFO, s.radiusYSettings);
        g.fogFractTgt = s.fogFraction;
        g.normalFeatherTgt = s.normalFeather;
        g.particleRadiusTgt = s.particleRadius;
        g.particleScaleTgt = s.particleMaxScale;
        g.particleRadiusTgt = s.particleRadius;
        g.linenessTgt = s.lineenes;
        g.angleOffsetTgt = s.rotation;
        g.angleSpeedTgt = s.rotationSpeed;
        // The floors keep at least three sides and an everyOther of 1 or more.
        g.sidesTgt = Mathf.Max(3f, s.sides);
        g.everyOtherTgt = Mathf.Max(1, s.everyOther);
        // Speed scales with tempo and the beats setting, at least 0.2. For example, a TEMPO of 120
        // and 4 beats gives 120/3600 × 4 ≈ 0.133, which Update then clamps to 0..1.
        g.speedTgt = (CarMain.TEMPO / 3600.0f) * Mathf.Max(s.beats, 0.2f);
        g.lengthTgt = s.length;
        g.transitionProgress = 0;
       
        _SetTextureSettingsForTunnel(g, s.texSettings);

        // The renderer is toggled only when the tunnel object has one.
        if (g.tunnelGO.GetComponent<Renderer>() != null) {
            g.tunnelGO.GetComponent<Renderer>().enabled = s.visible;
        }
    }

    public void _SetStageForHyperspace(HyperspaceControlGroup g, CarHyperspaceSettings s) {
        g.hyperspace.mirror = s.mirror;
        g.hyperspace.modFraction = 1.0f;
        g.radiusTgt = s.radius;
        g.radiusSpreadTgt = s.radiusSpread;
        // Fog fraction is held at 0.1 or more for hyperspace.
        g.fogFractTgt = Mathf.Max(0.1f, s.fogFraction);
        g.lengthTgt = s.length;
        g.tunnelLengthTgt = s.tunnelLength;
        g.widthTgt = s.width;
        g.everyOtherTgt = Mathf.Max(1, s.everyOther);
        g.speedTgt = s.speed;
        g.lengthTgt = s.length;
        g.angleTgt = s.angle;
        g.angleSpreadTgt = s.angleSpread;
        _UpdateLFOSettings(g.angleLFO, s.angleLFOSettings);
        g.transitionProgress = 0;
        _SetTextureSettingsForHyperspace(g, s.texSettings);

        if (g.tunnelGO.GetComponent<Renderer>() != null) {
            g.tunnelGO.GetComponent<Renderer>().enabled = s.visible;
        }
    }

    public void _UpdateLFOSettings(CarLFO lfo, TunnelLFOSettings s) {
        lfo.amplitude = s.amplitude;
        lfo.speed = s.lfoSpeed;
        lfo.type = s.type;
        // Reset runs after the new amplitude, speed and type are set, so the LFO restarts with
        // them.
        lfo.Reset();
    }
    
    public void _SetTextureSettingsForTunnel(CarTunnelControlGroup g, CarTunnelTextureSettings t) {
        g.alphaTgt = t.alpha;
        
        g.blendLFO.speed = t.blendLFOSpeed;
        // With a stopped LFO the blend jumps straight to its value, rather than easing from an old
        // LFO position.
        if (g.blendLFO.speed == 0) {
            g.tunnel.splatBlend = t.blend;
        }
        g.blendLFO.Reset();
        g.blendTgt = t.blend;

        // A texture is swapped only when the new one is non-null and different; row speeds are
        // clamped to 0..100.
        if (g.tunnel.splatTextureA != t.texA && t.texA != null) {
            g.tunnel.splatTextureA = t.texA;
        }
        
        if (g.tunnel.splatTextureB != t.texB && t.texB != null) {
            g.tunnel.splatTextureB = t.texB;
        }

        g.tunnel.splatRowASpeed = Mathf.Clamp(t.speedA, 0f, 100f);
        g.tunnel.splatRowBSpeed = Mathf.Clamp(t.speedB, 0f, 100f);
    }
    
    /// <summary>
    /// Same as the tunnel version, except that hyperspace has no blend LFO, so the blend is always
    /// eased via blendTgt.
    /// </summary>
    public void _SetTextureSettingsForHyperspace(HyperspaceControlGroup g, CarTunnelTextureSettings t) {
        g.alphaTgt = t.alpha;
        g.blendTgt = t.blend;

        if (g.hyperspace.splatTextureA != t.texA && t.texA != null) {
            g.hyperspace.splatTextureA = t.texA;
        }
        
        if (g.hyperspace.splatTextureB != t.texB && t.texB != null) {
            g.hyperspace.splatTextureB = t.texB;
        }

        g.hyperspace.splatRowASpeed = Mathf.Clamp(t.speedA, 0f, 100f);
        g.hyperspace.splatRowBSpeed = Mathf.Clamp(t.speedB, 0f, 100f);
    }

    /// <summary>
    /// Scales stage values by build progress. For example, 0.5 gives a rotation target of π. A
    /// scaleTunnelLength of 2 on a base length of 10 gives 10 + 0.5 × 2 × 10 = 20.
    /// </summary>
    public void OnBuildProgress(float value) {
        if (pSetting.buildProgress.rotateTunnel) {
            solidOfstTgt = value * Mathf.PI * 2;
        }
        
        if (pSetting.buildProgress.scaleTunnel > 0) {
            solidDispTgt = value * pSetting.buildProgress.scaleTunnel;
        }
        
        // Written directly, so Update then eases the feather back toward its target.
        if (pSetting.buildProgress.particleNormalFeather > 0) {
            cgParticleTunnel.tunnel.normalFeather = value * pSetting.buildProgress.particleNormalFeather;
        }

        if (pSetting.buildProgress.scaleTunnelLength > 0) {
            cgParticleTunnel.lengthTgt = pSetting.particleTunnel.length + value * pSetting.buildProgress.scaleTunnelLength * pSetting.particleTunnel.length;
            cgLineTunnel.lengthTgt = pSetting.lineTunnel.length + value * pSetting.buildProgress.scaleTunnelLength * pSetting.lineTunnel.length;
            cgHyperspace.tunnelLengthTgt = pSetting.hyperspace.tunnelLength + value * pSetting.buildProgress.scaleTunnelLength * pSetting.hyperspace.tunnelLength;
            cgHyperspace.lengthTgt = pSetting.hyperspace.length + value * pSetting.buildProgress.scaleTunnelLength * pSetting.hyperspace.length;
        }
    }

    public void OnOrganFilterChange(float value) {
        // Maps the filter value linearly into displacement from 0 to 0.8. For example, 300 or less
        // gives 0, 2800 gives 0.4, and 5300 or more gives 0.8.
        float alpha = Mathf.Clamp01((value - 300.0f)/ 5000.0f )* 0.8f;
        if (pSetting.particleTunnel.organFilterToDisplacement) {
            cgParticleTunnel.displacementTgt = alpha;
        }
        if (pSetting.lineTunnel.organFilterToDisplacement) {
            cgLineTunnel.displacementTgt = alpha;
        }
    }
    
    public void OnControlOrientation(Vector3 orient) {
        cOrientation = orient;
    }

    /// <summary>
    /// Eases a toward b by t, but snaps to b once the gap is under 1% of a. For example, a = 100
    /// and b = 99.5 returns 99.5, while a = 10, b = 0, t = 0.5 returns 5. When a is zero or
    /// negative the threshold is not positive, so the snap never fires.
    /// </summary>
    private float Lerpy(float a, float b, float t) {
        if (Mathf.Abs(a - b) < a * 0.01f) return b;
        return Mathf.Lerp(a, b, t);
    }
}
