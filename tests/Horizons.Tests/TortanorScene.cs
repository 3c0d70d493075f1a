/*
 * Builds the tortanor scene in code under one inactive root, wiring each component's references
 * and tuning values, then activates the root so the components start with every field set. Tests
 * read the parts back through the public fields. They drive the scene with static helpers that set
 * GvrController's orientation and button and advance the Player: Point aims, Hold and Click press,
 * Drag and Ignite carry, and PassStillness and AtChapterOne walk through the intro and the first
 * gate. The controller sits at the origin, so a point's position is also the direction Point aims
 * along.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;

// The tortanor scene as the engine loads it: the controller at the origin looking along +z, the
// stillness target ahead, each chapter's five panels in a row above it, the music and noise
// patches, the cave's colours and sky, the fader and the ambience.
class TortanorScene {
    /// <summary>
    /// The stillness target sits 6 ahead of the controller on the z axis. Flames respawn at
    /// SpawnAt, lower and slightly nearer.
    /// </summary>
    public static readonly Vector3 TargetAt = new Vector3(0f, 0f, 6f);
    public static readonly Vector3 SpawnAt = new Vector3(0f, -1.5f, 5f);

    public TortanorModel model;
    public TortanorManager manager;
    public TortanorStillnessController stillness;
    public TortanorStillnessVModel stillnessView;
    public TortanorRing ring;
    public TextMeshPro targetText, hintText;
    public TortanorChapter1Controller chapter1;
    public TortanorChapter2Controller chapter2;
    public TortanorChapter3Controller chapter3;
    public readonly TortanorXYPanel[,] panels = new TortanorXYPanel[3, 5];
    public readonly TortanorChapterBaseView[] views = new TortanorChapterBaseView[3];
    public TortanorFlameManager flames;
    public TortanorChapterHint hint;
    public TortanorFlameHint flameHint;
    public Hv_horizons_tortanor_AudioLib music;
    public Hv_horizons_tortanor_noise_AudioLib noise;
    public HeavyTortanorInterface musicFront;
    public SHColorManager colors;
    public SHMesh mesh;
    public PreethamSky sky;
    public SHColorPalette[] palettes;
    public CanvasGroup overlay;
    public AudioSource ambience;
    public GvrAudioSource speaker;

    public TortanorScene() {
        var root = new GameObject("Tortanor");
        // The root stays inactive until the end of the constructor, so no component's Awake or
        // OnEnable runs before its fields are assigned.
        root.SetActive(false);
        model = root.AddComponent<TortanorModel>();
        manager = root.AddComponent<TortanorManager>();
        Transform controller = Add<Controller>(root, "Controller", Vector3.zero).transform;
        Add<TortanorTargeter>(root, "Targeter", Vector3.zero);

        var mainText = Add<TortanorMainTextVModel>(root, "MainText", Vector3.zero);
        var intro = Add<TortanorIntroController>(root, "Intro", Vector3.zero);
        intro.mainText = mainText;
        intro.runes = Add<TortanorChapterRunes>(root, "Runes", Vector3.zero);
        // The intro's 2 of runes plus its 0.5 enter delay fit inside the 3 that AtChapterOne runs
        // before PassStillness.
        intro.runes.introDuration = 2f;
        intro.sceneEnterDelay = 0.5f;

        stillness = Add<TortanorStillnessController>(root, "Stillness", Vector3.zero);
        // The controller and its view model share one object and reference each other. The flames,
        // target, text and animator all read this view model.
        stillnessView = stillness.gameObject.AddComponent<TortanorStillnessVModel>();
        stillnessView.controller = stillness;
        stillness.view = stillnessView;
        stillness.model = model;
        // Movement is smoothed at rate 5 in both directions between thresholds 0.1 and 1.
        // TortanorRuleTests checks movement against these ranges.
        stillness.smoothAttack = stillness.smoothDecay = 5f;
        stillness.minThreshold = 0.1f;
        stillness.maxThreshold = 1f;
        BuildTarget(root);

        chapter1 = Add<TortanorChapter1Controller>(root, "Chapter1", Vector3.zero);
        chapter2 = Add<TortanorChapter2Controller>(root, "Chapter2", Vector3.zero);
        chapter3 = Add<TortanorChapter3Controller>(root, "Chapter3", Vector3.zero);
        chapter1.model = chapter2.model = chapter3.model = model;
        BuildChapter<TortanorChapter1View>(root, controller, 0);
        BuildChapter<TortanorChapter2View>(root, controller, 1);
        BuildChapter<TortanorChapter3View>(root, controller, 2);

        flames = Add<TortanorFlameManager>(root, "Flames", Vector3.zero);
        flames.model = model;
        flames.manager = manager;
        flames.controller = stillness;
        flames.viewModel = stillnessView;
        // The prefab is built under an inactive parent, so its own components stay inactive.
        flames.flamePrefab = FlamePrefab();
        BuildHint(root);
        BuildAudio(root);
        BuildCave(root);

        // The fader is built last, on its own object, so a test can destroy it alone to run the
        // exit without it.
        overlay = Add<CanvasGroup>(root, "Fader", Vector3.zero);
        overlay.gameObject.AddComponent<ScreenFader>().overlay = overlay;
        root.SetActive(true);
    }

    public static T Add<T>(GameObject parent, string name, Vector3 position) where T : Component {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        // Parenting with worldPositionStays false and then setting position places the object in
        // world space, whatever the parent's transform.
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Each particle system is placed at its parent's position.
    /// </summary>
    static ParticleSystem Particles(GameObject parent, string name) => Add<ParticleSystem>(parent, name, parent.transform.position);

    void BuildTarget(GameObject root) {
        var box = Add<BoxCollider>(root, "Target", TargetAt);
        // A 2 × 2 box, 0.2 deep, centred 6 ahead of the controller, tagged so the stillness code
        // can recognise it.
        box.size = new Vector3(2f, 2f, 0.2f);
        box.tag = "TortanorTarget";
        var target = box.gameObject.AddComponent<TortanorStillnessTarget>();
        target.model = stillnessView;
        target.graphic = new GameObject("Graphic").transform;
        target.graphic.SetParent(box.transform, false);
        target.targetCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        target.minScale = 0.05f;
        target.maxScale = 0.2f;
        target.minSpeed = 10f;
        target.maxSpeed = 90f;
        ring = target.ring = Add<TortanorRing>(box.gameObject, "Ring", TargetAt);
        ring.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Tortanor/Ring"));
        // The animator starts at SpawnAt rather than at the target.
        Add<TortanorTargetAnimator>(box.gameObject, "Animator", SpawnAt).model = stillnessView;
        targetText = Add<TextMeshPro>(box.gameObject, "Text", TargetAt);
        var title = targetText.gameObject.AddComponent<SmoothTextChanger>();
        var text = targetText.gameObject.AddComponent<TortanorTargetText>();
        text.model = stillnessView;
        text.title = title;
    }

    // Chapter c's panels sit in a row at height 2.5 + c; each lights and drags a trigger.
    void BuildChapter<T>(GameObject root, Transform camera, int c) where T : TortanorChapterBaseView {
        var view = Add<T>(root, "View" + (c + 1), Vector3.zero);
        view.model = model;
        // c + 1 is cast to the chapter, so index c = 0 maps to enum value 1.
        view.chapter = (TortanorModel.Chapters)(c + 1);
        views[c] = view;
        // Chapter 2 uses four panels.
        for (int i = 0; i < (c == 1 ? 4 : 5); i++) {
            // Panels are 2 apart in x starting at -4, giving -4, -2, 0, 2 and 4, at height 2.5 + c
            // on the target's plane z = 6. Chapter 2 stops at x = 2, so panels[1, 4] and that
            // view's hotspot5 stay null.
            var panel = Add<TortanorXYPanel>(view.gameObject, "Hotspot" + (i + 1), new Vector3(-4f + 2f * i, 2.5f + c, 6f));
            panel.mode = TortanorXYPanel.Modes.XY;
            panel.maxOffset = 0.5f;
            panel.cameraTransform = camera;
            // Each trigger starts at its panel's centre with a rigidbody, a 0.5 box collider, the
            // TortanorTrigger tag and five particle systems.
            var trigger = Add<TortanorTrigger>(panel.gameObject, "Trigger", panel.transform.position);
            trigger.gameObject.AddComponent<SmoothFollow>();
            trigger.gameObject.AddComponent<Rigidbody>();
            trigger.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            trigger.tag = "TortanorTrigger";
            trigger.circle = Add<SpriteRenderer>(trigger.gameObject, "Circle", panel.transform.position);
            trigger.pxAttract = Particles(trigger.gameObject, "Attract");
            trigger.pxAbsorb = Particles(trigger.gameObject, "Absorb");
            trigger.pxFlame = Particles(trigger.gameObject, "Flame");
            trigger.pxBurst = Particles(trigger.gameObject, "Burst");
            trigger.pxLit = Particles(trigger.gameObject, "Lit");
            var ignite = panel.gameObject.AddComponent<TortanorXYIgniteAnim>();
            // A 1-second linear ignite animation. Ignite waits 2 after release, which is longer.
            ignite.animateDuration = 1f;
            ignite.easeValue = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            panels[c, i] = panel;
        }
        view.hotspot1 = panels[c, 0];
        view.hotspot2 = panels[c, 1];
        view.hotspot3 = panels[c, 2];
        view.hotspot4 = panels[c, 3];
        view.hotspot5 = panels[c, 4];
    }

    GameObject FlamePrefab() {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var flame = Add<TortanorFlame>(prefabs, "Flame", Vector3.zero);
        GameObject go = flame.gameObject;
        go.AddComponent<Rigidbody>();
        // Two sphere colliders: a solid one stored as rayCollider, and a trigger one stored as
        // triggerCollider.
        flame.rayCollider = go.AddComponent<SphereCollider>();
        var touch = go.AddComponent<SphereCollider>();
        touch.isTrigger = true;
        flame.triggerCollider = touch;
        go.AddComponent<TortanorFollowController>().smoothing = 8f;
        go.AddComponent<TortanorRayFollower>();
        flame.pxSpit = Particles(go, "Spit");
        flame.glow = Add<SpriteRenderer>(go, "Glow", Vector3.zero);
        flame.thresDistToTarget = 0.1f;
        // With idleTimeout 10, TortanorRuleTests finds an idle flame unchanged after 9 and timed
        // out after 11.
        flame.idleTimeout = 10f;
        var trail = Add<TortanorFlameTrail>(go, "Trail", Vector3.zero);
        trail.flame = flame;
        trail.trail = trail.gameObject.AddComponent<TrailRenderer>();
        trail.animOutDuration = 1f;
        return go;
    }

    void BuildHint(GameObject root) {
        hint = Add<TortanorChapterHint>(root, "Hint", Vector3.zero);
        hint.model = model;
        hint.channelActivityThreshold = 1f;
        hint.flameManager = flames;
        // BuildHint runs after BuildChapter and after the flames are made, because it reads
        // panels[0, 0] and flames.
        hint.firstTrigger = panels[0, 0].GetComponentInChildren<TortanorTrigger>(true).transform;
        hintText = Add<TextMeshPro>(root, "HintText", Vector3.zero);
        hint.title = hintText.gameObject.AddComponent<SmoothTextChanger>();
        flameHint = hint.flameHint = Add<TortanorFlameHint>(root, "FlameHint", Vector3.zero);
        flameHint.trail = flameHint.gameObject.AddComponent<TrailRenderer>();
        flameHint.glow = Add<SpriteRenderer>(flameHint.gameObject, "Glow", Vector3.zero);
        flameHint.hintDuration = 1f;
    }

    void BuildAudio(GameObject root) {
        music = Add<Hv_horizons_tortanor_AudioLib>(root, "Music", Vector3.zero);
        // HeavyTortanorInterface shares the Music object with the patch. BuildCave hands it to the
        // environment and the illuminator, so BuildAudio must run first.
        musicFront = music.gameObject.AddComponent<HeavyTortanorInterface>();
        music.gameObject.AddComponent<AudioSource>();
        var shim = music.gameObject.AddComponent<TortanorHeavyControlShim>();
        shim.model = model;
        shim.samples = new List<AudioClip> { Patch.Clip("coral", 1, 0.5f, -0.5f) };
        noise = Add<Hv_horizons_tortanor_noise_AudioLib>(root, "Noise", Vector3.zero);
        var sound = noise.gameObject.AddComponent<TortanorFlameSound>();
        sound.flameManager = flames;
        sound.tortanorModel = model;
        sound.heavy = noise;

        ambience = Add<AudioSource>(root, "Ambience", Vector3.zero);
        var spot = Add<TortanorSpotAudio>(root, "Spot", Vector3.zero);
        // Two clips of 4800 zero samples each, so the spot audio plays silence.
        spot.clips = new List<AudioClip> { Patch.Clip("drip", 1, new float[4800]), Patch.Clip("creak", 1, new float[4800]) };
        spot.radius = 4f;
        spot.interval = 1f;
        spot.intervalVariance = 0.5f;
        spot.armed = true;
        speaker = spot.speaker = Add<GvrAudioSource>(spot.gameObject, "Speaker", Vector3.zero);
        var background = ambience.gameObject.AddComponent<TortanorBackgroundAudio>();
        background.ambience = ambience;
        background.spots = new List<TortanorSpotAudio> { spot };
    }

    void BuildCave(GameObject root) {
        sky = Add<PreethamSky>(root, "Sky", Vector3.zero);
        sky.shader = Shader.Find("Tortanor/PreethamSky");
        sky.width = 16;
        mesh = Add<SHMesh>(root, "Cave", Vector3.zero);
        mesh.colors = new Color[56];
        mesh.emissionColors = new Color[28];
        mesh.material = new Material(Shader.Find("Tortanor/SHMesh"));
        mesh.sky = sky;
        Add<MeshRenderer>(mesh.gameObject, "Chunk", Vector3.zero);
        // Palette 0 is the base palette and 1 to 3 go to the chapters. Each sun starts at its own
        // angle: 0.5, 1, 1.2 and 1.4.
        palettes = new[] { Palette(Color.black, Color.white, 0.5f), Palette(Color.red, Color.yellow, 1f),
            Palette(new Color(0f, 1f, 0f), Color.cyan, 1.2f), Palette(new Color(0f, 0f, 1f), new Color(1f, 0f, 1f), 1.4f) };
        colors = mesh.gameObject.AddComponent<SHColorManager>();
        colors.model = model;
        colors.sky = sky;
        colors.colorPalette = palettes[0];
        colors.chapter1 = palettes[1];
        colors.chapter2 = palettes[2];
        colors.chapter3 = palettes[3];
        // The transition palette is white throughout, with its sun going from 0 to 0.1.
        colors.transPalette = Palette(Color.white, Color.white, 0f);

        var env = Add<TortanorEnvViewModel>(root, "Env", Vector3.zero);
        env.model = model;
        env.hvInterface = musicFront;
        env.progressSmooth = 5f;
        var illuminator = env.gameObject.AddComponent<TortanorIlluminator>();
        illuminator.viewModel = env;
        illuminator.colorManager = colors;
        illuminator.hvInterface = musicFront;
    }

    // A palette of every mesh group, from one colour at progress 0 to another at 1, its sun rising
    // from sunTheta by a tenth.
    public static SHColorPalette Palette(Color start, Color end, float sunTheta) {
        var palette = ScriptableObject.CreateInstance<SHColorPalette>();
        // One group per MeshID_Tortanor value, with the enum's integer as groupID, so every mesh
        // group id has an entry.
        foreach (MeshID_Tortanor id in Enum.GetValues(typeof(MeshID_Tortanor))) {
            var group = new SHColorItem { name = id.ToString(), groupID = (int)id, colorEmission = end };
            group.colorMain.SetKeys(new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            palette.groups.Add(group);
        }
        // Palette(Color.red, Color.yellow, 1f) gives a sun of 1 at progress 0, rising to 1.1 at
        // progress 1. Turbidity stays 3.
        palette.sunTheta = AnimationCurve.Linear(0f, sunTheta, 1f, sunTheta + 0.1f);
        palette.turbidity = AnimationCurve.Linear(0f, 3f, 1f, 3f);
        // The three fields share one flat curve instance at 1.
        palette.skyboxBrightness = palette.coefficientStrength = palette.sunScale = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        return palette;
    }

    // Turns the controller to look at a point.
    public static void Point(Vector3 at) {
        // LookRotation takes a direction. Because the controller is at the origin, aiming along a
        // point's position aims at the point.
        GvrController.Orientation = Quaternion.LookRotation(at);
    }

    // Points at what is there and presses the button, holding it down.
    public static void Hold(Vector3 at) {
        // A step between aiming and pressing lets the aim take effect before the button goes down.
        // The button is left pressed for the caller to release.
        Point(at);
        Player.Step();
        GvrController.ClickButton = true;
        Player.Step();
    }

    /// <summary>
    /// Presses and releases one step apart, wherever the controller already points.
    /// </summary>
    public static void Click() {
        GvrController.ClickButton = true;
        Player.Step();
        GvrController.ClickButton = false;
        Player.Step();
    }

    // Looks at the target and holds still until the gate opens the next chapter.
    public static void PassStillness() {
        Point(TargetAt);
        // With zero gyro, no motion is fed in while the controller rests on the target for 3.
        GvrController.Gyro = Vector3.zero;
        Player.Run(3f);
    }

    // Runs the intro and the first gate, to the start of chapter 1.
    public static TortanorScene AtChapterOne() {
        var scene = new TortanorScene();
        // 3 covers the intro's 2 of runes and its 0.5 enter delay before the gate.
        Player.Run(3f);
        PassStillness();
        return scene;
    }

    // Picks up the first flame, carries it to a chapter's panel and lets go, then waits while it
    // flies there and lights the panel.
    public void Ignite(int chapter, int panel) {
        // Always takes flames[0]. Aiming at the trigger for 0.5 while holding carries the flame
        // there, and the 2 after release outlasts the 1-second ignite animation.
        Hold(flames.flames[0].transform.position);
        Point(Trigger(chapter, panel).transform.position);
        Player.Run(0.5f);
        GvrController.ClickButton = false;
        Player.Run(2f);
    }

    // Takes hold of a lit panel's handle, points at a place for a second and lets go.
    public static void Drag(TortanorTrigger trigger, Vector3 to) {
        // Ends with the button released and one step taken, leaving the controller aimed at to.
        Hold(trigger.transform.position);
        Point(to);
        Player.Run(1f);
        GvrController.ClickButton = false;
        Player.Step();
    }

    /// <summary>
    /// Chapter and panel are 1-based, so Trigger(1, 1) is the trigger of panels[0, 0]. It is found
    /// even if inactive.
    /// </summary>
    public TortanorTrigger Trigger(int chapter, int panel) => panels[chapter - 1, panel - 1].GetComponentInChildren<TortanorTrigger>(true);
}
