// The car front end and HeavyFade fade through DOTween and iTween: these tests join the build
// with those stand-ins, when HeavyCarInterface.cs and HeavyFade.cs leave the Compile Remove list.

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class AudioFadeFrontEndTests {
    /// <summary>
    /// Each test begins with Player.Reset, since the engine's world is static and shared between
    /// tests.
    /// </summary>
    public AudioFadeFrontEndTests() { Player.Reset(); }

    [Fact]
    public void CarLoadsItsClipsThenPlaysFadesInAndFansOutThePatchsMessages() {
        var go = new GameObject("Car");
        // The object stays inactive while its components are added and wired, so their start-up
        // code runs only at SetActive(true), with every field already set.
        go.SetActive(false);
        var patch = go.AddComponent<Hv_horizons_car_AudioLib>();
        var front = go.AddComponent<HeavyCarInterface>();
        front.heavyWrapper = patch;
        front.audioSource = go.GetComponent<AudioSource>();
        // Volume starts at 0, so the later check at 1 shows the fade-in has finished within the
        // 1.1 seconds run.
        front.audioSource.volume = 0f;
        // The kick clip is two channels of one frame, and the table asserts show its two
        // interleaved values stored as they are.
        front.sampleList = new List<AudioClip> { Patch.Clip("kick", 2, 0.1f, 0.2f), Patch.Clip("snare", 1, 0.5f) };
        int loaded = 0, ticks = 0;
        var heard = new List<(string, float)>();
        front.OnAudioLoaded += () => loaded++;
        front.OnTick += () => ticks++;
        front.state += v => heard.Add(("state", v));
        front.build_progress += v => heard.Add(("build_progress", v));
        go.SetActive(true);
        Player.Step();

        IntPtr ctx = Patch.Of(patch);
        Assert.Equal(new[] { 0.1f, 0.2f }, Patch.Table(ctx, "kick"));
        Assert.Equal(new[] { 0.5f }, Patch.Table(ctx, "snare"));
        // Loading empties sampleList and then sends Go_to_state -1 and Start 1 to the patch.
        Assert.Empty(front.sampleList);
        Assert.True(front.audioSource.isPlaying);
        Assert.Equal(1, loaded);
        Assert.Equal(-1f, Patch.Received(ctx, (uint)Hv_horizons_car_AudioLib.Parameter.Go_to_state).value);
        Assert.Equal(1f, Patch.Received(ctx, (uint)Hv_horizons_car_AudioLib.Parameter.Start).value);
        Player.Run(1.1f);
        Assert.Equal(1f, front.audioSource.volume);

        front.OnFxChange(CarInputEffect.glitcher_on, true);
        // The orientation's x reaches Pitch unchanged, while its y of -2 reaches Roll as -1.
        front.OnOrientation(new Vector3(0.5f, -2f, 0f));
        Assert.Equal(1f, Patch.Received(ctx, (uint)Hv_horizons_car_AudioLib.Parameter.Glitcher_on).value);
        Assert.Equal(0.5f, Patch.Received(ctx, (uint)Hv_horizons_car_AudioLib.Parameter.Pitch).value);
        Assert.Equal(-1f, Patch.Received(ctx, (uint)Hv_horizons_car_AudioLib.Parameter.Roll).value);

        // These messages are handled on the next Step, not when sent; tick_16 goes to OnTick alone
        // and never reaches the named events.
        Patch.hv_standin_send(ctx, "state", 3f);
        Patch.hv_standin_send(ctx, "tick_16", 1f);
        Patch.hv_standin_send(ctx, "build_progress", 0.5f);
        Player.Step();
        Assert.Equal(new[] { ("state", 3f), ("build_progress", 0.5f) }, heard);
        Assert.Equal(1, ticks);
    }

    [Fact]
    public void HeavyFadeFadesItsSourceOverFadeTime() {
        var go = new GameObject("Fade");
        go.SetActive(false);
        var fade = go.AddComponent<HeavyFade>();
        fade.target = go.AddComponent<AudioSource>();
        fade.fadeTime = 1f;
        go.SetActive(true);

        // Half of the 1 second fadeTime leaves the volume strictly between its ends, and 1.1
        // seconds in all brings it to exactly 1.
        Player.Run(0.5f);
        Assert.InRange(fade.target.volume, 0.01f, 0.99f);
        Player.Run(0.6f);
        Assert.Equal(1f, fade.target.volume);
    }
}

