using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class TortanorTests {
    /// <summary>
    /// Holds every logged message in order; the full-run test reads the analytics state events back
    /// out of it.
    /// </summary>
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Holds only Error and Exception messages, so one empty assertion covers everything a run
    /// logged as a failure.
    /// </summary>
    readonly List<string> errors = new List<string>();

    /// <summary>
    /// xUnit builds a fresh instance for each fact, so Player.Reset runs before every test and the
    /// lists start empty.
    /// </summary>
    public TortanorTests() {
        Player.Reset();
        Application.logMessageReceived += (message, stack, type) => {
            log.Add(message);
            if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
        };
    }

    /// <summary>
    /// Steps at most 600 frames and stops as soon as the condition holds, then asserts it, so a
    /// condition that is never reached fails the test instead of hanging it. For example, if done
    /// first returns true after 40 steps, the loop ends at i = 40 and the assert passes.
    /// </summary>
    static void StepUntil(System.Func<bool> done) {
        for (int i = 0; i < 600 && !done(); i++) Player.Step();
        Assert.True(done());
    }

    /// <summary>
    /// Sums the absolute red, green and blue differences and ignores alpha. For example, (1, 0, 0)
    /// against (0.99, 0.005, 0) sums to 0.015, which is under 0.02 and passes.
    /// </summary>
    static void Near(Color expected, Color actual) {
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.02f, expected + " != " + actual);
    }

    /// <summary>
    /// Passes when the straight-line distance between the two vectors is below 0.01.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) {
        Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
    }

    /// <summary>
    /// Reads the last value a component's patch received for a parameter. The parameter arrives
    /// boxed and is cast straight to uint, so it must be a uint or an enum backed by uint; this
    /// lets enums from either audio library be passed.
    /// </summary>
    static float Received(MonoBehaviour patch, object parameter) => Patch.Received(Patch.Of(patch), (uint)parameter).value;

    [Fact]
    public void TheExperienceRunsFromTheIntroThroughEachChapterAndItsStillnessOpensTheMenu() {
        var loaded = new List<string>();
        // Records every scene that loads, and gives the boot scene a Bootloader with a loading
        // text, so the run can go on to the menu that is asserted at the end.
        SceneManager.sceneLoaded += (loadedScene, mode) => {
            loaded.Add(loadedScene.name);
            if (loadedScene.name == Main.BootScene) new GameObject("Bootloader").AddComponent<Bootloader>().loadingText = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
        };
        var scene = new TortanorScene();
        // Holding the pointer on the target for three seconds has to bring the manager into
        // Stillness.
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(3f);
        Assert.Equal(TortanorManager.States.Stillness, scene.manager.currentState);

        // Each chapter cycle passes stillness, forces every control to completion, waits, and
        // clicks the target to go on to the next chapter.
        TortanorScene.PassStillness();
        scene.chapter1.DebugProgressAll();
        Player.Run(0.5f);
        TortanorScene.Click();
        TortanorScene.PassStillness();
        scene.chapter2.DebugProgressAll();
        Player.Run(0.5f);
        TortanorScene.Click();
        TortanorScene.PassStillness();
        scene.chapter3.DebugProgressAll();
        // After the third chapter, pointing away from the target shows "end" rather than "next".
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        Player.Run(1f);
        Assert.Equal("end", scene.targetText.text);
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(0.5f);
        TortanorScene.Click();

        // Keeps only analytics state messages and takes the text between the first and second '='
        // with any trailing '}' trimmed. A message ending in "=Chapter1}" therefore yields
        // "Chapter1".
        string[] states = log.Where(l => l.StartsWith("Analytics event tortanorState")).Select(l => l.Split('=')[1].TrimEnd('}')).ToArray();
        Assert.Equal(new[] { "Stillness", "Chapter1", "PostChapter", "Stillness", "Chapter2", "PostChapter",
            "Stillness", "Chapter3", "PostChapter", "Stillness" }, states);
        // A finished cycle sets the completion flag and wraps the chapter back to Chapter1.
        Assert.True(scene.model.chapterCycleComplete.Value);
        Assert.Equal(TortanorModel.Chapters.Chapter1, scene.model.chapter.Value);

        // Stillness after a full cycle sends To_end at 1, raises the overlay above half and lowers
        // the ambience below half, and half a second later the Menu scene has loaded.
        TortanorScene.PassStillness();
        Assert.Equal(1f, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.To_end), 2);
        Assert.True(scene.overlay.alpha > 0.5f);
        Assert.True(scene.ambience.volume < 0.5f);
        Player.Run(0.5f);
        Assert.Equal(new[] { "Boot", "Menu" }, loaded);
        Assert.Empty(errors);
    }

    [Fact]
    public void HoldingStillOnTheTargetOpensTheChapterWithItsColoursAndSound() {
        var scene = new TortanorScene();
        // Pointing away while the gyro reports rotation keeps the "point here" prompt, full
        // movement and a black palette.
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        GvrController.Gyro = new Vector3(0f, 2f, 0f);
        Player.Run(5f);
        Assert.Equal("point here", scene.targetText.text);
        Assert.Equal(1f, scene.stillnessView.movement.Value);
        Assert.Equal(Color.black, scene.mesh.colors[0]);

        // On the target the prompt changes, but the chapter only starts once the gyro is zeroed
        // and movement has fallen to 0.
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(1f);
        Assert.Equal("point and be still", scene.targetText.text);
        GvrController.Gyro = Vector3.zero;
        StepUntil(() => scene.stillnessView.movement.Value == 0f);
        Assert.True(scene.ring.material.GetFloat("_Alpha") > 0.9f);
        // When movement reaches 0 the ring is almost fully opaque and To_chapter_1 has been sent
        // at 1.
        Assert.Equal(1f, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.To_chapter_1));

        // Once Chapter1 starts, the palette turns red and the first flame rests in Out.
        StepUntil(() => scene.manager.currentState == TortanorManager.States.Chapter1);
        Assert.Equal(Color.red, scene.mesh.colors[0]);
        Assert.Equal(TortanorFlame.States.Out, scene.flames.flames[0].state.Value);
    }

    /// <summary>
    /// Reads up to five panel slots for a 1-based chapter and skips empty slots, so the array is as
    /// long as that chapter has panels: four for chapter 2 and five for chapters 1 and 3 in these
    /// tests.
    /// </summary>
    bool[] Shown(TortanorScene scene, int chapter) =>
        Enumerable.Range(0, 5).Select(i => scene.panels[chapter - 1, i]).Where(p => p != null).Select(p => p.gameObject.activeSelf).ToArray();

    [Fact]
    public void ChapterOneRevealsItsControlsInThreeActsAndCompletesWithAllFive() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        var view = scene.views[0];
        // After the intro only the first panel is shown.
        Player.Run(3.5f);
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene, 1));

        // As asserted, hotspot 1 values of y 0.5 and 0.1 reveal nothing more, while 0.9 opens
        // panels two and three together.
        view.OnHotspot1Changed(new Vector2(0f, 0.5f));
        view.OnHotspot1Changed(new Vector2(0f, 0.1f));
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene, 1));
        view.OnHotspot1Changed(new Vector2(0f, 0.9f));
        Assert.Equal(new[] { true, true, true, false, false }, Shown(scene, 1));

        // Hotspots 2 and 3 open the last two panels.
        view.OnHotspot2Changed(new Vector2(0.5f, 0f));
        view.OnHotspot3Changed(new Vector2(0f, 0.5f));
        Assert.Equal(new[] { true, true, true, true, true }, Shown(scene, 1));
        // Four touched hotspots are not enough; the chapter ends only after the fifth, and it
        // takes one step for the manager to move to PostChapter.
        view.OnHotspot4Changed(new Vector2(0.5f, 0f));
        Assert.Equal(TortanorManager.States.Chapter1, scene.manager.currentState);
        view.OnHotspot5Changed(new Vector2(0f, 0.5f));
        Player.Step();
        Assert.Equal(TortanorManager.States.PostChapter, scene.manager.currentState);
    }

    [Fact]
    public void ChaptersTwoAndThreeShowTheirControlsAndCompleteWithAllFiveChannels() {
        var scene = new TortanorScene();
        // The manager is disabled so the chapters are played by hand; completed counts Complete
        // events from both chapters.
        scene.manager.enabled = false;
        int completed = 0;
        scene.chapter2.Complete += () => completed++;
        scene.chapter3.Complete += () => completed++;

        scene.model.SetChapter(TortanorModel.Chapters.Chapter2);
        scene.chapter2.Play();
        Player.Run(3.5f);
        // Chapter 2 opens three of its four panels, and the fourth appears after three hotspot
        // changes.
        Assert.Equal(new[] { true, true, true, false }, Shown(scene, 2));
        scene.views[1].OnHotspot1Changed(Vector2.one);
        scene.views[1].OnHotspot2Changed(Vector2.one);
        scene.views[1].OnHotspot3Changed(Vector2.one);
        Assert.Equal(new[] { true, true, true, true }, Shown(scene, 2));
        // The fourth hotspot completes chapter 2 exactly once.
        scene.views[1].OnHotspot4Changed(Vector2.one);
        Assert.Equal(1, completed);

        // PlayEnd hides chapter 2's panels, as the all-false check below shows.
        scene.chapter2.PlayEnd();
        scene.model.SetChapter(TortanorModel.Chapters.Chapter3);
        scene.chapter3.Play();
        Player.Run(3.5f);
        Assert.Equal(new[] { true, true, true, true, true }, Shown(scene, 3));
        Assert.Equal(new[] { false, false, false, false }, Shown(scene, 2));
        // Chapter 3 completes on its third hotspot, not its second.
        scene.views[2].OnHotspot1Changed(Vector2.one);
        scene.views[2].OnHotspot2Changed(Vector2.one);
        Assert.Equal(1, completed);
        scene.views[2].OnHotspot3Changed(Vector2.one);
        Assert.Equal(2, completed);
    }

    [Fact]
    public void AFlameCarriedToAPanelFliesInAndLightsIt() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        TortanorFlame flame = scene.flames.flames[0];
        TortanorTrigger trigger = scene.Trigger(1, 1);
        var states = new List<TortanorFlame.States>();
        // Binding records each state the flame passes through; Distinct keeps the first appearance
        // of each, so the check is on the order of the stages.
        flame.state.Bind(states.Add);

        // Ignite carries the first flame to chapter 1's first trigger.
        scene.Ignite(1, 1);

        Assert.Equal(new[] { TortanorFlame.States.Out, TortanorFlame.States.Over, TortanorFlame.States.Selected,
            TortanorFlame.States.Caught, TortanorFlame.States.Consumed }, states.Distinct());
        // The flame ends on the trigger, the trigger returns to Out with its lit image shown, the
        // channel is above 0.8, progress is 0.2 (one of five panels), and the trail time is
        // cleared.
        Assert.True((flame.transform.position - trigger.transform.position).magnitude < 0.1f);
        Assert.Equal(TortanorTrigger.States.Out, trigger.state.Value);
        Assert.True(trigger.pxLit.gameObject.activeSelf);
        Assert.True(scene.model.channel0.Value > 0.8f);
        Assert.Equal(0.2f, scene.model.progress.Value);
        Assert.Equal(0f, flame.GetComponentInChildren<TrailRenderer>().time);
    }

    [Fact]
    public void DraggingALitPanelSetsItsChannelInTheModelAndThePatch() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        scene.Ignite(1, 1);
        TortanorTrigger trigger = scene.Trigger(1, 1);
        Transform panel = scene.panels[0, 0].transform;

        // Dragging to one unit below the panel centre drives channel 0 to about 0, and the patch
        // receives the same value as the model.
        TortanorScene.Drag(trigger, panel.position - panel.up);
        Assert.Equal(0f, scene.model.channel0.Value, 2);
        Assert.Equal(scene.model.channel0.Value, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.Control_0));
        // Dragging to 0.1 above the centre gives about 0.6; progress stays at 0.2, so dragging
        // adds no progress.
        TortanorScene.Drag(trigger, panel.position + 0.1f * panel.up);
        Assert.Equal(0.6f, scene.model.channel0.Value, 1);
        Assert.Equal(scene.model.channel0.Value, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.Control_0));
        Assert.Equal(0.2f, scene.model.progress.Value);
    }

    [Fact]
    public void APanelLetGoWhileItsHandleEasesSetsTheChannelWhereTheHandleStops() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        scene.Ignite(1, 1);
        Transform panel = scene.panels[0, 0].transform;
        // The trigger is grabbed and moved below the panel for one step before release, and two
        // seconds let the easing handle settle; the channel has to match where it stops.
        TortanorScene.Hold(scene.Trigger(1, 1).transform.position);
        TortanorScene.Point(panel.position - panel.up);
        Player.Step();
        GvrController.ClickButton = false;
        Player.Run(2f);
        Assert.Equal(0f, scene.model.channel0.Value, 2);
    }

    [Fact]
    public void AfterAChapterThePromptAsksForNextAndAClickOnTheTargetGoesOn() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        // With chapter 1 forced to completion, pointing away shows "next", while on the target the
        // prompt reads "click" and the stillness view glows.
        scene.chapter1.DebugProgressAll();
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        Player.Run(1f);
        Assert.Equal("next", scene.targetText.text);
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(1f);
        Assert.Equal("click", scene.targetText.text);
        Assert.True(scene.stillnessView.glow.Value);

        // The click moves to chapter 2, returns the manager to Stillness and hides control A.
        TortanorScene.Click();

        Assert.Equal(TortanorModel.Chapters.Chapter2, scene.model.chapter.Value);
        Assert.Equal(TortanorManager.States.Stillness, scene.manager.currentState);
        Assert.False(scene.model.controlAVisible.Value);
    }

    [Fact]
    public void TheFirstChapterTeachesPickingUpDroppingAndDragging() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        TortanorTrigger trigger = scene.Trigger(1, 1);
        Transform panel = scene.panels[0, 0].transform;
        // The first hint asks the player to pick up a flame.
        Player.Run(1f);
        Assert.Equal("pick up", scene.hintText.text);

        // While the flame is carried to the trigger, the hint is cleared and then becomes "drop
        // here", placed 1.5 units above the trigger.
        TortanorScene.Hold(scene.flames.flames[0].transform.position);
        TortanorScene.Point(trigger.transform.position);
        Player.Run(1f);
        Assert.Equal("", scene.hintText.text);
        Player.Run(1.5f);
        Assert.Equal("drop here", scene.hintText.text);
        Near(trigger.transform.position + Vector3.up * 1.5f, scene.hintText.transform.position);
        Player.Run(1.5f);
        // Holding on longer starts the flame hint glow; releasing the button ends the hinting.
        Assert.True(scene.flameHint.glow.enabled);
        Assert.True(scene.flameHint.isHinting);

        GvrController.ClickButton = false;
        Player.Run(2f);
        Assert.False(scene.flameHint.isHinting);
        Player.Run(2f);
        Assert.Equal("drag and listen", scene.hintText.text);
        // Respawning stays off until the lit panel has been dragged both down and up, after which
        // the hint moves on to "repeat".
        Assert.False(scene.flames.allowRespawn);

        TortanorScene.Drag(trigger, panel.position - panel.up);
        TortanorScene.Drag(trigger, panel.position + panel.up);
        Assert.True(scene.flames.allowRespawn);
        Player.Run(3.5f);
        Assert.Equal("repeat", scene.hintText.text);
    }

    [Fact]
    public void TheNoiseFollowsTheFlameAndTheLitControlsAndSpotSoundsPlayAroundTheListener() {
        var scene = new TortanorScene();
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        var plays = new List<(AudioClip clip, float distance)>();
        // Watches the speaker for 600 frames and records each clip when it starts and differs from
        // the last one recorded; every play must sit 4 units from the listener, and at least three
        // must occur.
        for (int i = 0; i < 600; i++) {
            Player.Step();
            AudioSource source = scene.speaker.GetComponent<AudioSource>();
            if (source != null && source.isPlaying && (plays.Count == 0 || plays[plays.Count - 1].clip != source.clip))
                plays.Add((source.clip, scene.speaker.transform.localPosition.magnitude));
        }
        Assert.True(plays.Count >= 3);
        Assert.All(plays, p => Assert.Equal(4f, p.distance, 3));

        TortanorScene.PassStillness();
        // While a flame is carried and the pointer faces away, the first step reports a flame
        // distance above 1 and the next step reports 0.
        TortanorScene.Hold(scene.flames.flames[0].transform.position);
        TortanorScene.Point(new Vector3(1f, 0f, 5f));
        Player.Step();
        Assert.True(Received(scene.noise, Hv_horizons_tortanor_noise_AudioLib.Parameter.FlameDistance) > 1f);
        Player.Step();
        Assert.Equal(0f, Received(scene.noise, Hv_horizons_tortanor_noise_AudioLib.Parameter.FlameDistance));

        // Only the count is asserted here: with channels 0 and 8 set it reads 1, and adding
        // channel 9 makes it 2.
        scene.model.SetChannel(0, 0.5f);
        scene.model.SetChannel(8, 0.5f);
        Player.Step();
        Assert.Equal(1f, Received(scene.noise, Hv_horizons_tortanor_noise_AudioLib.Parameter.NumActivatedControls));
        scene.model.SetChannel(9, 0.5f);
        Player.Step();
        Assert.Equal(2f, Received(scene.noise, Hv_horizons_tortanor_noise_AudioLib.Parameter.NumActivatedControls));
    }

    [Fact]
    public void ChapterProgressMovesThePaletteAndSkyAndThePatchLightsLightTheirGroups() {
        var scene = new TortanorScene();
        Player.Run(3f);
        // Passing stillness has to change the averaged sky colour from the intro's.
        Color introSky = scene.sky.averagedSky;
        TortanorScene.PassStillness();
        Assert.NotEqual(introSky, scene.sky.averagedSky);

        // Two channels at 0.5 settle the cave colour at 0.4 of the way from red to yellow, with
        // the sun angle at 1.04.
        scene.model.SetChannel(0, 0.5f);
        scene.model.SetChannel(1, 0.5f);
        Player.Run(3f);
        // Vertex colours are indexed at twice the mesh id here, while emission colours below use
        // the id directly.
        Near(Color.Lerp(Color.red, Color.yellow, 0.4f), scene.mesh.colors[2 * (int)MeshID_Tortanor.Cave_Color]);
        Assert.Equal(1.04f, scene.sky.sunTheta, 2);
        Assert.True(scene.sky.coefficientsB[0] > 0f);

        // Sending light_3 at 0.5 lights the big fungus lump at half yellow and leaves the inner
        // spore black.
        Patch.hv_standin_send(Patch.Of(scene.music), "light_3", 0.5f);
        Player.Step();
        Near(Color.yellow * 0.5f, scene.mesh.emissionColors[(int)MeshID_Tortanor.FungusBigLump]);
        Near(Color.black, scene.mesh.emissionColors[(int)MeshID_Tortanor.SporeInner]);
        Near(Color.yellow, scene.mesh.emissionColors[(int)MeshID_Tortanor.Cave_Color]);
    }

    [Fact]
    public void TheActiveChaptersIndicatorOpensAndTheCosmeticPartsFollowTheirInputs() {
        var scene = new TortanorScene();
        TortanorXYPanel panel = scene.panels[0, 0];
        var parts = new GameObject("Parts");
        // The parts object stays inactive while every field is wired, and is switched on
        // afterwards so the components start with their references set.
        parts.SetActive(false);
        var indicator = TortanorScene.Add<TortanorChapterIndicator>(parts, "Indicator", Vector3.zero);
        indicator.model = scene.model;
        indicator.chapter = TortanorModel.Chapters.Chapter1;
        indicator.topSides = new List<GameObject> { new GameObject("Left"), new GameObject("Right") };
        indicator.topOpenOrientations = new List<Vector3> { Vector3.right, Vector3.forward };
        var fireflies = TortanorScene.Add<TortanorFirefliesController>(parts, "Fireflies", Vector3.zero);
        fireflies.sky = scene.sky;
        fireflies.particles = fireflies.gameObject.AddComponent<ParticleSystem>();
        var ringMaterial = TortanorScene.Add<TortanorRingMaterial>(parts, "RingMaterial", Vector3.zero);
        ringMaterial.sourceSky = scene.sky;
        ringMaterial.targetMaterial = new Material(Shader.Find("Tortanor/Ring"));
        var pulse = TortanorScene.Add<MeshRenderer>(parts, "Ball", Vector3.zero).gameObject.AddComponent<TortanorBallPulse>();
        pulse.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Tortanor/Ball"));
        pulse.glow = new GameObject("Glow").transform;
        pulse.speed = 2f;
        pulse.falloffMax = pulse.scaleMin = 1f;
        pulse.scaleMax = 3f;
        pulse.ease = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var background = TortanorScene.Add<TortanorTriggerBg>(parts, "Background", Vector3.zero);
        background.trigger = scene.Trigger(1, 1);
        TortanorScene.Add<CanvasGroup>(background.gameObject, "Canvas", Vector3.zero);
        var slider = TortanorScene.Add<TortanorXSliderView>(parts, "Slider", Vector3.zero);
        slider.xy = panel;
        slider.left = TortanorScene.Add<RectTransform>(parts, "Left", Vector3.zero);
        slider.right = TortanorScene.Add<RectTransform>(parts, "Right", Vector3.zero);
        slider.line = TortanorScene.Add<RectTransform>(parts, "Line", Vector3.zero);
        var panelView = TortanorScene.Add<TortanorXYPanelView>(parts, "PanelView", Vector3.zero);
        panelView.xy = panel;
        panelView.borderOffset = 10f;
        panelView.rect = slider.line;
        var caption = TortanorScene.Add<TortanorMainTextVModel>(parts, "Caption", Vector3.zero);
        var captionText = TortanorScene.Add<TMPro.TextMeshPro>(parts, "CaptionText", Vector3.zero);
        var captionView = captionText.gameObject.AddComponent<TortanorMainTextView>();
        captionView.model = caption;
        captionView.title = captionText.gameObject.AddComponent<SmoothTextChanger>();
        parts.SetActive(true);

        // After six seconds on chapter 1, each top side turns 40 degrees about its open
        // orientation.
        Player.Run(6f);
        Near(new Vector3(40f, 0f, 0f), indicator.topSides[0].transform.localEulerAngles);
        Near(new Vector3(0f, 0f, 40f), indicator.topSides[1].transform.localEulerAngles);
        float skyHue, particleHue, s, v;
        Color.RGBToHSV(scene.sky.averagedSky, out skyHue, out s, out v);
        Color.RGBToHSV(fireflies.particles.startColor, out particleHue, out s, out v);
        // The fireflies take the sky's hue, and the ring material uses the sky texture as its
        // matcap.
        Assert.Equal(skyHue, particleHue, 2);
        Assert.Same(scene.sky.skyTexture, ringMaterial.targetMaterial.GetTexture("_MatCap"));
        // With speed 2 the pulse repeats every 2 seconds. At Time.time 5 the phase is 0.5, so the
        // glow scale is 1 + 2 × 0.5 = 2 and the falloff is 0.5.
        Assert.Equal(1f + 2f * (Time.time % 2f) / 2f, pulse.glow.localScale.x, 3);
        Assert.Equal((Time.time % 2f) / 2f, pulse.GetComponent<MeshRenderer>().material.GetFloat("_Falloff"), 3);
        // The slider's right end sits half a unit to the panel's right, and the line is sized to
        // 120 by 120.
        Near(panel.transform.position + 0.5f * panel.transform.right, slider.right.position);
        Assert.Equal(new Vector2(120f, 120f), slider.line.sizeDelta);

        // Moving to chapter 2 closes the indicator, a selected trigger fades its background to
        // 0.3, and the caption view shows the model's text.
        scene.model.SetChapter(TortanorModel.Chapters.Chapter2);
        background.trigger.state.Value = TortanorTrigger.States.Selected;
        caption.SetVisible(true);
        caption.SetText("listen");
        Player.Run(3f);
        Near(Vector3.zero, indicator.topSides[0].transform.localEulerAngles);
        Assert.Equal(0.3f, background.GetComponentInChildren<CanvasGroup>().alpha, 2);
        Assert.Equal("listen", captionText.text);
    }
}
