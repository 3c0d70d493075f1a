/*
 * Checks the front-end components that sit between the scene and a patch: how each one loads its
 * AudioClips into the patch's tables, starts playback and passes the patch's messages on through
 * OnAudioLoaded, OnTick and OnMessageReceived. Each test builds its objects inactive, wires them,
 * activates them and steps a frame. It then sends messages into the native context and steps again
 * so they are delivered. In the cases shown, tick messages reach OnTick and not the message list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class AudioFrontEndTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so these counters and this list start empty every
    /// time.
    /// </summary>
    readonly List<(string, float)> messages = new List<(string, float)>();
    int loaded, ticks;

    public AudioFrontEndTests() { Player.Reset(); }

    /// <summary>
    /// Hooks all three events into the shared fields; callers hook either before activation or, as
    /// the Tortanor test does, before calling SendSamplesToHeavy themselves, so the single load
    /// event is counted.
    /// </summary>
    void Listen(HeavyInterface front) {
        front.OnAudioLoaded += () => loaded++;
        front.OnTick += () => ticks++;
        front.OnMessageReceived += (name, value) => messages.Add((name, value));
    }

    [Fact]
    public void TortanorSendsItsClipsToTablesAndHandsMessagesOn() {
        var go = new GameObject("Tortanor");
        go.SetActive(false);
        var patch = go.AddComponent<Hv_horizons_tortanor_AudioLib>();
        var front = go.AddComponent<HeavyTortanorInterface>();
        go.SetActive(true);
        Player.Step();
        Listen(front);

        // Tortanor copies each clip's interleaved data whole: drone is 2 channels of 2 frames, and
        // its table holds all four values.
        front.SendSamplesToHeavy(new List<AudioClip> { Patch.Clip("drone", 2, 0.1f, 0.2f, 0.3f, 0.4f), Patch.Clip("click", 1, 1f) });

        IntPtr ctx = Patch.Of(patch);
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, Patch.Table(ctx, "drone"));
        Assert.Equal(new[] { 1f }, Patch.Table(ctx, "click"));
        Assert.Equal(1, loaded);

        // "1-tick" counts as a tick, while "e-high" reaches the message list with its value.
        Patch.hv_standin_send(ctx, "1-tick", 1f);
        Patch.hv_standin_send(ctx, "e-high", 0.5f);
        Player.Step();
        Assert.Equal(1, ticks);
        Assert.Equal(new[] { ("e-high", 0.5f) }, messages);
    }

    [Fact]
    public void OutlierLoadsEachPatchsClipsIntoItsOwnTablesThenPlays() {
        var mainGo = new GameObject("Main");
        var swellsGo = new GameObject("Swells");
        var frontGo = new GameObject("Heavy");
        frontGo.SetActive(false);
        var main = mainGo.AddComponent<Hv_outlier_main_AudioLib>();
        var swells = swellsGo.AddComponent<Hv_outlier_swells_AudioLib>();
        var front = frontGo.AddComponent<HeavyBonoboInterface>();
        front.heavyMainWrapper = main;
        front.heavySwellsWrapper = swells;
        // The AudioSources are taken from the two patch objects, which carry them once their
        // patches are added.
        front.audioSources = new List<AudioSource> { mainGo.GetComponent<AudioSource>(), swellsGo.GetComponent<AudioSource>() };
        front.mainSampleList = new List<AudioClip> { Patch.Clip("bass", 1, 0.5f, -0.5f) };
        front.swellsSampleList = new List<AudioClip> { Patch.Clip("pad", 2, 0.1f, 0.2f) };
        Listen(front);
        frontGo.SetActive(true);
        Player.Step();

        IntPtr mainCtx = Patch.Of(main), swellsCtx = Patch.Of(swells);
        Assert.Equal(new[] { 0.5f, -0.5f }, Patch.Table(mainCtx, "bass"));
        Assert.Equal(new[] { 0.1f, 0.2f }, Patch.Table(swellsCtx, "pad"));
        // Empty tables on the other patch show that each clip went only to the patch its list
        // belongs to.
        Assert.Empty(Patch.Table(mainCtx, "pad"));
        Assert.Empty(Patch.Table(swellsCtx, "bass"));
        Assert.True(front.audioSources.TrueForAll(s => s.isPlaying));
        Assert.Equal(1, loaded);

        Patch.hv_standin_send(mainCtx, "current_state", 2f);
        Patch.hv_standin_send(swellsCtx, "swell_hit_0", 1500f);
        Player.Step();
        // Messages from both patches reach the one handler in the order they were sent.
        Assert.Equal(new[] { ("current_state", 2f), ("swell_hit_0", 1500f) }, messages);
    }

    [Fact]
    public void FlySplitsClipsIntoOneTablePerChannelPlaysAndHandsMessagesOn() {
        var go = new GameObject("Fly");
        go.SetActive(false);
        var patch = go.AddComponent<Hv_horizons_fly_LibWrapper>();
        var front = go.AddComponent<HeavyPluginWrapper>();
        front.heavyWrapper = patch;
        front.audioSource = go.GetComponent<AudioSource>();
        // Two channels of three frames: (1, -1), (2, -2), (3, -3); split per channel, pad-0 gets
        // 1, 2, 3 and pad-1 gets -1, -2, -3.
        front.samples = new List<AudioClip> { Patch.Clip("pad", 2, 1f, -1f, 2f, -2f, 3f, -3f) };
        Listen(front);
        go.SetActive(true);
        Player.Step();

        IntPtr ctx = Patch.Of(patch);
        Assert.Equal(new[] { 1f, 2f, 3f }, Patch.Table(ctx, "pad-0"));
        Assert.Equal(new[] { -1f, -2f, -3f }, Patch.Table(ctx, "pad-1"));
        Assert.Equal(1, loaded);
        Assert.True(front.audioSource.isPlaying);

        uint cutoff = Patch.hv_stringToHash("cutoff");
        // SendFloat takes the hash as an int, and the unchecked cast reinterprets its bits, so a
        // hash above int.MaxValue comes back to the same uint in the patch.
        front.SendFloat(unchecked((int)cutoff), 0.7f);
        Assert.Equal((1u, 0.7f), Patch.Received(ctx, cutoff));

        Patch.hv_standin_send(ctx, "chord_play", 3f);
        Patch.hv_standin_send(ctx, "drum_tick", 1f);
        Player.Step();
        Assert.Equal(new[] { ("chord_play", 3f) }, messages);
        Assert.Equal(1, ticks);
    }

    [Fact]
    public void MessageCaptureKeepsEachNamesHistoryAndLastValue() {
        var go = new GameObject("Tortanor");
        go.SetActive(false);
        var patch = go.AddComponent<Hv_horizons_tortanor_AudioLib>();
        var capture = go.AddComponent<HeavyMessageCapture>();
        capture.hvy = go.AddComponent<HeavyTortanorInterface>();
        go.SetActive(true);
        Player.Step();

        IntPtr ctx = Patch.Of(patch);
        Patch.hv_standin_send(ctx, "light_3", 1f);
        Patch.hv_standin_send(ctx, "2-sfx", 9f);
        Patch.hv_standin_send(ctx, "light_3", 0.25f);
        Patch.hv_standin_send(ctx, "e-low", 5f);
        Player.Step();

        Assert.Equal(new[] { "light_3", "e-low" }, capture.history.ConvertAll(h => h.name));
        Assert.Equal(0.25f, capture.history[0].lastValue);
        Assert.Equal(new[] { 1f, 0.25f }, capture.history[0].history);
        Assert.Equal(5f, capture.history[1].lastValue);
    }
}
