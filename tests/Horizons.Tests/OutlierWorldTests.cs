/*
 * Checks the world around the rig: every moving layer scrolling at the main speed, pulses driven
 * by the music, light data passed into lit materials, the ambience crossfades, the stage-5
 * playground slowdown, sand rocks coming back, the terrain depression and where poles stand. The
 * tests use the same OutlierScene harness and simulated clock as the stage tests. Some tests build
 * the scene without starting it, so they can add and wire extra components before Start runs.
 */
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Param = Hv_outlier_main_AudioLib.Parameter;
using Ev = Hv_outlier_main_AudioLib.Event;

public class OutlierWorldTests {
    public OutlierWorldTests() { Player.Reset(); }

    /// <summary>
    /// Reads _Offset from the component's own material instance; the dust checks below read the
    /// shared material instead.
    /// </summary>
    static float Offset(Component c) => c.GetComponent<MeshRenderer>().material.GetFloat("_Offset");

    [Fact]
    public void TheWorldScrollsPastAtTheMainSpeed() {
        // Buoys, the particle tunnel and its fluid are added and wired before Start, because the
        // plain scene does not include them.
        var s = new OutlierScene();
        var buoys = s.Add<Bonobuoys>("Buoys");
        buoys.lights = s.lights; buoys.ocean = s.ocean; buoys.camera = s.camera;
        buoys.speed = 0.1f; buoys.left = -10; buoys.right = 10; buoys.spacing = 10; buoys.back = -10;
        buoys.buoyMesh = OutlierScene.Cube(); buoys.buoyMaterial = new Material(OutlierScene.Shader);
        var tunnel = s.Add<BonoboParticleTunnel>("Tunnel");
        tunnel.horizontalDivisions = tunnel.verticalDivisions = 8;
        tunnel.particleTunnelShader = tunnel.setHeightShader = tunnel.setColorsShader = OutlierScene.Shader;
        tunnel.splatTextureA = tunnel.splatTextureB = new Texture2D(4, 4);
        tunnel.glowWave = s.glowWave; tunnel.lights = s.lights;
        tunnel.fluid = s.Add<CarFluid>("Fluid");
        tunnel.fluid.advectShader = tunnel.fluid.impulseShader = OutlierScene.Shader;
        tunnel.fluid.simulationResolution = 4;
        s.Start();
        s.EnterState(1);
        s.FlyTo(0, 10);

        float speed = s.main.GetSpeed();
        float[] poles = s.poles.poles.Select(p => p.z).ToArray();
        float underwaterLight = s.underwaterLights.underwaterLights[0].position.z;
        float sands = Offset(s.sands), ocean = Offset(s.ocean), dust = s.dust.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Offset");
        float row = s.terrain.currentRow;
        float buoy = buoys.buoys[0].z;
        Vector3 jellyfish = s.jellyfish.jellyfishes[0].GetPosition();
        Player.Run(1f);

        // One second is counted as 60 × speed. With speed 0.1 that is 6 units, so the buoys move
        // back 6 and the terrain advances 6 / 7.5 = 0.8 rows.
        float travelled = 60 * speed;
        Assert.Equal(0.1f, speed, 5);
        // Poles, underwater lights and the dust offset move by minus travelled, while the sand and
        // ocean offsets grow by plus travelled, each within three decimals.
        for (int i = 0; i < poles.Length; i++) Assert.Equal(poles[i] - travelled, s.poles.poles[i].z, 3);
        Assert.Equal(underwaterLight - travelled, s.underwaterLights.underwaterLights[0].position.z, 3);
        Assert.Equal(sands + travelled, Offset(s.sands), 3);
        Assert.Equal(ocean + travelled, Offset(s.ocean), 3);
        Assert.Equal(dust - travelled, s.dust.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Offset"), 3);
        Assert.Equal(row + travelled / 7.5f, s.terrain.currentRow, 3);
        Assert.Equal(buoy - 6f, buoys.buoys[0].z, 3);
        // Each buoy rides the ocean surface at its current x and z.
        Assert.Equal(s.ocean.EvaluateHeight(buoys.buoys[0].x, buoys.buoys[0].z), buoys.buoys[0].gameObject.transform.position.y, 3);
        Assert.NotEqual(jellyfish, s.jellyfish.jellyfishes[0].GetPosition());
        Assert.NotNull(s.tendrils.GetComponent<MeshRenderer>().material.GetTexture("_PositionsTexture"));
        var block = new MaterialPropertyBlock();
        tunnel.GetComponentsInChildren<MeshRenderer>()[0].GetPropertyBlock(block);
        Assert.NotNull(block.GetTexture("_FluidTexture"));
        Assert.True(block.GetFloat("u_startRow") > 0f);

        Matrix4x4[] rocks = s.main.sandGreebles.GetComponent<MeshRenderer>().material.GetMatrixArray("_GreebleTransforms");
        // A rock transform counts as in use when its m00 scale is nonzero; 48 to 64 of them are
        // expected.
        Assert.InRange(rocks.Count(m => m.m00 != 0f), 48, 64);
        Assert.True(s.main.sandGreebles.levitationOn);
        Texture flowLines = s.flowLines.GetComponent<MeshRenderer>().material.GetTexture("_PositionsTexture");
        // After one more frame, the flow lines' positions texture must be a different object.
        Player.Step();
        Assert.NotSame(flowLines, s.flowLines.GetComponent<MeshRenderer>().material.GetTexture("_PositionsTexture"));

        s.steering.yLimitLow = -30;
        s.FlyTo(0, -10);
        Player.Step();
        Assert.True(s.main.cameraIsUnderwater);
        // Under water the speed drops to a fifth, from 0.1 to 0.02, and the terrain renderer is
        // switched off.
        Assert.Equal(0.02f, s.main.GetSpeed(), 5);
        Assert.False(s.terrain.GetComponent<MeshRenderer>().enabled);
        Assert.False(s.Logged("Exception"));
    }

    [Fact]
    public void TheWorldPulsesWithTheMusic() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        // Kick and snare raise dust channel scales 0 and 1 above 1.5 at once, with no frame run.
        s.Send("drums_kick", 1);
        s.Send("drums_snare", 1);
        float[] scales = s.dust.GetComponent<MeshRenderer>().sharedMaterial.GetFloatArray("_ChannelScales");
        Assert.True(scales[0] > 1.5f && scales[1] > 1.5f);

        // Tick 32 lifts the glow wave boost above 5 within half a second.
        s.Send("global_tick", 32);
        Player.Run(0.5f);
        Assert.True(s.glowWave.waveBoost > 5f);

        float pulse = s.poles.poles[1].targetPulseIntensity;
        s.Send("chord_a", 3);
        Assert.True(s.poles.poles[1].targetPulseIntensity > pulse + 0.5f);

        s.EnterState(2);
        // A swell hit of 2000 goes straight to the swells patch. After one frame the poles'
        // private oscillationSpeed, read through reflection, is 0.25.
        Patch.hv_standin_send(Patch.Of(s.swells), "swell_hit_0", 2000f);
        Player.Step();
        Assert.Equal(0.25f, (float)typeof(BonoboPoles).GetField("oscillationSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s.poles));

        s.EnterState(5);
        // In stage 5 the kick drives the underwater lights: their summed target pulse rises by
        // more than 0.5.
        float light = s.underwaterLights.underwaterLights.Sum(l => l.targetPulseIntensity);
        s.Send("drums_kick", 1);
        Assert.True(s.underwaterLights.underwaterLights.Sum(l => l.targetPulseIntensity) > light + 0.5f);
    }

    /// <summary>
    /// Distance using only x, y and z, so w is ignored; Near accepts gaps under 0.5.
    /// </summary>
    static float Gap(Vector4 a, Vector4 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z).magnitude;
    static bool Near(Vector4 a, Vector4 b) => Gap(a, b) < 0.5f;

    [Fact]
    public void PoleUnderwaterAndAttractorLightsReachTheIlluminatedMaterials() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        s.FlyTo(0, 10);
        Player.Run(0.5f);

        Material sky = s.main.sky.GetComponent<MeshRenderer>().material;
        // The first four pole lights and underwater lights must match the sky's position arrays
        // slot for slot.
        for (int i = 0; i < 4; i++) {
            Assert.True(Near(s.poles.poles[i].light.position, sky.GetVectorArray("_LightPositions")[i]));
            Assert.True(Near(s.underwaterLights.underwaterLights[i].position, sky.GetVectorArray("_UnderwaterLightPositions")[i]));
        }

        // Freezing the attractor crossfade at 0.25 fixes the expected colours. Pole 0's colour is
        // halved, and pole 1's is dimmed by 0.25 × attractorModePoleDimAmount, with both poles at
        // z = 60.
        s.lights.attractorCrossfadeSpeed = 0f;
        s.lights.attractorCrossfade = 0.25f;
        s.poles.poles[0].z = s.poles.poles[1].z = 60f;
        Player.Run(0.1f);
        Assert.True(s.poles.poles[0].light.color.magnitude > 0.1f);
        Vector4 halved = (Vector4)(s.poles.poles[0].light.color * 0.5f);
        Vector4 dimmed = (Vector4)(s.poles.poles[1].light.color * (1f - 0.25f * s.lights.attractorModePoleDimAmount));
        Assert.True(Gap(halved, sky.GetVectorArray("_LightColors")[0]) < 0.01f);
        Assert.True(Gap(dimmed, sky.GetVectorArray("_LightColors")[1]) < 0.01f);

        s.steering.yLimitLow = -30;
        s.FlyTo(0, -10);
        Player.Step();
        Material boids = s.boidsGPU.GetComponent<MeshRenderer>().material;
        // Below the water the boids use the underwater light set, so their _LightPositions equal
        // the underwater positions.
        Assert.Equal(BonoboLights.LightSet.UNDERWATER_LIGHTS, s.boidsGPU.illuminator.lightSet);
        Assert.Equal(boids.GetVectorArray("_UnderwaterLightPositions"), boids.GetVectorArray("_LightPositions"));
    }

    [Fact]
    public void AmbienceCrossfadesWithTheWaterAndFadesOutWhenASceneLoads() {
        var s = new OutlierScene();
        var ambience = s.Add<BonoboAmbienceAudio>("Ambience");
        ambience.main = s.main;
        ambience.desertAmbience = s.Add<AudioSource>("Desert");
        ambience.oceanAmbience = s.Add<AudioSource>("Ocean");
        ambience.underwaterAmbience = s.Add<AudioSource>("Underwater");
        // The levels differ so that each volume shows which target it faded to: desert 0.5, ocean
        // and underwater 1.
        ambience.desertAmbienceLevel = 0.5f;
        ambience.oceanAmbienceLevel = ambience.underwaterAmbienceLevel = 1f;
        s.Start();
        s.FlyTo(0, 10);
        Player.Run(1f);
        Assert.Equal(0.5f, ambience.desertAmbience.volume, 2);
        Assert.Equal(1f, ambience.oceanAmbience.volume, 2);
        Assert.True(ambience.oceanAmbience.isPlaying);
        Assert.False(ambience.underwaterAmbience.isPlaying);

        s.steering.yLimitLow = -30;
        s.FlyTo(0, -10);
        Player.Run(1f);
        Assert.False(ambience.oceanAmbience.isPlaying);
        Assert.Equal(1f, ambience.underwaterAmbience.volume, 2);
        Assert.True(ambience.underwaterAmbience.isPlaying);

        // Loading the boot scene additively starts a fade. At 2.5 seconds the underwater volume is
        // partway down; by 5.5 seconds desert and underwater are both silent.
        SceneManager.LoadScene(Main.BootScene, LoadSceneMode.Additive);
        Player.Run(2.5f);
        Assert.InRange(ambience.underwaterAmbience.volume, 0.1f, 0.9f);
        Player.Run(3f);
        Assert.Equal(0f, ambience.underwaterAmbience.volume + ambience.desertAmbience.volume);
    }

    [Fact]
    public void HoldingTheFlockInTheLastStageSlowsTheWorldIntoPlaygroundMode() {
        var s = new OutlierScene().Start();
        s.EnterState(5);
        GvrController.ClickButton = true;
        // Holding the button in stage 5 slows the world. At 2.5 seconds the multiplier is between
        // 0.45 and 0.6; by 5.5 seconds playground mode is entered at 0.1 and the jellyfish nearly
        // stop.
        Player.Run(2.5f);
        Assert.InRange(s.main.speedMultiplier, 0.45f, 0.6f);

        Player.Run(3f);
        Assert.True(s.Logged("Entered playground mode"));
        Assert.Equal(0.1f, s.main.speedMultiplier, 2);
        Assert.True(s.jellyfish.speedScale < 0.0001f);
        Player.Run(5f);
        // After 10.5 seconds of holding, the effect parameter is partway in (0.3 to 0.9). It
        // returns to 0 by 4.5 seconds after release, once speed 1 and jellyfish speed 0.005 are
        // restored.
        Assert.InRange(s.Received(Param.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool), 0.3f, 0.9f);

        GvrController.ClickButton = false;
        Player.Run(1f);
        Assert.True(s.Logged("Exited playground mode"));
        Assert.Equal(1f, s.main.speedMultiplier);
        Assert.Equal(0.005f, s.jellyfish.speedScale);
        Player.Run(3.5f);
        Assert.Equal(0f, s.Received(Param.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool));
    }

    [Fact]
    public void LettingGoBeforePlaygroundModeRestoresTheWorldsSpeed() {
        var s = new OutlierScene().Start();
        s.EnterState(5);
        GvrController.ClickButton = true;
        Player.Run(2.5f);
        // Letting go at 2.5 seconds, before playground mode, restores speed and jellyfish at once,
        // and playground mode is never entered.
        GvrController.ClickButton = false;
        Player.Step();
        Assert.Equal(1f, s.main.speedMultiplier);
        Assert.Equal(0.005f, s.jellyfish.speedScale);
        Player.Run(5f);
        Assert.False(s.Logged("Entered playground mode"));
    }

    [Fact]
    public void SandRocksComeBackWhenTheSandsAreArmedAgain() {
        var s = new OutlierScene().Start();
        s.EnterState(0);
        Player.Run(2f);
        s.EnterState(2);
        // Ten times the speed for three seconds in stage 2 scrolls every sand rock away.
        // Re-entering stage 0 re-arms the sands and brings rocks back within two seconds.
        s.main.speedMultiplier = 10f;
        Player.Run(3f);
        MeshRenderer rocks = s.main.sandGreebles.GetComponent<MeshRenderer>();
        Assert.DoesNotContain(rocks.material.GetMatrixArray("_GreebleTransforms"), m => m.m00 != 0f);

        s.main.speedMultiplier = 1f;
        s.EnterState(0);
        Player.Run(2f);
        Assert.Contains(rocks.material.GetMatrixArray("_GreebleTransforms"), m => m.m00 != 0f);
        Assert.True(rocks.enabled && rocks.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheTerrainDepressionIsTheOneUnderTheCamera() {
        var s = new OutlierScene().Start();
        s.EnterState(2);
        // A high noise base and a 75× multiplier for half a second move the terrain so that a
        // depression lies under the camera at (10, 10).
        s.terrain.noiseBase = 20f;
        s.main.speedMultiplier = 75f;
        Player.Run(0.5f);
        s.FlyTo(10, 10);
        Vector3 camera = Camera.main.transform.position;
        s.terrain.EvaluateHeight(camera.x, camera.z, out float depression);
        Assert.True(depression > 0f);
        // GetDepression must report the same depression that EvaluateHeight gives at the camera's
        // x and z.
        Assert.Equal(depression, s.terrain.GetDepression());
    }

    [Fact]
    public void PolesStandOnTheHighestSurfaceUnderThem() {
        var s = new OutlierScene().Start();
        s.EnterState(1);
        BonoboPoles.Pole pole = s.poles.poles[2];
        Player.Step();
        // In stage 1 the pole light sits on the sands, offset by the pole's height along the sand
        // normal.
        Vector3 onSands = new Vector3(pole.x, s.sands.EvaluateHeight(pole.x, pole.z), pole.z) + s.sands.EvaluateNormal(pole.x, pole.z) * pole.height;
        Assert.True((onSands - pole.light.position).magnitude < 0.001f);

        s.EnterState(4);
        // In stage 4, a terrain height of 30 is above the ocean, so the light stands straight up
        // at 30 + height. At -30 the ocean is higher, so the light sits on the ocean along its
        // normal.
        pole.terrainHeight = 30f;
        Player.Step();
        Assert.Equal(new Vector3(pole.x, 30f + pole.height, pole.z), pole.light.position);

        pole.terrainHeight = -30f;
        Player.Step();
        Vector3 onOcean = new Vector3(pole.x, s.ocean.EvaluateHeight(pole.x, pole.z), pole.z) + s.ocean.EvaluateNormal(pole.x, pole.z) * pole.height;
        Assert.True((onOcean - pole.light.position).magnitude < 0.001f);
    }
}
