/*
 * Tests the tortanor rules through TortanorModel and the scene that TortanorScene builds: channels
 * and chapters, the stillness gate, the ring, flames, panels, the exit, light messages from the
 * music patch, and the sky. Most tests pose the controller with TortanorScene's helpers and
 * advance the Player by steps or by seconds before reading state values. The constructor resets
 * the Player and records every logged message in log, which the light-message test searches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class TortanorRuleTests {
    readonly List<string> log = new List<string>();

    public TortanorRuleTests() {
        Player.Reset();
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
    }

    [Fact]
    public void AControlCountsOnceAboveItsThresholdInItsChaptersSlot() {
        var model = new GameObject("Model").AddComponent<TortanorModel>();
        var changes = new List<float>();
        model.ChannelValueChanged += changes.Add;

        // A value of 0.2 alone leaves progress at 0. Later the same control goes to 0.7 and back
        // to 0, and progress still ends at 0.2, so the count is expected to outlast the fall.
        model.SetChannel(0, 0.2f);
        Assert.Equal(0f, model.progress.Value);
        model.SetChannel(0, 0.7f);
        model.SetChannel(0, 0f);
        model.SetChannel(5, 0.3f);
        model.SetChannel(15, 1f);
        Assert.Equal(0.2f, model.progress.Value);
        // The ChannelValueChanged reports these five calls are expected to raise, in order.
        Assert.Equal(new[] { 0.2f, 0.5f, 0.7f, 0.3f }, changes);

        model.SetChannel(6, 0.3f);
        Assert.Equal(0.4f, model.progress.Value);
        // Switching chapter resets progress to 0.
        model.SetChapter(TortanorModel.Chapters.Chapter2);
        Assert.Equal(0f, model.progress.Value);
    }

    [Fact]
    public void ChapterTwoShowsControlDWhenItStartsPastThreeFifths() {
        var model = new GameObject("Model").AddComponent<TortanorModel>();
        var chapter2 = new GameObject("Chapter2").AddComponent<TortanorChapter2Controller>();
        chapter2.model = model;
        model.SetChapter(TortanorModel.Chapters.Chapter2);
        // Channels 5 to 8 are raised to 0.5 before Play, so chapter 2 starts with them already set
        // and shows control D at once.
        for (int channel = 5; channel < 9; channel++) model.SetChannel(channel, 0.5f);
        chapter2.Play();
        Assert.True(model.controlDVisible.Value);
    }

    [Fact]
    public void AReleasedVerticalSliderReportsWhereItsHandleComesToRest() {
        // A MainCamera-tagged camera and a Controller are created for the slider to use.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("Controller").AddComponent<Controller>();
        var go = new GameObject("Slider");
        // The slider and its handle are assembled while inactive, with the trigger disabled. Its
        // state is then set by hand below.
        go.SetActive(false);
        go.transform.position = new Vector3(0f, 0f, 2f);
        var slider = go.AddComponent<TortanorVertSlider>();
        slider.maxY = 1f;
        var handle = new GameObject("Handle");
        handle.transform.SetParent(go.transform, false);
        var trigger = handle.AddComponent<TortanorTrigger>();
        trigger.enabled = false;
        handle.AddComponent<SmoothFollow>();
        float reported = 0f;
        slider.Changed += value => reported = value;
        go.SetActive(true);

        trigger.state.Value = TortanorTrigger.States.Selected;
        // The handle is selected with the controller aimed at height 0.5 on the slider's plane z =
        // 2, then set back to Over to release it. After 2 of play the handle rests at y 0.5, and
        // Changed reported exactly that height.
        TortanorScene.Point(new Vector3(0f, 0.5f, 2f));
        Player.Step();
        trigger.state.Value = TortanorTrigger.States.Over;
        Player.Run(2f);
        Assert.Equal(0.5f, handle.transform.position.y, 2);
        Assert.Equal(handle.transform.position.y, reported);
    }

    [Fact]
    public void MovingOrLookingAwayUndoesStillnessAndTheGateStaysShut() {
        var scene = new TortanorScene();
        // A steady y gyro of 0.3 for 6 must leave movement between 0.1 and 0.4.
        GvrController.Gyro = new Vector3(0f, 0.3f, 0f);
        Player.Run(6f);
        float held = scene.stillnessView.movement.Value;
        Assert.InRange(held, 0.1f, 0.4f);

        // (5, 0, 1) points well off the 2 × 2 target at z 6. Within 2, movement rises above 0.95
        // and the manager stays in Stillness. chapterTransition must equal 1 − movement.
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        Player.Run(2f);
        Assert.True(scene.stillnessView.movement.Value > 0.95f);
        Assert.Equal(TortanorManager.States.Stillness, scene.manager.currentState);
        Assert.Equal(1f - scene.stillnessView.movement.Value, scene.model.chapterTransition.Value);
    }

    [Fact]
    public void TheSpinningRingComesToRestOnAQuarterTurnWhenStill() {
        var scene = new TortanorScene();
        Player.Step();
        // Graphic is the ring's sibling under the target box, made in BuildTarget.
        Transform graphic = scene.ring.transform.parent.Find("Graphic");
        for (int i = 0; i < 60; i++) {
            // Movement is forced before every step. At full movement, the graphic is expected to
            // be away from a quarter turn after 60 steps.
            scene.stillnessView.movement.Value = 1f;
            Player.Step();
        }
        Assert.NotEqual(0f, graphic.localEulerAngles.y % 90f, 1);

        // 600 steps at low movement must leave y within 1° of a multiple of 90. The two-sided
        // check accepts values just above or just below a quarter turn.
        for (int i = 0; i < 600; i++) {
            scene.stillnessView.movement.Value = 0.05f;
            Player.Step();
        }
        float restAngle = graphic.localEulerAngles.y % 90f;
        Assert.True(restAngle < 1f || restAngle > 89f, "rests at " + graphic.localEulerAngles.y);
    }

    [Fact]
    public void AFlameDroppedOffAPanelOrOnALitOneStaysToBePickedUpAgain() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        // Lights chapter 1's first panel, then drags its trigger below the panel and back above
        // it, each along the panel's own up axis.
        scene.Ignite(1, 1);
        Player.Run(4f);
        Transform panel = scene.panels[0, 0].transform;
        TortanorScene.Drag(scene.Trigger(1, 1), panel.position - panel.up);
        TortanorScene.Drag(scene.Trigger(1, 1), panel.position + panel.up);
        // After 4, the first flame is back in Out, free to be picked up.
        Player.Run(4f);
        TortanorFlame flame = scene.flames.flames[0];
        Assert.Equal(TortanorFlame.States.Out, flame.state.Value);

        // Igniting the already lit panel again leaves the flame at Over and the trigger at Out.
        scene.Ignite(1, 1);
        Assert.Equal(TortanorFlame.States.Over, flame.state.Value);
        Assert.Equal(TortanorTrigger.States.Out, scene.Trigger(1, 1).state.Value);

        // Holding the flame selects it. Pointing away and releasing returns it to Over.
        TortanorScene.Hold(flame.transform.position);
        Assert.Equal(TortanorFlame.States.Selected, flame.state.Value);
        TortanorScene.Point(new Vector3(-5f, -3f, 5f));
        Player.Step();
        GvrController.ClickButton = false;
        Player.Step();
        Assert.Equal(TortanorFlame.States.Over, flame.state.Value);
    }

    [Fact]
    public void AFlameLeftAloneAfterBeingHeldBurnsOutAndANewOneSpawns() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        TortanorFlame flame = scene.flames.flames[0];
        // The flame is picked up, carried off toward (-5, -3, 5) and dropped. The controller then
        // rests on the stillness target.
        TortanorScene.Hold(flame.transform.position);
        TortanorScene.Point(new Vector3(-5f, -3f, 5f));
        Player.Step();
        GvrController.ClickButton = false;
        Player.Step();
        TortanorScene.Point(TortanorScene.TargetAt);
        // 9 is within the prefab's idleTimeout of 10, so the same flame remains. Two more seconds
        // pass the timeout, and it reports TimedOut.
        Player.Run(9f);
        Assert.Same(flame, scene.flames.flames[0]);

        Player.Run(2f);
        Assert.Equal(TortanorFlame.States.TimedOut, flame.state.Value);
        Player.Run(2.5f);
        // 2.5 later the flame has been destroyed, which the Unity object's bool conversion reports
        // as false. A single new flame waits at SpawnAt in Out.
        Assert.False(flame);
        Assert.Single(scene.flames.flames);
        Assert.Equal(TortanorFlame.States.Out, scene.flames.flames[0].state.Value);
        Assert.Equal(TortanorScene.SpawnAt, scene.flames.flames[0].transform.position);
    }

    [Fact]
    public void WithoutAScreenFaderTheExitStillOpensTheMenu() {
        var loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        var tortanor = new TortanorScene();
        // Destroying the Fader object removes both its CanvasGroup and its ScreenFader before the
        // cycle-complete flag is set.
        Object.Destroy(tortanor.overlay.gameObject);
        tortanor.model.chapterCycleComplete.Value = true;
        Player.Run(3f);
        // After the 3 wait, looking at the target for 2 must load Main.BootScene exactly once.
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(2f);
        Assert.Equal(new[] { Main.BootScene }, loaded);
    }

    [Fact]
    public void MalformedLightMessagesAreLoggedAndLightNothing() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        // Both names go straight into the music patch, one without a number and one with index 16.
        // Each must log its own message.
        System.IntPtr patch = Patch.Of(scene.music);
        Patch.hv_standin_send(patch, "light_x", 1f);
        Patch.hv_standin_send(patch, "light_16", 1f);
        Player.Step();
        Assert.Contains("Incorrect light message from Heavy : light_x", log);
        Assert.Contains("Tried sending bad light index for illumination = 16", log);
        // HangVineIcicle's emission colour stays black, so neither bad message lit anything.
        Color unlit = scene.mesh.emissionColors[(int)MeshID_Tortanor.HangVineIcicle];
        Assert.Equal(0f, unlit.r + unlit.g + unlit.b);
    }

    [Fact]
    public void ThePlantsFollowTheChannelsOfTheCurrentChapterOnly() {
        TortanorScene scene = TortanorScene.AtChapterOne();
        // Values are checked straight after SetChannel, without a step.
        var env = Object.FindObjectOfType<TortanorEnvViewModel>();
        scene.model.SetChannel(1, 0.4f);
        Assert.Equal(0.4f, env.mushrooms.Value);

        // In chapter 2, channel 1 drives spores instead, and mushrooms keep their chapter 1 value.
        scene.model.SetChapter(TortanorModel.Chapters.Chapter2);
        scene.model.SetChannel(1, 0.9f);
        Assert.Equal(0.4f, env.mushrooms.Value);
        Assert.Equal(0.9f, env.spores.Value);
    }

    [Fact]
    public void TheSkyIsBlueUnderAHighSunReddensAsItSetsAndScalesItsHarmonics() {
        var sky = new GameObject("Sky").AddComponent<PreethamSky>();
        // sunTheta is the sun's angle from the zenith in Preetham's sky model, so 0.3 is high and
        // 1.5 is close to the horizon.
        sky.width = 16;
        sky.turbidity = 3f;
        sky.sunTheta = 0.3f;
        Player.Step();
        Color noon = sky.averagedSky;
        float coefficient = sky.coefficientsB[0];
        Assert.True(noon.b > noon.r, "noon " + noon);

        // Scaling the coefficients by 2 doubles coefficientsB[0] after the next step.
        sky.coefficientsScale = 2f;
        Player.Step();
        Assert.Equal(2f * coefficient, sky.coefficientsB[0], 3);

        sky.sunTheta = 1.5f;
        Player.Step();
        Color dusk = sky.averagedSky;
        // Reddening is checked as a higher red-to-blue ratio of the averaged sky colour than at
        // noon.
        Assert.True(dusk.r / dusk.b > noon.r / noon.b, "dusk " + dusk + " noon " + noon);
    }
}
