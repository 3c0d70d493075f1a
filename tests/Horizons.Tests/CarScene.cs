/*
 * The constructor resets the world and routes every log message into log or thrown, depending on
 * whether it is an exception. It builds three stage settings and wires each component's references
 * to the others, all while the root is inactive so that nothing starts. Tests then call Open to
 * switch the root on for one frame, or Begin to also send and handle the patch's state 0. Param
 * and Send reach the patch's native context through Patch, and Touch sets GvrController's pad from
 * unit-circle points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

// The car scene's objects as the scene holds them, at a small size: the patch and its front end,
// the effect ring and its input, the visuals with their tunnels, fluid, emitters and ticks, the
// tutorial and CarMain. Everything is built under an inactive root that Open switches on.
class CarScene {
    public readonly GameObject root;
    public readonly List<string> log = new List<string>(), thrown = new List<string>();
    public readonly List<CarStageSettings> stages;
    public Hv_horizons_car_AudioLib patch;
    public HeavyCarInterface hvy;
    public CarUI ui;
    public CarUserInput ctrl;
    public CarVisualController vis;
    public CarEffectTutorial tutorial;
    public CarMain main;
    public GameObject container;
    public CarParticleTunnel particles, lines;
    public CarHyperspace hyperspace;
    public CarFluid fluid;
    public TunnelTexture skybox;
    public DaliEmitter dali, hoops;
    public CarClockTick ticks;

    public CarScene() {
        Player.Reset();
        root = new GameObject("Car");
        // Exceptions land in thrown and every other log type in log, each stored as its message.
        Application.logMessageReceived += (message, stack, type) =>
            (type == LogType.Exception ? thrown : log).Add(message);
        root.SetActive(false);
        // Stage 0 feeds the input and the visuals at the start; the three stages differ only in
        // their effect lists.
        stages = new List<CarStageSettings> {
            Stage(CarInputEffect.drum_break_on, CarInputEffect.delay_on),
            Stage(CarInputEffect.glitcher_on, CarInputEffect.solo_synth_on, CarInputEffect.organ_filter_on),
            Stage(CarInputEffect.delay_on),
        };

        GameObject heavy = Child(root, "Heavy");
        patch = heavy.AddComponent<Hv_horizons_car_AudioLib>();
        hvy = heavy.AddComponent<HeavyCarInterface>();
        hvy.heavyWrapper = patch;
        hvy.audioSource = heavy.GetComponent<AudioSource>();
        // One mono clip of two frames, for the front end to load.
        hvy.sampleList = new List<AudioClip> { Patch.Clip("kick", 1, 0.5f, -0.5f) };
        GameObject camera = Child(root, "Camera");
        // The MainCamera tag is what Camera.main looks up.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        ui = Child(root, "Ring").AddComponent<CarUI>();
        ui.segmentInnerRadius = 0.6f;
        ui.segmentOuterRadius = 1f;
        ui.buttonRadius = 0.3f;
        ctrl = Child(root, "Input").AddComponent<CarUserInput>();
        ctrl.controller = Child(root, "Controller");
        ctrl.textLabel = Child(root, "EffectLabel").AddComponent<TextMeshPro>();
        ctrl.ui = ui;
        ctrl.thumb = Child(root, "Thumb").AddComponent<CarUIThumb>();
        // Labels are the effect enum's names, in declaration order, one per value.
        ctrl.effectLabelLibrary = Enum.GetNames(typeof(CarInputEffect)).ToList();
        ctrl.orientations = new List<float> { 0, 0, 0, 0, 0, 0 };
        ctrl.currentStageSettings = stages[0];

        GameObject visuals = Child(root, "Visuals");
        fluid = Child(root, "Fluid").AddComponent<CarFluid>();
        // Resolution 8 and two advection steps keep the fluid work small.
        fluid.simulationResolution = 8;
        fluid.advectionSteps = 2;
        container = Child(root, "Scene");
        // The container stays inactive after Open, so the tunnels and hyperspace under it start
        // only once something switches it on; CarMain holds it as sceneContainer.
        container.SetActive(false);
        particles = Tunnel("Particles");
        lines = Tunnel("Lines");
        hyperspace = Child(container, "Hyperspace").AddComponent<CarHyperspace>();
        hyperspace.horizontalDivisions = hyperspace.verticalDivisions = 8;
        hyperspace.splatTextureA = hyperspace.splatTextureB = Splat();
        hyperspace.fluid = fluid;
        skybox = Texture("Skybox");
        dali = Emitter("Dali", "Shapes");
        hoops = Emitter("Hoops", "Rings");
        ticks = Child(root, "Ticks").AddComponent<CarClockTick>();
        ticks.tickSource = Child(root, "Tick");
        Child(ticks.tickSource, "Trail").AddComponent<TrailRenderer>().material = new Material(Shader.Find("Trail"));
        ticks.end = new Vector3(0, 0, 10);

        vis = visuals.AddComponent<CarVisualController>();
        vis.pSetting = stages[0];
        vis.fluid = fluid;
        vis.solidBeatAlpha = visuals.AddComponent<CarSimpleEnv>();
        vis.skyboxTex = skybox;
        vis.skyboxTexLFO = visuals.AddComponent<CarLFO>();
        vis.skyboxSphere = Child(root, "Sphere");
        // A linear curve from (0, 1) to (1, 1), so it gives 1 across that range.
        vis.skyboxTransitionCurve = AnimationCurve.Linear(0, 1, 1, 1);
        vis.cgSolidTunnel.tunnelTex = Texture("SolidTunnel");
        vis.cgParticleTunnel = Group(particles);
        vis.cgLineTunnel = Group(lines);
        vis.cgHyperspace.tunnelGO = hyperspace.gameObject;
        vis.cgHyperspace.hyperspace = hyperspace;
        vis.cgHyperspace.angleLFO = visuals.AddComponent<CarLFO>();
        vis.hoops = hoops;
        vis.dali = dali;
        vis.kickClock = ticks;

        tutorial = Child(root, "Tutorial").AddComponent<CarEffectTutorial>();
        // The tutorial's texts are the first nine tutorial state names.
        tutorial.text = Enum.GetNames(typeof(CarTutorialState)).Take(9).ToList();
        tutorial.controller = ctrl.controller.transform;
        tutorial.labelContainer = Child(root, "LabelContainer").transform;
        tutorial.label = Child(tutorial.labelContainer.gameObject, "TutorialLabel");
        tutorial.label.AddComponent<TextMeshPro>();
        tutorial.label.GetComponent<MeshRenderer>().material = new Material(Shader.Find("TextMeshPro/Distance Field"));
        tutorial.hintText = Child(root, "Hint").AddComponent<TextMeshPro>();
        tutorial.hintArrow = Child(root, "Arrow").AddComponent<Image>();
        tutorial.efx = ctrl;

        main = Child(root, "CarMain").AddComponent<CarMain>();
        main.sceneContainer = container;
        main.tutorial = tutorial;
        main.stageSettings = stages;
        main.hvy = hvy;
        main.ctrl = ctrl;
        main.visuals = vis;
        main.ManualDeactivateList = new List<GameObject>();
    }

    /// <summary>
    /// Read anew through Patch.Of on each use.
    /// </summary>
    public IntPtr Ctx => Patch.Of(patch);
    public string TutorialText => tutorial.label.GetComponent<TextMeshPro>().text;

    // The last value the patch received for a parameter.
    public float Param(Hv_horizons_car_AudioLib.Parameter p) => Patch.Received(Ctx, (uint)p).value;

    // A message from the patch, handled on the next frame.
    public void Send(string name, float value) => Patch.hv_standin_send(Ctx, name, value);

    public void Open() {
        root.SetActive(true);
        Player.Step();
    }

    // Opens the scene and lets the patch start its first stage.
    public void Begin() {
        Open();
        // The state 0 message is handled by the Step that follows, not at Send.
        Send("state", 0f);
        Player.Step();
    }

    public static CarStageSettings Stage(params CarInputEffect[] effects) {
        // Every list and sub-setting set here gets an empty or small value, with a 2 second
        // transition and a length of 10 for both tunnels.
        var s = ScriptableObject.CreateInstance<CarStageSettings>();
        s.effects = effects.ToList();
        s.hoops.sources = s.dali.sources = "";
        s.ticks.tickGradient = new Gradient();
        s.drumHits = new List<CarDrumHitSettings>();
        s.voxHits = new List<CarDrumHitSettings>();
        s.effectVis = new List<CarEffectVisualisation>();
        s.particleTunnel.length = s.lineTunnel.length = 10f;
        s.transitionTime = 2f;
        return s;
    }

    // Touches the pad at a point of the unit circle, (0, 0) at its centre.
    public static void Touch(Vector2 p) {
        GvrController.IsTouching = true;
        // y is flipped: (0, 0) gives (0.5, 0.5), (1, 0) gives (1, 0.5) and (0, 1) gives (0.5, 0);
        // AtAngle(0) is (-0.8, 0), which lands at (0.1, 0.5).
        GvrController.TouchPos = new Vector2((p.x + 1f) / 2f, 1f - (p.y + 1f) / 2f);
    }

    // The pad point under the ring's angle (the thumb is drawn mirrored in x).
    public static Vector2 AtAngle(float angle) => new Vector2(-0.8f * Mathf.Cos(angle), 0.8f * Mathf.Sin(angle));

    public static GameObject Child(GameObject parent, string name) {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale as they are, rather
        // than adjusting them to keep its world pose.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static Texture2D Splat() {
        var tex = new Texture2D(4, 4);
        // All 16 pixels are white; this texture serves as both splat textures of every tunnel, of
        // each TunnelTexture and of the hyperspace.
        tex.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
        return tex;
    }

    CarParticleTunnel Tunnel(string name) {
        var t = Child(container, name).AddComponent<CarParticleTunnel>();
        // Tunnels sit under the inactive container and share the one fluid.
        t.horizontalDivisions = t.verticalDivisions = 8;
        t.splatTextureA = t.splatTextureB = Splat();
        t.fluid = fluid;
        return t;
    }

    TunnelTexture Texture(string name) {
        var t = Child(root, name).AddComponent<TunnelTexture>();
        // These 8 by 8 textures hang from the root, not the container, so they start when the root
        // opens.
        t.width = t.height = 8;
        t.splatTextureA = t.splatTextureB = Splat();
        return t;
    }

    DaliEmitter Emitter(string name, string library) {
        var e = Child(root, name).AddComponent<DaliEmitter>();
        e.library = new List<GameObject>();
        // Four pooled objects, an empty library list, and a child named after the library that
        // holds two plain children, A and B.
        e.POOL_SIZE = 4;
        e.end = new Vector3(0, 0, 10);
        GameObject shapes = Child(e.gameObject, library);
        Child(shapes, "A");
        Child(shapes, "B");
        return e;
    }

    CarTunnelControlGroup Group(CarParticleTunnel t) {
        GameObject go = t.gameObject;
        return new CarTunnelControlGroup {
            tunnelGO = go, tunnel = t, pSizeEnv = go.AddComponent<CarSimpleEnv>(),
            blendLFO = go.AddComponent<CarLFO>(), radiusXLFO = go.AddComponent<CarLFO>(), radiusYLFO = go.AddComponent<CarLFO>(),
        };
    }
}
