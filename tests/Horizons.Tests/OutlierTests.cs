/*
 * Drives the whole Outlier scene through the OutlierScene harness and checks what it produces:
 * stage changes, portals launched from the tick stream, steering, gathering and twisting the
 * flock, visuals that follow progress, the tutorial and the ending. Each test builds a fresh scene
 * and moves simulated time with Player.Run (in seconds) or Player.Step (one frame). It feeds audio
 * patch messages with Send, then reads back sent events, received parameters and log lines.
 * Controller input goes through static GvrController fields that the tests set before stepping.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Param = Hv_outlier_main_AudioLib.Parameter;
using Ev = Hv_outlier_main_AudioLib.Event;

public class OutlierTests {
    /// <summary>
    /// xUnit creates a new instance for each test, so this runs before every test: it clears the
    /// shared Player clock and sets Main.firstTime back to true.
    /// </summary>
    public OutlierTests() {
        Player.Reset();
        Main.firstTime = true;
    }

    [Fact]
    public void ThePatchMovesThePieceThroughItsStages() {
        var s = new OutlierScene().Start();

        s.EnterState(0);
        Assert.Equal(BonoboMain.States.Intro, s.main.currentState);
        Assert.True(s.main.intro.gameObject.activeSelf);
        // In the intro the ocean's minZ is parked at 9999. By stage 3 it must sit at the terrain's
        // front edge, checked to one decimal.
        Assert.Equal(9999f, s.ocean.minZ);

        s.EnterState(1);
        Assert.Equal(BonoboMain.States.State1, s.main.currentState);
        Assert.False(s.main.intro.gameObject.activeSelf);
        Assert.True(s.main.stage1.gameObject.activeSelf);
        // Entering stage n captures group n-1 and makes n groups active, so stage 5 below leaves
        // groups[4] captured and five groups active.
        Assert.True(s.groups.groups[0].captured);
        Assert.Equal(1, s.groups.numGroupsActive);
        // Assert.Same checks that the lights hold the stage's own palette and sky gradient
        // objects, not equal copies.
        Assert.Same(s.main.stage1.lightColours, s.lights.colourPalette);
        Assert.Same(s.main.stage1.bottomSkyColor, s.lights.bottomSkyColor);
        Assert.Equal(1, s.portals.currentStage);

        s.EnterState(2);
        s.EnterState(3);
        Assert.Equal(s.terrain.front, s.ocean.minZ, 1);
        s.EnterState(4);
        s.EnterState(5);
        Assert.Equal(BonoboMain.States.State5, s.main.currentState);
        Assert.True(s.groups.groups[4].captured);
        Assert.Equal(5, s.groups.numGroupsActive);
        // Progress read right after entering stage 5, with no time run, is 0.5.
        Assert.Equal(0.5f, s.main.mainProgress);
        // Log lines are matched as text: the log must hold the state-3 parameter line and the
        // time-in-state-4 line, and no exception.
        Assert.True(s.Logged("outlierState {param=State3}"));
        Assert.True(s.Logged("outlierTimeInStateState4"));
        Assert.False(s.Logged("Exception"));
    }

    [Fact]
    public void TicksLaunchArmedPortalsAndFlyingThroughOneAdvancesThePiece() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        s.FlyTo(0, 5);

        // Ticks alone launch nothing: after nine ticks the flying list is still empty, because the
        // bass volume message that arms the portals has not arrived yet.
        for (int tick = 1; tick <= 9; tick++) s.Send("global_tick", tick);
        Assert.Empty(s.portals.flyingStageTriggers);

        s.Send("1-bass_vol", 1);
        // Once armed, ticks 10 to 25 launch exactly one portal. Go_to_2 stays unsent until that
        // portal has flown for two seconds toward the rig held at height 5.
        for (int tick = 10; tick <= 25; tick++) s.Send("global_tick", tick);
        Assert.Single(s.portals.flyingStageTriggers);
        Assert.Equal(0u, s.Sent(Ev.Go_to_2));

        Player.Run(2f);
        Assert.Equal(1u, s.Sent(Ev.Go_to_2));

        s.EnterState(2);
        Assert.Equal(BonoboMain.States.State2, s.main.currentState);
        Assert.False(s.Logged("Exception"));
    }

    [Fact]
    public void AfterAStageChangeLateInTheTicksOnePortalLaunchesPerInterval() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        // A hundred ticks pass in stage 1 before the change. Stage 2 must be armed at once and
        // must launch only one portal in the next ten ticks.
        for (int tick = 1; tick <= 100; tick++) s.Send("global_tick", tick);
        s.EnterState(2);
        Assert.True(s.portals.armed);

        for (int tick = 101; tick <= 110; tick++) s.Send("global_tick", tick);
        Assert.Single(s.portals.flyingStageTriggers);
    }

    [Fact]
    public void APortalExplodingAtAStageChangeKeepsItsParticlesAndReturnsToThePoolOnce() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        s.FlyTo(0, 40);
        // The portal is launched directly, not by ticks, with the rig at height 40, and it gets
        // two trail particles before the stage change.
        s.portals.LaunchStageTrigger();
        BonoboStageTrigger portal = s.portals.flyingStageTriggers[0];
        portal.particleTrail.Emit(new ParticleSystem.EmitParams(), 2);
        Player.Run(0.5f);

        s.EnterState(2);
        // GetParticles returns the count of live particles copied out; both particles must survive
        // the stage change.
        Assert.Equal(2, portal.particleTrail.GetParticles(new ParticleSystem.Particle[100]));
        // Two seconds later the portal is still out of the pool. By four seconds it is back,
        // listed once among the available portals, and no longer flying.
        Player.Run(2f);
        Assert.DoesNotContain(portal, s.portals.availableStageTriggers);
        Player.Run(2f);
        Assert.Contains(portal, s.portals.availableStageTriggers);
        Assert.Empty(s.portals.flyingStageTriggers);
    }

    [Fact]
    public void TheLastPortalEndsThePieceAndFadesToTheMenu() {
        var loaded = new List<string>();
        // Records each loaded scene name in order, so the list shows which scenes the ending
        // loaded and when.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        var s = new OutlierScene().Start();
        AudioSource music = s.heavy.GetComponent<AudioSource>();
        s.EnterState(5);
        // Ticks 1 and 128 in stage 5, with the rig low at height 2 and five seconds run, leave the
        // last portal armed; tick 129 then launches it.
        s.Send("global_tick", 1);
        s.Send("global_tick", 128);
        s.FlyTo(0, 2);
        Player.Run(5f);
        Assert.True(s.portals.armed);

        s.Send("global_tick", 129);
        Player.Run(1f);
        // One second after tick 129 the exit text shows. Three seconds more lower the music volume
        // and load the boot scene.
        Assert.Equal(s.instructions.t_ExitSequence, s.instructionText.text);
        Player.Run(3f);
        Assert.True(music.volume < 1f);
        Assert.False(s.Logged("Exception"));
        Assert.Equal(new[] { Main.BootScene }, loaded);
        // The menu loads only after the bootloader reports ready and one more frame runs.
        Main.ReportBootloaderReady();
        Player.Step();
        Assert.Equal(new[] { Main.BootScene, "Menu" }, loaded);
    }

    [Fact]
    public void TheControllerRaySteersTheRigWithinItsLimits() {
        var s = new OutlierScene().Start();
        s.steering.tiltScale = 1f;
        s.EnterState(1);
        s.FlyTo(0, 10);

        // Pitching up 20 degrees and yawing 30 lifts and turns the rig in a single frame, before
        // the border grid appears.
        GvrController.Orientation = Quaternion.Euler(-20f, 30f, 0f);
        Player.Step();
        Assert.True(s.cameraGroup.transform.localPosition.y > 10f);
        Assert.NotEqual(Quaternion.identity, s.cameraGroup.transform.localRotation);
        Assert.False(s.borderGrid.gridObject.activeSelf);

        Player.Run(3f);
        Vector3 rig = s.cameraGroup.transform.localPosition;
        // After three seconds the rig is held inside its limits: x between 15 and 20, y between 30
        // and 42.
        Assert.InRange(rig.x, 15f, 20f);
        Assert.InRange(rig.y, 30f, 42f);
        // Normalised height maps y from the range 2..42 onto 0..1; for example, y = 42 gives 1 and
        // y = 22 gives 0.5.
        Assert.Equal(Mathf.InverseLerp(2f, 42f, rig.y), s.steering.normalisedHeight, 3);
        Assert.True(s.borderGrid.gridObject.activeSelf);
        Assert.True(s.borderGrid.gridMaterial.GetColor("_Color").a > 0f);
        Assert.True(s.borderGrid.particles.isPlaying);
        // Near the sideways limit the border grid is shown, faded in, emitting particles and
        // placed at x = 22.
        Assert.Equal(22f, s.borderGrid.gridObject.transform.position.x);
    }

    [Fact]
    public void ReducedMotionKeepsTheRigLevelAndSlowsTheWorld() {
        // With reduced motion the same upward pitch still raises the rig, but its rotation stays
        // at identity.
        PlayerPrefs.SetInt("reducedMotion", 1);
        var s = new OutlierScene().Start();
        s.steering.tiltScale = 1f;
        GvrController.Orientation = Quaternion.Euler(-20f, 0f, 0f);
        s.FlyTo(0, 10);
        Player.Step();
        Assert.True(s.cameraGroup.transform.localPosition.y > 10f);
        Assert.Equal(Quaternion.identity, s.cameraGroup.transform.localRotation);
        // Reduced motion gives a base speed of 0.08 rather than 0.1. Under water this drops to a
        // fifth, 0.016.
        Assert.Equal(0.08f, s.main.GetSpeed(), 5);

        s.main.cameraIsUnderwater = true;
        Assert.Equal(0.016f, s.main.GetSpeed(), 5);
    }

    /// <summary>
    /// Each row holds a stage, the build parameter it drives, the value expected at height 22 after
    /// tick 128, and the progress then. Progress is 0.05 + 0.1 × stage, so stage 3 gives 0.35.
    /// </summary>
    [Theory]
    [InlineData(1, Param.Build_2, 0.5f, 0.15f)]
    [InlineData(2, Param.Build_3, 0.5f, 0.25f)]
    [InlineData(3, Param.Build_4, 1f, 0.35f)]
    [InlineData(4, Param.Build_5, 1.5f, 0.45f)]
    [InlineData(5, Param.Build_outro, 2f, 0.55f)]
    public void EachStageBuildsItsMusicFromTheHeight(int stage, Param build, float value, float progress) {
        var s = new OutlierScene().Start();
        s.EnterState(stage);
        s.Send("global_tick", 128);
        s.FlyTo(0, 22);
        Player.Run(6f);

        Assert.Equal(value, s.Received(build), 2);
        Assert.Equal(progress, s.main.mainProgress, 2);
    }

    /// <summary>
    /// Reads a private instance field of GPUBoidsSource by name through reflection, so the test can
    /// inspect the material a pass uses.
    /// </summary>
    static Material Pass(GPUBoidsSource flock, string material) =>
        (Material)typeof(GPUBoidsSource).GetField(material, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(flock);

    [Fact]
    public void HoldingTheClickGathersTheCapturedGroupsAtThePointedSpot() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        s.FlyTo(0, 10);
        Vector3 home = s.groups.groups[0].transform.position;

        // Touching the bottom middle of the pad with the button held places the attractor 40 units
        // ahead, at the rig's height of 10.
        GvrController.TouchPos = new Vector2(0.5f, 0f);
        GvrController.ClickButton = true;
        Player.Run(1f);

        Assert.True(s.groups.attractorEnabled);
        Assert.Equal(40f, s.groups.attractorPosition.z, 3);
        Assert.Equal(10f, s.groups.attractorPosition.y, 3);
        Assert.Equal(1f, s.boidTexture.sourceCrossfade);
        Assert.Equal(s.groups.attractorPosition, s.trail.trailTransform.position);
        // Only captured groups are pulled: group 0 moves more than 10 units, while group 1, not
        // captured in stage 1, stays home.
        Assert.True(Vector3.Distance(s.groups.groups[0].transform.position, home) > 10f);
        Assert.Equal(home, s.groups.groups[1].transform.position);
        Material sky = s.main.sky.GetComponent<MeshRenderer>().material;
        // The attractor position is also the sky's first light. The velocity pass blends the
        // flocking texture (A) and the attractor texture (B) by each group's sourceBlend.
        Assert.Equal((Vector4)s.groups.attractorPosition, sky.GetVectorArray("_LightPositions")[0]);
        Material velocities = Pass(s.boids, "updateVelocitiesMaterial");
        Assert.Equal(s.groups.groups[0].sourceBlend, velocities.GetFloatArray("_GroupBlend")[0]);
        Assert.True(s.groups.groups[0].sourceBlend > 0.3f);
        Assert.Same(s.attractor.positionTexture, velocities.GetTexture("_sourceBTexture"));
        Assert.Same(s.flocking.positionTexture, velocities.GetTexture("_sourceATexture"));

        GvrController.ClickButton = false;
        Player.Step();
        // Releasing for one frame turns the attractor off, zeroes the crossfade and drives
        // sourceBWeight below zero.
        Assert.False(s.groups.attractorEnabled);
        Assert.Equal(0f, s.boidTexture.sourceCrossfade);
        Assert.True(s.boids.sourceBWeight < 0f);
        Assert.False(s.Logged("Exception"));
    }

    [Fact]
    public void TwistingTheHeldFlockChangesItsSynthShapeAndColour() {
        var s = new OutlierScene().Start();
        s.EnterState(2);
        s.main.stage2.effectTwistScale = 0.25f;
        GvrController.ClickButton = true;
        GvrController.IsTouching = true;
        Player.Step();
        GvrController.Orientation = Quaternion.Euler(0f, 0f, 90f);
        Player.Run(2f);

        // With twist scale 0.25 and a 90 degree roll held for two seconds, the twist is sin(0.25π)
        // ≈ 0.707. The Boid parameter gets its square (0.5), the source scale 2 × 0.707 ≈ 1.414
        // and the size amplitude ≈ 0.0707.
        float twist = Mathf.Sin(0.25f * Mathf.PI);
        Assert.Equal(twist, s.swells.attractorMode, 3);
        Assert.Equal(1f, s.swells.bang);
        Assert.Equal(twist * twist, s.Received(Param.Boid), 3);
        Assert.Equal(s.main.stage2.attractorColorGradient.Evaluate(twist), s.groups.attractorLightColor);
        Assert.Equal(2f * twist, s.boidsGPU.sourceTransformB.transform.localScale.x, 2);
        Assert.Equal(twist * 0.1f, s.boidsGPU.sizeVariationAmplitude, 3);

        GvrController.ClickButton = false;
        // The swell bang falls back to 0 within 0.1 seconds of letting go.
        Player.Run(0.1f);
        Assert.Equal(0f, s.swells.bang);
    }

    [Fact]
    public void AnimationsLightsOceanAndPalettesFollowTheProgress() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        s.FlyTo(0, 22);
        Player.Run(1f);

        // Height 22 in stage 1 gives progress 0.15, and the animator's main state is scrubbed to
        // that exact normalized time.
        Assert.Equal(0.15f, s.main.mainProgress, 4);
        AnimatorStateInfo played = s.animator.GetCurrentAnimatorStateInfo(0);
        Assert.True(played.IsName("main"));
        Assert.Equal(s.main.mainProgress, played.normalizedTime);
        Material sky = s.main.sky.GetComponent<MeshRenderer>().material;
        Assert.Equal(s.main.stage1.bottomSkyColor.Evaluate(0.15f), sky.GetColor("_BottomSkyColor"));
        // The ocean front (15), the pole 1 colour and the sand colour matrix m00 (2) all follow
        // that progress.
        Assert.Equal(15f, s.ocean.GetComponent<MeshRenderer>().material.GetFloat("_Front"), 3);
        Assert.Equal(s.main.stage1.GetColor(1), s.poles.poles[1].color);
        Assert.Equal(2f, s.sands.GetComponent<MeshRenderer>().material.GetMatrix("_NormalColourMatrix").m00, 3);

        // Shift+T turns the animator off, so flying up to 42 afterwards leaves the animation at
        // 0.15.
        Input.PressKey(KeyCode.LeftShift);
        Input.PressKey(KeyCode.T);
        Player.Step();
        s.FlyTo(0, 42);
        Assert.False(s.main.ANIMATOR_ACTIVE);
        Assert.Equal(0.15f, s.animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 4);
    }

    [Fact]
    public void TheTutorialGuidesThePlayerThroughTheFirstStages() {
        var s = new OutlierScene().Start(tutorial: true);
        BonoboInstructions t = s.instructions;
        s.EnterState(0);
        // At the start, sideways steering is frozen and the flow lines have zero width. Four
        // seconds later the left-right prompt unfreezes X and sets the intro target progress to
        // 0.4.
        Assert.True(s.steering.freezeX);
        Assert.Equal(0f, s.flowLines.lineWidth);

        Player.Run(4f);
        Assert.Equal(t.t_PointLeftRight, s.instructionText.text);
        Assert.False(s.steering.freezeX);
        Assert.Equal(Vector3.one, t.controllerGO.transform.localScale);
        Assert.Equal(0.4f, s.main.intro.targetProgress, 3);

        Player.Run(10f);
        Assert.False(t.controllerGO.activeSelf);
        Assert.Equal(t.t_Portals, s.instructionText.text);
        Assert.Equal(0.06f, s.main.mainProgress, 2);
        Player.Run(1f);
        Assert.Equal(1f, s.heavy.reso_master);

        // A touch held for one frame and then released sends exactly one Touchup event.
        GvrController.IsTouching = true;
        Player.Step();
        GvrController.IsTouching = false;
        Player.Step();
        Assert.Equal(1u, s.Sent(Ev.Touchup));

        s.EnterState(1);
        Player.Run(5f);
        Assert.Equal(t.t_GatherFlock, s.instructionText.text);
        Assert.True(t.controllerGO.activeSelf);

        GvrController.ClickButton = true;
        Player.Run(5f);
        Assert.Equal(t.t_twistController, s.instructionText.text);
        GvrController.IsTouching = true;
        Player.Step();
        GvrController.Orientation = Quaternion.Euler(0f, 0f, 90f);
        Player.Run(10f);
        // Twisting while holding ends the twist step: the text clears and the controller model
        // scales to zero.
        Assert.Equal("", s.instructionText.text);
        Assert.Equal(Vector3.zero, t.controllerGO.transform.localScale);

        GvrController.ClickButton = false;
        Player.Run(5f);
        Assert.Equal(t.t_TiltUp, s.instructionText.text);
        Player.Run(12f);
        Assert.Equal(t.t_Flow, s.instructionText.text);
        // The flow step sets the intro target progress to 0.8 and the flow line width to 0.5.
        // Flying to height 25 for seven seconds clears the prompt.
        Assert.Equal(0.8f, s.main.intro.targetProgress, 3);
        Assert.Equal(0.5f, s.flowLines.lineWidth, 3);
        s.FlyTo(0, 25);
        Player.Run(7f);
        Assert.Equal("", s.instructionText.text);
        Assert.False(s.Logged("Exception"));
    }

    [Fact]
    public void TheFourthStageAsksThePlayerToDiveUntilTheyDo() {
        var s = new OutlierScene().Start();
        // Lowering yLimitLow to -30 lets the rig go below the water. After 11 seconds in stage 4,
        // the temporary low limit is lifted to -999 and the ocean prompt stays until the rig dives
        // to -10.
        s.steering.yLimitLow = -30;
        s.EnterState(4);
        s.FlyTo(0, 10);
        Player.Run(11f);
        Assert.Equal(-999f, s.steering.temporaryYLimitLow);
        Assert.Equal(s.instructions.t_Ocean, s.instructionText.text);

        s.FlyTo(0, -10);
        Player.Run(1f);
        Assert.True(s.main.stage4.hasDived);
        Assert.Equal("", s.instructionText.text);
    }
}
