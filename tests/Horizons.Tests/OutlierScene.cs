/*
 * Builds the full outlier scene graph in code. Every part goes under the root through Add with its
 * settings, and the constructor then wires the parts to each other, to BonoboMain and to the six
 * stage controllers. Once all parts exist, a reflection pass fills each still-null public
 * BonoboMain or BonoboLights field under the root, so components never wired by hand still get the
 * shared main and lights. Tests then call Start, steer with FlyTo, and talk to the main audio
 * patch through Ctx, Send, Received and Sent; Logged searches the messages collected since
 * construction.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The outlier scene's objects as the scene holds them: built under one inactive root, wired, then
// woken together; Start runs on the first step.
class OutlierScene {
    /// <summary>
    /// Every part is parented here, so one SetActive on this root wakes the whole scene.
    /// </summary>
    public readonly GameObject root = new GameObject("Outlier");
    /// <summary>
    /// Every message Unity logs after construction, searched by Logged.
    /// </summary>
    public readonly List<string> log = new List<string>();
    public BonoboMain main;
    public Hv_outlier_main_AudioLib heavy;
    public Hv_outlier_swells_AudioLib swells;
    public Hv_outlier_flock_AudioLib flock;
    public Controller controller;
    public GameObject cameraGroup, camera;
    public BonoboStageTriggerManager portals;
    public BonoboStageTrigger portalPrefab;
    public BonoboSteer steering;
    public BonoboBorderGrid borderGrid;
    public BonoboLights lights;
    public BonoboPoles poles;
    public BonoboUnderwaterLights underwaterLights;
    public BonoboSands sands;
    public BonoboTerrain terrain;
    public Bonobocean ocean;
    public BonoboGlowWave glowWave;
    public BoidParams boidParams;
    public MultiGPUBoids boids;
    public SphericalGPUBoids flocking, attractor, rave;
    public BonoboidsGroupManager groups;
    public BonoboidsTexture boidTexture;
    public BonoboidsGPU boidsGPU;
    public BonoboAttractorTrail trail;
    public BonoboEnvironmentParticles dust;
    public BonoboTrails flowLines;
    public BonoboJellyfishes jellyfish;
    public BonoboJellyfishTendrils tendrils;
    public BonoboInstructions instructions;
    public TextMeshPro instructionText;
    public Animator animator;
    public ScreenFader fader;

    /// <summary>
    /// One shader serves every material and shader field in the scene.
    /// </summary>
    public static readonly Shader Shader = Shader.Find("Outlier");

    /// <summary>
    /// Parents under root unless another parent is given, keeping local transform values. It
    /// returns a component the new object already has, such as its Transform, instead of adding a
    /// second.
    /// </summary>
    public T Add<T>(string name, Transform parent = null) where T : Component {
        var go = new GameObject(name);
        go.transform.SetParent(parent ?? root.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Gives the part a MeshRenderer with its own material and a BonoboIlluminated tied to lights,
    /// so lights must be built before any part that goes through here.
    /// </summary>
    public T Illuminated<T>(string name) where T : Component {
        T c = Add<T>(name);
        (c.GetComponent<MeshRenderer>() ?? c.gameObject.AddComponent<MeshRenderer>()).material = new Material(Shader);
        c.gameObject.AddComponent<BonoboIlluminated>().lights = lights;
        return c;
    }

    /// <summary>
    /// A two-key gradient from one colour to the other, fully opaque throughout.
    /// </summary>
    static Gradient Fade(Color from, Color to) {
        var g = new Gradient();
        g.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) }, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        return g;
    }

    /// <summary>
    /// Four vertices and four triangles over them: a small closed tetrahedron, used as the greeble
    /// mesh.
    /// </summary>
    public static Mesh Cube() {
        var mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
        mesh.triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };
        return mesh;
    }

    /// <summary>
    /// Each stage is built inactive, tied to main and given its id and colour-based settings: light
    /// colours at full and half strength, gradients from black or toward white, and a sand scale of
    /// id + 1 (1 for the intro, 6 for stage 5).
    /// </summary>
    T Stage<T>(int id, Color colour) where T : StageController {
        T stage = Add<T>(typeof(T).Name);
        stage.gameObject.SetActive(false);
        stage.main = main;
        stage.stageId = id;
        stage.lightColours = new List<Color> { colour, colour * 0.5f };
        stage.attractorColorGradient = Fade(Color.black, colour);
        stage.sandColourSettings = new BonoboNormalColourSettings { scale = Vector3.one * (id + 1) };
        stage.terrainColourSettings = new BonoboNormalColourSettings { scale = Vector3.one };
        stage.bonoboidTextureDefault = new Texture2D(1, 1);
        stage.bonoboidTextureAttractorMode = new Texture2D(1, 1);
        stage.bottomSkyColor = Fade(Color.black, colour);
        stage.topSkyColor = Fade(colour, Color.white);
        stage.stageTriggerInterval = 16;
        stage.triggerStartY = 5f;
        return stage;
    }

    public OutlierScene() {
        Application.logMessageReceived += (text, stack, type) => log.Add(text);
        // The root goes inactive before any part is added, so no part wakes partway through the
        // build.
        root.SetActive(false);
        main = Add<BonoboMain>("Main");

        heavy = Add<Hv_outlier_main_AudioLib>("HeavyMain");
        swells = Add<Hv_outlier_swells_AudioLib>("HeavySwells");
        flock = Add<Hv_outlier_flock_AudioLib>("HeavyFlock");

        cameraGroup = new GameObject("CameraGroup");
        cameraGroup.transform.SetParent(root.transform, false);
        camera = Add<Camera>("Camera", cameraGroup.transform).gameObject;
        // The MainCamera tag lets Camera.main find this camera.
        camera.tag = "MainCamera";
        // The controller shares the camera group that steering moves.
        controller = Add<Controller>("Controller", cameraGroup.transform);

        lights = Add<BonoboLights>("Lights");
        lights.colourPalette = new List<Color> { Color.red };
        // Both sky gradients share one empty Gradient instance.
        lights.bottomSkyColor = lights.topSkyColor = new Gradient();
        lights.attractorCrossfadeSpeed = 0.5f;
        glowWave = Add<BonoboGlowWave>("GlowWave");

        // Sands goes through Illuminated, which needs the lights built above.
        sands = Illuminated<BonoboSands>("Sands");
        sands.xSteps = sands.zSteps = 4;
        sands.shader = Shader;
        sands.width = 50; sands.front = 100; sands.back = -20;
        sands.noiseFrequency = 0.05f; sands.noiseScale = 2f;

        terrain = Add<BonoboTerrain>("Terrain");
        terrain.gameObject.AddComponent<MeshRenderer>();
        terrain.horizontalDivisions = terrain.verticalDivisions = 16;
        // All three terrain shaders are the one scene shader.
        terrain.terrainShader = terrain.setHeightShader = terrain.clearHeightShader = Shader;
        terrain.front = 100; terrain.back = -20; terrain.left = -100; terrain.right = 100;
        terrain.noiseFrequency = 0.1f; terrain.noiseLacunarity = 2f; terrain.noiseScale = 10f; terrain.terraceStepMin = terrain.terraceStepMax = 1f;

        ocean = Add<Bonobocean>("Ocean");
        ocean.camera = camera;
        ocean.xSteps = ocean.zSteps = 3;
        ocean.shader = ocean.skirtShader = Shader;
        ocean.lights = lights;
        // Linear curves: front runs from 0 to 100 and width stays 50 across the curve's 0..1
        // range.
        ocean.front = AnimationCurve.Linear(0f, 0f, 1f, 100f);
        ocean.width = AnimationCurve.Linear(0f, 50f, 1f, 50f);
        ocean.noiseFrequency = 0.05f; ocean.noiseScale = 1f; ocean.noiseTimeScale = 0.01f;
        ocean.underwaterFalloff = 10f;

        poles = Add<BonoboPoles>("Poles");
        poles.back = -10; poles.front = 150; poles.fadeFront = 140; poles.fadeFraction = 0.1f;
        poles.left = -20; poles.right = 20; poles.minHeight = 4; poles.maxHeight = 8;
        poles.pulseIntensity = 1f; poles.pulseSmoothing = 0.5f; poles.dissipation = 0.9f; poles.baseIntensity = 0.2f; poles.baseSmoothing = 1f;
        underwaterLights = Add<BonoboUnderwaterLights>("UnderwaterLights");
        underwaterLights.top = -5; underwaterLights.bottom = -30; underwaterLights.left = -20; underwaterLights.right = 20;
        underwaterLights.front = 150; underwaterLights.back = -10; underwaterLights.fadeFraction = 0.1f;
        underwaterLights.pulseIntensity = 1f; underwaterLights.pulseSmoothing = 0.5f; underwaterLights.dissipation = 0.9f;

        portalPrefab = Add<BonoboStageTrigger>("Portal");
        portalPrefab.particleRing = Add<ParticleSystem>("Ring", portalPrefab.transform);
        portalPrefab.particleTrail = Add<ParticleSystem>("Trail", portalPrefab.transform);
        portalPrefab.triggerZDistance = 3f;
        // The prefab itself sits at y −1000; the trigger manager is given it as
        // stageTriggerPrefab.
        portalPrefab.transform.position = new Vector3(0, -1000, 0);
        portals = Add<BonoboStageTriggerManager>("Portals");
        portals.stageTriggerPrefab = portalPrefab.gameObject;
        // Empty trigger lists for the manager to fill.
        portals.availableStageTriggers = new List<BonoboStageTrigger>();
        portals.flyingStageTriggers = new List<BonoboStageTrigger>();
        portals.allStageTriggers = new List<BonoboStageTrigger>();
        portals.triggerLibraryLength = 3;

        borderGrid = Add<BonoboBorderGrid>("BorderGrid");
        borderGrid.particles = Add<ParticleSystem>("BorderParticles");
        borderGrid.gridObject = Add<MeshRenderer>("Grid").gameObject;
        borderGrid.gridObject.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader);
        steering = Add<BonoboSteer>("Steering");
        steering.cameraGroup = cameraGroup;
        steering.playerAvatar = new GameObject("Avatar");
        steering.borderGrid = borderGrid;
        steering.xLimit = 20; steering.yLimitLow = 2; steering.yLimitHigh = 42;
        steering.cameraLerpStrength = 1f;
        // The border grid and the steering refer to each other.
        borderGrid.steer = steering;

        boidParams = Add<BoidParams>("BoidParams");
        boidParams.NUM_BOIDS = 16;
        boidParams.WORLD_SIZE = boidParams.SPAWN_SIZE = Vector3.one * 10;
        var debugParticles = Add<ParticleSystem>("BoidDebug");
        // Three spherical simulations share the scene's BoidParams and debug particles;
        // boids.sources below maps one source type to each.
        flocking = Spherical("FlockingSpherical", debugParticles);
        attractor = Spherical("Attractor", debugParticles);
        rave = Spherical("RaveSpherical", debugParticles);

        var groupList = new List<BonoboidsGroup>();
        // Five groups, shared by MultiGPUBoids and the group manager.
        for (int i = 0; i < 5; i++) groupList.Add(Add<BonoboidsGroup>("Group" + i));
        boids = Add<MultiGPUBoids>("Boids");
        boids.boidParams = boidParams;
        boids.debugPSystem = debugParticles;
        boids.childSimulations = new List<GPUBoidsSource>();
        boids.updatePositionsShader = boids.updateVelocitiesShader = boids.updateNormalsShader = Shader;
        boids.sources = new[] {
            new MultiGPUBoidsSource { type = MultiGPUBoids.SourceType.FlockingSpherical, sourceObject = flocking.gameObject },
            new MultiGPUBoidsSource { type = MultiGPUBoids.SourceType.Attractor, sourceObject = attractor.gameObject },
            new MultiGPUBoidsSource { type = MultiGPUBoids.SourceType.RaveSpherical, sourceObject = rave.gameObject },
        };
        boids.groups = groupList;
        boids.terrain = terrain;
        boids.sands = sands;
        boids.sourceATransform = Add<BonoboidSourceTransform>("SourceA").transform;
        boids.sourceBTransform = Add<BonoboidSourceTransform>("SourceB").transform;
        // Add returns the object's existing Transform here, so SourceC is a plain transform.
        boids.sourceCTransform = Add<Transform>("SourceC");

        boidTexture = Add<BonoboidsTexture>("BoidTexture");
        boidTexture.boidParams = boidParams;
        boidTexture.shader = Shader;
        trail = Add<BonoboAttractorTrail>("AttractorTrail");
        trail.trailTransform = Add<Transform>("TrailHead", trail.transform);
        var line = Add<LineRenderer>("TrailLine", trail.transform);
        line.material = new Material(Shader);
        line.gameObject.AddComponent<BonoboIlluminated>().lights = lights;
        // The trail's line is lit in line-renderer mode.
        line.GetComponent<BonoboIlluminated>().mode = BonoboIlluminated.RendererMode.LineRendererMode;
        groups = Add<BonoboidsGroupManager>("Groups");
        groups.textures = boidTexture;
        groups.boidSource = boids;
        groups.cameraGroup = cameraGroup;
        groups.groups = groupList;
        groups.attractorTrail = trail;
        groups.attractorLeaderBoids = attractor;
        // The flock is not captured to the camera at the start.
        groups.flockCapturedToCamera = false;

        boidsGPU = Illuminated<BonoboidsGPU>("BoidsGPU");
        boidsGPU.boidParams = boidParams;
        boidsGPU.shader = Shader;
        boidsGPU.textureGenerator = boidTexture;
        boidsGPU.sourceTransformA = boids.sourceATransform.GetComponent<BonoboidSourceTransform>();
        boidsGPU.sourceTransformB = boids.sourceBTransform.GetComponent<BonoboidSourceTransform>();
        boidsGPU.sourceBoids = boids;
        boidsGPU.glowWave = glowWave;
        // The illuminator is the one Illuminated just added.
        boidsGPU.illuminator = boidsGPU.GetComponent<BonoboIlluminated>();
        boidsGPU.GetComponent<MeshRenderer>().material = new Material(Shader);

        dust = Add<BonoboEnvironmentParticles>("Dust");
        dust.particleShader = Shader;
        dust.camera = camera;
        dust.glowWave = glowWave;
        dust.particleCount = 10;
        dust.bounds = 50;
        dust.illuminator = dust.gameObject.AddComponent<BonoboIlluminated>();

        flowLines = Add<BonoboTrails>("FlowLines");
        flowLines.trailCount = 4; flowLines.pointsPerTrail = 8; flowLines.lifetime = 100; flowLines.lineWidth = 0.5f;
        flowLines.trailShader = flowLines.moveBackShader = flowLines.setHeadShader = Shader;
        flowLines.steering = steering;
        flowLines.camera = camera;
        flowLines.spawnZ = 100;
        flowLines.illuminator = flowLines.gameObject.AddComponent<BonoboIlluminated>();

        jellyfish = Add<BonoboJellyfishes>("Jellyfish");
        tendrils = Add<BonoboJellyfishTendrils>("Tendrils");
        jellyfish.tendrils = tendrils;
        jellyfish.underwaterLights = underwaterLights;
        jellyfish.jellyfishCount = 2; jellyfish.radialSteps = 4; jellyfish.lengthSteps = 3;
        jellyfish.jellyfishShader = Shader;
        jellyfish.profileCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        jellyfish.bulgeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        jellyfish.speedScale = 0.005f; jellyfish.speedDissipation = 0.9f;
        // Jellyfish and tendrils refer to each other.
        tendrils.jellyfishes = jellyfish;
        tendrils.tendrilsPerJellyfish = 2; tendrils.pointsPerTendril = 4; tendrils.constraintIterations = 2;
        tendrils.minLength = tendrils.maxLength = 1f; tendrils.maxY = 1f;
        tendrils.tendrilsShader = tendrils.tendrilSetBaseShader = tendrils.tendrilDistanceConstraintShader = Shader;
        tendrils.tendrilIntegratePositionShader = tendrils.tendrilUpdateVelocityShader = Shader;

        instructions = Add<BonoboInstructions>("Instructions");
        instructionText = Add<TextMeshPro>("InstructionText");
        instructions.instructionTextChanger = instructionText.gameObject.AddComponent<SmoothTextChanger>();
        instructions.controllerGO = new GameObject("ControllerModel");
        instructions.controllerGO.transform.SetParent(root.transform, false);
        Add<MeshRenderer>("Body", instructions.controllerGO.transform).material = new Material(Shader);
        instructions.controllerTexDefault = new Texture2D(1, 1);
        instructions.controllerTexMainButton = new Texture2D(1, 1);

        animator = Add<Animator>("Animated");
        fader = Add<ScreenFader>("Fader");
        fader.overlay = fader.gameObject.AddComponent<CanvasGroup>();

        main.heavy = heavy;
        main.heavySwells = swells;
        main.heavyFlock = flock;
        main.progressIndicator = Add<Text>("Progress");
        // Only the Animator's object is listed as animatable.
        main.animatableElements = new List<GameObject> { animator.gameObject };
        main.stageTriggerManager = portals;
        main.steering = steering;
        main.lights = lights;
        main.poles = poles;
        main.underwaterLights = underwaterLights;
        main.sands = sands;
        main.terrain = terrain;
        main.ocean = ocean;
        main.glowWave = glowWave;
        main.boidGroups = groups;
        main.boidTexture = boidTexture;
        main.boids = boidsGPU;
        main.environmentParticles = dust;
        main.trails = flowLines;
        main.jellyfish = jellyfish;
        main.instructions = instructions;
        // The sky goes through Illuminated, which is safe here because lights was built earlier.
        main.sky = Illuminated<BonoboSky>("Sky");
        // Sand and seafloor greebles sit on the sands surface; pillar and terrain greebles sit on
        // the terrain.
        main.sandGreebles = Greebles("SandGreebles", sands.gameObject);
        main.pillarGreebles = Greebles("PillarGreebles", terrain.gameObject);
        main.terrainGreebles = Greebles("TerrainGreebles", terrain.gameObject);
        main.seafloorGreebles = Greebles("SeafloorGreebles", sands.gameObject);
        main.intro = Stage<BonoboIntroController>(0, Color.white);
        main.stage1 = Stage<BonoboStage1Controller>(1, Color.red);
        main.stage2 = Stage<BonoboStage2Controller>(2, new Color(0, 1, 0));
        main.stage3 = Stage<BonoboStage3Controller>(3, new Color(0, 0, 1));
        main.stage4 = Stage<BonoboStage4Controller>(4, Color.yellow);
        main.stage5 = Stage<BonoboStage5Controller>(5, Color.cyan);
        // Only stage 5 gets the Y gradient for the attractor light colour.
        main.stage5.attractorLightColorGradientY = Fade(Color.black, Color.white);

        // Includes inactive children (true), so the inactive stages are filled too. It runs after
        // every part exists, and because only null fields are set, assignments already made above
        // are kept.
        foreach (var c in root.GetComponentsInChildren<Component>(true)) {
            foreach (var f in c.GetType().GetFields()) {
                if (f.FieldType == typeof(BonoboMain) && f.GetValue(c) == null) f.SetValue(c, main);
                if (f.FieldType == typeof(BonoboLights) && f.GetValue(c) == null) f.SetValue(c, lights);
            }
        }
        // Cross-references the reflection pass cannot fill, because their types are not BonoboMain
        // or BonoboLights.
        poles.sands = sands; poles.terrain = terrain; poles.ocean = ocean;
        lights.poles = poles;
        lights.underwaterLights = underwaterLights;
        underwaterLights.lightManager = lights;
        sands.glowWave = terrain.glowWave = glowWave;
        terrain.ocean = ocean;
    }

    /// <summary>
    /// A spherical simulation of radius 5 on the shared params, debug particles and shader.
    /// </summary>
    SphericalGPUBoids Spherical(string name, ParticleSystem debugParticles) {
        var s = Add<SphericalGPUBoids>(name);
        s.boidParams = boidParams;
        s.debugPSystem = debugParticles;
        s.childSimulations = new List<GPUBoidsSource>();
        s.updatePositionsShader = s.updateVelocitiesShader = s.updateNormalsShader = Shader;
        s.sphereRadius = 5;
        return s;
    }

    /// <summary>
    /// Greebles made of the tetrahedron mesh on the given surface, between front 100 and back −10
    /// and left −30 and right 30, with a centre margin of 5.
    /// </summary>
    BonoboSandGreeblesSingleMesh Greebles(string name, GameObject surface) {
        var g = Add<BonoboSandGreeblesSingleMesh>(name);
        g.meshes = new List<Mesh> { Cube() };
        g.meshesStatic = new List<Mesh>();
        g.surfaceGO = surface;
        g.glowWave = glowWave;
        g.material = new Material(Shader);
        g.front = 100; g.back = -10; g.left = -30; g.right = 30; g.centerMargin = 5;
        return g;
    }

    // Wakes the scene and runs Start; the tutorial plays only when a test asks for it.
    public OutlierScene Start(bool tutorial = false) {
        // Set before the root wakes; Unity does not call Start or Update on a disabled component.
        instructions.enabled = tutorial;
        root.SetActive(true);
        // This single step lets every component's Start run.
        UnityEngine.StandIn.Player.Step();
        return this;
    }

    /// <summary>
    /// Context of the main patch, shared by Send, Received and Sent.
    /// </summary>
    public IntPtr Ctx => Patch.Of(heavy);

    /// <summary>
    /// Substring match against any message logged so far.
    /// </summary>
    public bool Logged(string text) => log.Exists(l => l.Contains(text));

    // The player flies to this point (x, height) and the rig follows.
    public void FlyTo(float x, float y) {
        // z is always 0; one step lets steering act on the new target.
        steering.target = new Vector3(x, y, 0);
        UnityEngine.StandIn.Player.Step();
    }

    // The main patch sends a message; the wrapper hands it on at the next Update.
    public void Send(string name, float value) {
        Patch.hv_standin_send(Ctx, name, value);
        UnityEngine.StandIn.Player.Step();
    }

    /// <summary>
    /// Latest value the patch context holds for the parameter's id.
    /// </summary>
    public float Received(Hv_outlier_main_AudioLib.Parameter p) => Patch.Received(Ctx, (uint)p).value;
    /// <summary>
    /// How many times the event's id shows as received on the patch context.
    /// </summary>
    public uint Sent(Hv_outlier_main_AudioLib.Event e) => Patch.Received(Ctx, (uint)e).count;

    // The patch moves the piece to a state: intro is 0, stages 1 to 5.
    public void EnterState(int state) => Send("current_state", state);
}
