/*
 * Drives the car scene end to end through a CarScene fixture. Each test changes stage settings or
 * adds components, calls Open or Begin, and then advances frames with Player.Step and Player.Run.
 * Input comes from setting the static GvrController fields and from s.Send, which pushes named
 * values into the patch. The assertions read patch parameters, visual components, UI segments and
 * tutorial state back from the fixture. Every test changes its settings before Open or Begin and
 * only gives input after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static CarScene;
using P = Hv_horizons_car_AudioLib.Parameter;

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own CarScene from this field
/// and Dispose runs once after it.
/// </summary>
public class CarTests : IDisposable {
    readonly CarScene s = new CarScene();

    // Whatever a frame threw is logged by the engine; no job may throw.
    public void Dispose() => Assert.Empty(s.thrown);

    /// <summary>
    /// The button stays in whatever state was set last until a test changes it, so each press needs
    /// a matching Click(false) when the test relies on release.
    /// </summary>
    static void Click(bool down) => GvrController.ClickButton = down;

    /// <summary>
    /// Advances exactly n frames, for assertions that need a reaction to spread across more than
    /// one frame.
    /// </summary>
    static void Steps(int n) { for (int i = 0; i < n; i++) Player.Step(); }

    [Fact]
    public void CarSwitchesTheSceneOnOnceTheMusicLoadedAndWiresThePatchToTheVisuals() {
        // The container is still inactive before Open, so the assertion after Open shows that Open
        // is what switches it on.
        Assert.False(s.container.activeSelf);
        s.Open();

        Assert.True(s.container.activeSelf);
        Assert.True(s.hvy.audioSource.isPlaying);
        Assert.Equal(new[] { 0.5f, -0.5f }, Patch.Table(s.Ctx, "kick"));
        // A state value of 2 applies stages[2] to the visuals on the next frame, not at the moment
        // of sending.
        s.Send("state", 2f);
        Player.Step();
        Assert.Same(s.stages[2], s.vis.pSetting);
        // After 7.5 seconds with no input, the tutorial has reached its click prompt, and the
        // shown text is the state's key.
        Player.Run(7.5f);
        Assert.Equal(CarTutorialState.TUT_CLICK, s.tutorial.state);
        Assert.Equal("TUT_CLICK", s.TutorialText);
    }

    [Fact]
    public void CarTouchingTheRingPicksAnEffectByAngleAndHoldingTheClickTurnsItOn() {
        s.stages[0].effectVis.Add(new CarEffectVisualisation {
            effect = CarInputEffect.drum_break_on,
            particleTunnelParams = new CarEffectVisTunnelParams { changeSides = true, tunnelSides = 5f },
        });
        s.Begin();

        // A touch at angle π/2 selects drum_break_on for the stage, and the label needs two frames
        // to show it.
        Touch(AtAngle(Mathf.PI / 2f));
        Steps(2);
        Assert.Equal("drum_break_on", s.ctrl.textLabel.text);
        Click(true);
        Steps(2);
        // Holding the click turns on only the effect under the thumb, so Delay_on stays at 0.
        Assert.Equal(1f, s.Param(P.Drum_break_on));
        Assert.Equal(0f, s.Param(P.Delay_on));
        // The held effect's tunnel visual replaces the side count with its own value of 5.
        Assert.Equal(5f, s.particles.sides);
        Assert.Equal(0f, s.ui.segments[0].color.g);
        Assert.Equal(Color.white, s.ui.segments[1].color);

        Click(false);
        GvrController.IsTouching = false;
        Player.Run(0.5f);
        // Once the click is released and the thumb is lifted, the parameter returns to 0 within
        // half a second and the sides go back to 3.
        Assert.Equal(0f, s.Param(P.Drum_break_on));
        Assert.Equal(3f, s.particles.sides);
    }

    [Fact]
    public void CarHoldingTheCentreBuildsAndThePatchsStateAppliesTheNextStage() {
        s.stages[0].buildProgress.scaleTunnelLength = 1f;
        s.Begin();

        // The centre of the pad, Vector2.zero, selects build instead of a ring effect.
        Touch(Vector2.zero);
        Player.Step();
        Click(true);
        Player.Step();
        Assert.Equal(1f, s.Param(P.Build_on));
        s.Send("build_progress", 0.5f);
        Player.Run(0.5f);
        Assert.Equal(0.5f, s.ui.progressCircle.fraction, 3);
        // With scaleTunnelLength 1, a build progress of 0.5 gives a tunnel length of 15, checked
        // to one decimal place.
        Assert.Equal(15f, s.particles.tunnelLength, 1);
        s.Send("build_progress", 1f);
        Steps(2);
        Assert.Equal("Release", s.ctrl.textLabel.text);

        Click(false);
        Player.Step();
        Assert.Equal(0f, s.Param(P.Build_on));
        // A state of 1.7 selects stage 1 and stateNumber 1, so the fractional part is dropped
        // rather than rounded up.
        s.Send("state", 1.7f);
        Player.Step();
        Assert.Same(s.stages[1], s.vis.pSetting);
        Assert.Equal(1, s.vis.stateNumber);
        // The ring now offers stage 1's effects with build_on appended last.
        Assert.Equal(s.stages[1].effects.Append(CarInputEffect.build_on), s.ctrl.fxTypes);
        Assert.Contains("Analytics event carStage {param=1}", s.log);
    }

    [Fact]
    public void CarControllerTiltReachesThePatchAndScalesTheHeldEffect() {
        s.stages[0].effectVis.Add(new CarEffectVisualisation {
            effect = CarInputEffect.drum_break_on, staticAmount = 1f,
            particleTunnelParams = new CarEffectVisTunnelParams { changeRotateSpeed = true, tunnelRotateSpeed = 0.2f },
        });
        s.Begin();
        GvrController.State = GvrConnectionState.Connected;
        // Pitch 315° about x and roll 90° about z map to a Pitch parameter of 0.5 and a Roll
        // parameter of -0.5.
        GvrController.Orientation = Quaternion.Euler(315f, 0f, 90f);

        Touch(AtAngle(Mathf.PI / 2f));
        Player.Step();
        Click(true);
        Steps(3);

        Assert.Equal(0.5f, s.Param(P.Pitch), 3);
        Assert.Equal(-0.5f, s.Param(P.Roll), 3);
        // Rotate speed 0.2 is scaled down to about 0.141 by the tilt while the effect is held.
        Assert.Equal(0.2f * Mathf.Sqrt(0.5f), s.particles.angleSpeed, 3);
    }

    [Fact]
    public void CarDrumVoxAndOrganMessagesTriggerTheStagesVisuals() {
        CarStageSettings st = s.stages[0];
        st.dali = new CarDaliSettings { active = true, sources = "Shapes", beats = 8 };
        st.hoops = new CarHoopSettings { active = true, sources = "Rings", beats = 8 };
        st.ticks.active = true;
        st.particleTunnel.particleMaxScale = st.lineTunnel.particleMaxScale = 2f;
        st.particleTunnel.organFilterToDisplacement = true;
        // drum_play 1.4 below still matches channel 1, which shows that the channel is taken from
        // the whole part of the value.
        st.drumHits.Add(new CarDrumHitSettings { channel = 1, triggerDali = true, triggerHoop = true, triggerKick = true, triggerFluid = true, particleSize = 3f });
        st.voxHits.Add(new CarDrumHitSettings { channel = 2, lineSize = 3f });
        s.Begin();
        Player.Run(0.5f);
        RenderTexture field = s.fluid.heightfieldTexture;

        s.Send("drum_play", 1.4f);
        s.Send("vox_play", 2f);
        // An organ filter value of 2800 becomes a tunnel displacement of 0.4, because
        // organFilterToDisplacement is set.
        s.Send("organ_lop_actual", 2800f);
        Player.Step();

        Assert.Single(s.dali.flying);
        Assert.Single(s.hoops.flying);
        Assert.Single(s.ticks.flying);
        Assert.NotSame(field, s.fluid.heightfieldTexture);
        // A hit pushes the particle and line scale above 1.5, toward the max scale of 2, and it
        // falls below 0.5 within half a second.
        Assert.True(s.particles.particleScale > 1.5f);
        Assert.True(s.lines.particleScale > 1.5f);
        Player.Run(0.5f);
        Assert.True(s.particles.particleScale < 0.5f);
        Assert.Equal(0.4f, s.particles.displacement, 3);
        // After five seconds in all, the ticks and dali shapes that were launched have all gone.
        Player.Run(4.5f);
        Assert.Empty(s.ticks.flying);
        Assert.Empty(s.dali.flying);
    }

    [Fact]
    public void CarTunnelsHyperspaceFluidSkyboxAndSHMeshRunEachFrame() {
        var sh = Child(s.root, "SkySH").AddComponent<TunnelSH>();
        sh.tunnelTexture = s.skybox;
        var mesh = Child(s.root, "Landmark").AddComponent<CarSHMesh>();
        mesh.resourceName = "CarSHMesh";
        mesh.material = new Material(Shader.Find("SHMesh"));
        mesh.tunnelSH = sh;
        s.fluid.advectionSteps = 3;
        s.Begin();
        // Reads u_startRow from the first child MeshRenderer's property block, so a change means
        // the tunnel scrolled its start row that frame.
        float Row(Component c) {
            var block = new MaterialPropertyBlock();
            c.GetComponentsInChildren<MeshRenderer>()[0].GetPropertyBlock(block);
            return block.GetFloat("u_startRow");
        }
        float particleRow = Row(s.particles), spaceRow = Row(s.hyperspace);
        int skyRow = s.skybox.currentRow;
        RenderTexture field = s.fluid.heightfieldTexture;

        Player.Step();

        Assert.NotEqual(particleRow, Row(s.particles));
        Assert.NotEqual(spaceRow, Row(s.hyperspace));
        // The skybox moves forward one row per frame and wraps after row 7 back to 0.
        Assert.Equal((skyRow + 1) % 8, s.skybox.currentRow);
        Assert.NotSame(field, s.fluid.heightfieldTexture);
        Assert.Equal(3, mesh.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.True(sh.coefficientsR[0] > 0f);
        // The SH mesh's material carries the sky's red coefficient in element [0,0] of
        // skyCoefficients03.
        Assert.Equal(sh.coefficientsR[0], mesh.material.GetMatrix("skyCoefficients03")[0, 0]);
    }

    [Fact]
    public void CarWiggleRailsAndTheExplodingCubeMoveOnTheirOwn() {
        // These wiggle settings are static, so they are set before the marker component is added.
        CarTickWiggle.origin = new Vector3(0f, 0f, 10f);
        CarTickWiggle.wiggleAmplitude = 0.1f;
        CarTickWiggle.wiggleSpeed = 1f;
        CarTickWiggle.wiggleDirection = Vector3.left;
        var marker = Child(s.root, "Marker").AddComponent<CarTickWiggle>();
        GameObject rail = Child(s.root, "Rail");
        rail.SetActive(false);
        var rails = Child(s.root, "Rails").AddComponent<CarRailController>();
        rails.railInstance = rail;
        rails.numberTracks = 2;
        GameObject cubeGo = Child(s.root, "Cube");
        GameObject solid = Child(cubeGo, "Solid");
        GameObject fragment = Child(cubeGo, "Fragment");
        fragment.transform.localPosition = Vector3.right;
        var cube = cubeGo.AddComponent<CarExplodingCube>();
        cube.solid = solid;
        cube.heavy = s.hvy;
        cube.customEase = AnimationCurve.Linear(0, 0, 1, 1);
        s.Open();
        Assert.False(fragment.activeSelf);

        Player.Run(1.2f);
        Assert.True(marker.transform.localPosition.x < 0f);
        // Each rail moves 8 units per 60/116·8 ≈ 4.14 seconds, so after 1.2 seconds it has moved
        // about 2.32 units. The expected z values are about -2.32 and -10.32, with the second
        // track 8 units behind, compared within 0.05.
        Assert.Equal(new[] { -8f * 1.2f / (60f / 116f * 8f), -8f - 8f * 1.2f / (60f / 116f * 8f) },
            rails.transform.Cast<Transform>().Select(t => t.localPosition.z), new Near());
        Assert.False(solid.activeSelf);
        Assert.True(fragment.activeSelf);
        Player.Run(0.2f);
        // With a linear ease, the fragment that started at x = 1 has moved outward past 1.1 within
        // 0.2 seconds.
        Assert.True(fragment.transform.localPosition.x > 1.1f);
    }

    [Fact]
    public void CarExplodingCubeBurstsOnceAndHidesOnlyAfterItsLastFragmentLands() {
        GameObject cubeGo = Child(s.root, "Cube");
        GameObject solid = Child(cubeGo, "Solid");
        GameObject a = Child(cubeGo, "A"), b = Child(cubeGo, "B");
        a.transform.localPosition = Vector3.right;
        b.transform.localPosition = Vector3.left;
        var cube = cubeGo.AddComponent<CarExplodingCube>();
        cube.solid = solid;
        cube.heavy = s.hvy;
        cube.customEase = AnimationCurve.Linear(0, 0, 1, 1);
        cube.deactivateAfterExplode = true;
        // A fixed seed makes the order of the fragments repeatable, so one of them always lands
        // before the other.
        UnityEngine.Random.InitState(3);
        s.Open();
        Player.Run(1.1f);
        while (a.activeSelf && b.activeSelf) Player.Step();
        GameObject flying = a.activeSelf ? a : b;
        Assert.True(flying.activeSelf);

        Assert.True(cubeGo.activeSelf);
        float distance = flying.transform.localPosition.magnitude;
        // A new state message must not restart the burst: the fragment still in flight keeps
        // moving outward, and the landed one stays hidden.
        s.Send("state", 1f);
        Player.Step();
        Assert.True(flying.transform.localPosition.magnitude > distance);
        Assert.False((a.activeSelf ? b : a).activeSelf);
        Player.Run(3f);
        // With deactivateAfterExplode set, the whole cube is switched off only once the last
        // fragment has landed.
        Assert.False(cubeGo.activeSelf);
    }

    [Fact]
    public void CarStaticRailsShowOnlyUnderReducedMotionAndFollowItsChange() {
        GameObject left = Child(s.root, "LeftRail"), right = Child(s.root, "RightRail");
        left.transform.localScale = right.transform.localScale = new Vector3(0.05f, 2f, 0.05f);
        left.transform.localPosition = new Vector3(-1f, 0f, 0f);
        var statics = Child(s.root, "StaticRails").AddComponent<CarStaticRails>();
        statics.leftRail = left;
        statics.rightRail = right;
        s.Open();
        Assert.False(left.activeSelf);

        // The preference is read when rayActive changes, so the value is toggled to make the rails
        // look at the new setting.
        PlayerPrefs.SetInt("reducedMotion", 1);
        Controller.rayActive.Value = !Controller.rayActive.Value;
        Assert.True(right.activeSelf);
        Player.Run(5.1f);
        Assert.Equal(new Vector3(0.05f, 2f, 0.05f), left.transform.localScale);
        // After 5.1 seconds the left rail, which started at x = -1, sits at y = -1 and keeps its
        // scale.
        Assert.Equal(new Vector3(-1f, -1f, 0f), left.transform.position);
        PlayerPrefs.SetInt("reducedMotion", 0);
        Controller.rayActive.Value = !Controller.rayActive.Value;
        Assert.False(left.activeSelf);
    }

    [Fact]
    public void CarDebugShimSendsEffectAndTiltChangesToPdOverOsc() {
        // Binding to port 0 lets the OS pick a free loopback port, which the OSC sender is then
        // pointed at.
        using var pd = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        OSCHandler.PdPort = ((IPEndPoint)pd.Client.LocalEndPoint).Port;
        Child(s.root, "Shim").AddComponent<CarInputDebugShim>().selector = s.ctrl;
        s.Begin();
        GvrController.State = GvrConnectionState.Connected;
        GvrController.Orientation = Quaternion.Euler(315f, 0f, 0f);

        Touch(AtAngle(Mathf.PI / 2f));
        Player.Step();
        Click(true);
        Player.Step();
        // Gives the UDP datagrams time to arrive before Available is read.
        Thread.Sleep(50);

        var heard = new List<(string address, float value)>();
        IPEndPoint from = null;
        while (pd.Available > 0) {
            byte[] packet = pd.Receive(ref from);
            // An OSC packet starts with a null-terminated address. The last four bytes are the
            // float argument in big-endian order, so they are reversed before BitConverter reads
            // them on a little-endian machine.
            heard.Add((Encoding.ASCII.GetString(packet, 0, Array.IndexOf(packet, (byte)0)),
                BitConverter.ToSingle(packet.Skip(packet.Length - 4).Reverse().ToArray(), 0)));
        }
        Assert.Contains(("/drum_break_on", 1f), heard);
        Assert.Contains(heard, m => m.address == "/pitch" && Math.Abs(m.value - 0.5f) < 1e-3f);
        Assert.Contains(heard, m => m.address == "/yaw");
    }

    /// <summary>
    /// Two floats count as equal within 0.05. GetHashCode returns a constant, so values that count
    /// as equal always share a hash.
    /// </summary>
    class Near : IEqualityComparer<float> {
        public bool Equals(float a, float b) => Math.Abs(a - b) < 0.05f;
        public int GetHashCode(float f) => 0;
    }

    [Fact]
    public void CarTutorialWalksFromClickToTheEnd() {
        s.Begin();
        Player.Run(7.5f);
        Assert.Equal("TUT_CLICK", s.TutorialText);

        // Each tutorial step moves on after about a second. The path is click, hold, build
        // complete, release, a blank pause, the thumb prompt, then hold-and-rotate, and it ends
        // when an effect is held.
        Click(true);
        Player.Run(1.1f);
        Assert.Equal(CarTutorialState.TUT_HOLD, s.tutorial.state);
        s.Send("build_progress", 1f);
        Player.Run(1.1f);
        Assert.Equal(CarTutorialState.TUT_RELEASE, s.tutorial.state);
        Click(false);
        Player.Run(1.1f);
        Assert.Equal(CarTutorialState.TUT_BLANK, s.tutorial.state);
        Player.Run(5f);
        Assert.Equal("TUT_MOVE_THUMB", s.TutorialText);
        Player.Run(5f);
        Assert.Equal(CarTutorialState.TUT_HOLD_ROTATE, s.tutorial.state);
        Touch(AtAngle(Mathf.PI / 2f));
        Player.Step();
        Click(true);
        Player.Run(1.1f);
        Assert.Equal(CarTutorialState.TUT_END, s.tutorial.state);
        Assert.Equal("TUT_END", s.TutorialText);
    }

    [Fact]
    public void CarTutorialHintsEveryTenSecondsAndGoesBackToClickWhenTheHoldIsLetGo() {
        Transform arrow = s.tutorial.hintArrow.transform;
        arrow.localPosition = Vector3.up;
        s.Begin();
        // The hint appears after 18 idle seconds.
        Player.Run(18f);
        Assert.Equal("TUT_LOOK_AT_CONTROLLER", s.tutorial.hintText.text);
        Assert.True(s.tutorial.hintArrow.gameObject.activeSelf);
        // Each repeat of the hint bobs the arrow between its resting height and half of it.
        for (int i = 0; i < 1200; i++) {
            Player.Step();
            Assert.InRange(arrow.localPosition.y, 0.5f - 1e-4f, 1f);
        }

        // Letting go before the build completes sends the tutorial back to TUT_CLICK and clears
        // the hint text.
        Click(true);
        Player.Run(1.1f);
        Click(false);
        Player.Run(1.1f);
        Assert.Equal(CarTutorialState.TUT_CLICK, s.tutorial.state);
        Assert.Equal("", s.tutorial.hintText.text);
    }

    [Fact]
    public void CarManualModeLaunchesItsStageWithoutThePatch() {
        s.main.manualMode = true;
        s.main.manualLaunchStage = 2;
        GameObject hidden = Child(s.root, "AudioOnly");
        s.main.ManualDeactivateList.Add(hidden);
        s.Open();
        // In manual mode the container is not switched on at Open but within the next half second,
        // without waiting for the patch.
        Assert.False(s.container.activeSelf);

        Player.Run(0.5f);
        Assert.True(s.container.activeSelf);
        Assert.False(hidden.activeSelf);
        Assert.Same(s.stages[2], s.vis.pSetting);
        // The ring offers the manual stage's single effect plus build_on.
        Assert.Equal(new[] { CarInputEffect.delay_on, CarInputEffect.build_on }, s.ctrl.fxTypes);
        // Patch state messages are ignored in manual mode, so the stage stays at stages[2].
        s.Send("state", 1f);
        Player.Step();
        Assert.Same(s.stages[2], s.vis.pSetting);
    }

    [Fact]
    public void CarEffectsStayOnWhileTheThumbSlidesAndGoOffWhenReleasedOverThemOrLifted() {
        s.Begin();
        Touch(AtAngle(Mathf.PI / 2f));
        Player.Step();
        Click(true);
        Player.Step();
        // Sliding to 3π/2 while holding adds delay_on without dropping drum_break_on.
        Touch(AtAngle(3f * Mathf.PI / 2f));
        Player.Step();
        Assert.Equal(1f, s.Param(P.Drum_break_on));
        Assert.Equal(1f, s.Param(P.Delay_on));

        // Releasing the click over delay_on turns off only that effect. Lifting the thumb
        // afterwards turns off the effect that stayed on.
        Click(false);
        Player.Step();
        Assert.Equal(1f, s.Param(P.Drum_break_on));
        Assert.Equal(0f, s.Param(P.Delay_on));
        GvrController.IsTouching = false;
        Player.Step();
        Assert.Equal(0f, s.Param(P.Drum_break_on));
    }

    [Fact]
    public void CarAfterALapTheRingOffersTheFixedFourEffects() {
        s.Begin();
        // Going to state 1 and back to 0 counts as a lap and clears firstRun.
        s.Send("state", 1f);
        Player.Step();
        s.Send("state", 0f);
        Player.Step();

        Assert.False(s.ctrl.firstRun);
        Assert.Equal(new[] { CarInputEffect.drum_break_on, CarInputEffect.glitcher_on, CarInputEffect.delay_on, CarInputEffect.solo_synth_on, CarInputEffect.build_on }, s.ctrl.fxTypes);
        // The fixed list replaces only what the ring offers; the stage's own effect list keeps its
        // two entries.
        Assert.Equal(2, s.stages[0].effects.Count);
    }

    [Fact]
    public void CarOneEffectFillsTheWholeRingWhateverItsOrientation() {
        s.ctrl.orientations[1] = 90f;
        s.Begin();
        s.Send("state", 2f);
        Player.Run(2.5f);

        // An orientation of 90° puts the start at π/2 radians, and the only segment spans a full
        // 2π.
        Assert.Equal(Mathf.PI / 2f, s.ui.segments[0].startAngle, 3);
        Assert.Equal(2f * Mathf.PI, s.ui.segments[0].endAngle - s.ui.segments[0].startAngle, 3);
        Assert.False(s.ui.segments[1].enabled);
    }

    [Fact]
    public void CarDrumHitsFireOnTheirBeatIntervalPerChannelAndVoxHitsOnEveryOne() {
        CarStageSettings st = s.stages[0];
        st.ticks.active = true;
        st.drumHits.Add(new CarDrumHitSettings { channel = 1, beatInterval = 2, triggerKick = true });
        st.voxHits.Add(new CarDrumHitSettings { channel = 1, beatInterval = 2, triggerKick = true });
        s.Begin();

        // 1, 1.5 and 1 land on channel 1 and 2 lands on channel 2. With beatInterval 2, these
        // channel 1 hits launch a single tick.
        foreach (float v in new[] { 1f, 1.5f, 2f, 1f }) s.Send("drum_play", v);
        Player.Step();
        Assert.Single(s.ticks.flying);
        s.Send("vox_play", 1f);
        // Vox hits ignore beatInterval, so each of the two adds a tick, making three in all.
        s.Send("vox_play", 1f);
        Player.Step();
        Assert.Equal(3, s.ticks.flying.Count);
    }

    [Fact]
    public void CarStageChangeBlendsTheSkyboxOverTheStagesTransitionTime() {
        s.stages[1].outerSphere.texSettings.blend = 1f;
        s.Begin();
        s.Send("state", 1f);
        Player.Step();

        Player.Run(1f);
        // Halfway through, about 0.5 after one second, and fully 1 after 2.1 seconds, which fits a
        // transition of about two seconds.
        Assert.Equal(0.5f, s.skybox.splatBlend, 1);
        Player.Run(1.1f);
        Assert.Equal(1f, s.skybox.splatBlend);
    }

    [Fact]
    public void CarStageLFOsWobbleTheTunnelRadiusAndDriveItsBlend() {
        CarStageSettings st = s.stages[1];
        st.particleTunnel.radiusX = 1f;
        // A square LFO with speed 1 and amplitude 2 holds the radius at its base of 1 for the
        // first part of its cycle and then at 3.
        st.particleTunnel.radiusXSettings = new TunnelLFOSettings { type = CarLFOType.square, lfoSpeed = 1f, amplitude = 2f };
        st.particleTunnel.texSettings.blendLFOSpeed = 1f;
        s.Begin();
        s.Send("state", 1f);
        Player.Step();

        Player.Run(0.3f);
        // At 0.3 seconds the radius is still at the base value of 1, and at 0.7 seconds it is 3.
        Assert.Equal(1f, s.particles.tunnelRadius.x, 2);
        Assert.True(s.particles.splatBlend > 0.5f);
        Player.Run(0.4f);
        Assert.Equal(3f, s.particles.tunnelRadius.x, 2);
    }
}
