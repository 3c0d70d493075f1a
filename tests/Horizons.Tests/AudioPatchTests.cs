/*
 * Runs the same checks over every patch wrapper type through reflection. Each wrapper is built on
 * an inactive object that is then switched on, its native context is dug out with Patch.Of, and
 * what the patch received or holds in its tables is read back through native exports. The Patch
 * helpers are shared with the other audio and car tests, which also use Clip to build interleaved
 * AudioClips. Theories take their types from Wrappers, or from WrappersWithParameters for the
 * wrappers that have a SetFloatParameter method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// What a patch's native context holds, read through the Heavy stand-in's exports.
static class Patch {
    /// <summary>
    /// Every import names this one library, and the tests pass it contexts from every wrapper type,
    /// not only the car's.
    /// </summary>
    const string Lib = "Hv_horizons_car_AudioLib";
    [DllImport(Lib)] public static extern double hv_getSampleRate(IntPtr ctx);
    [DllImport(Lib)] public static extern uint hv_getCurrentSample(IntPtr ctx);
    [DllImport(Lib)] public static extern uint hv_stringToHash(string s);
    [DllImport(Lib)] static extern uint hv_standin_received(IntPtr ctx, uint hash, out float value);
    [DllImport(Lib)] static extern uint hv_table_getLength(IntPtr ctx, uint hash);
    [DllImport(Lib)] static extern IntPtr hv_table_getBuffer(IntPtr ctx, uint hash);
    [DllImport(Lib)] public static extern void hv_standin_send(IntPtr ctx, string name, float value);

    // The native context behind a wrapper component.
    public static IntPtr Of(MonoBehaviour wrapper) {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        // Two hops through private instance fields that are both named _context: first the
        // wrapper's object, then that object's IntPtr; a missing field gives a
        // NullReferenceException and fails the test.
        object context = wrapper.GetType().GetField("_context", Private).GetValue(wrapper);
        return (IntPtr)context.GetType().GetField("_context", Private).GetValue(context);
    }

    public static (uint count, float value) Received(IntPtr ctx, uint hash) {
        // As the asserts read it, count is how many times the hash was received and value is the
        // last value: (1, v) after the start-up send, and (2, v) after one more.
        uint count = hv_standin_received(ctx, hash, out float value);
        return (count, value);
    }

    public static float[] Table(IntPtr ctx, string name) {
        uint hash = hv_stringToHash(name);
        // A hash with no table gives length 0, so the copy is skipped and an empty array is
        // returned.
        var data = new float[hv_table_getLength(ctx, hash)];
        if (data.Length > 0) Marshal.Copy(hv_table_getBuffer(ctx, hash), data, 0, data.Length);
        return data;
    }

    public static AudioClip Clip(string name, int channels, params float[] interleaved) {
        // Frames are the value count divided by channels, at 48000 Hz and not streamed:
        // Clip("hit", 1, 1, -1, 0.5, 0) is 4 frames of one channel.
        var clip = AudioClip.Create(name, interleaved.Length / channels, channels, 48000, false);
        clip.SetData(interleaved, 0);
        return clip;
    }
}

public class AudioPatchTests {
    public static IEnumerable<object[]> Wrappers => new[] {
        typeof(Hv_e_repeater_AudioLib), typeof(Hv_horizons_car_AudioLib), typeof(Hv_horizons_fly_LibWrapper),
        typeof(Hv_horizons_tortanor_AudioLib), typeof(Hv_horizons_tortanor_noise_AudioLib), typeof(Hv_outlier_flock_AudioLib),
        typeof(Hv_outlier_main_AudioLib), typeof(Hv_outlier_swells_AudioLib), typeof(Hv_outlier_wind_AudioLib),
        typeof(Hv_s_operator_LibWrapper),
    }.Select(t => new object[] { t });

    /// <summary>
    /// GetMethod returns null for wrappers without SetFloatParameter, which leaves them out.
    /// </summary>
    public static IEnumerable<object[]> WrappersWithParameters =>
        Wrappers.Where(w => ((Type)w[0]).GetMethod("SetFloatParameter") != null);

    public AudioPatchTests() { Player.Reset(); }

    static MonoBehaviour Build(Type wrapper) {
        var go = new GameObject(wrapper.Name);
        go.SetActive(false);
        var w = (MonoBehaviour)go.AddComponent(wrapper);
        go.SetActive(true);
        return w;
    }

    // Each Parameter hash with the field that holds its value.
    static IEnumerable<(object parameter, uint hash, FieldInfo field)> Parameters(Type wrapper) {
        Type parameter = wrapper.GetNestedType("Parameter");
        if (parameter == null) yield break;
        foreach (object p in Enum.GetValues(parameter))
            yield return (p, Convert.ToUInt32(p), wrapper.GetFields().Single(f => string.Equals(f.Name, p.ToString(), StringComparison.OrdinalIgnoreCase)));
    }

    [Theory, MemberData(nameof(Wrappers))]
    public void APatchRunsInTheSceneWhileItsSourcePlays(Type wrapper) {
        MonoBehaviour w = Build(wrapper);
        IntPtr ctx = Patch.Of(w);
        Assert.Equal(AudioSettings.outputSampleRate, Patch.hv_getSampleRate(ctx));

        Player.Step();
        foreach (var (_, hash, field) in Parameters(wrapper))
            Assert.Equal((1u, (float)field.GetValue(w)), Patch.Received(ctx, hash));
        Assert.Equal(0u, Patch.hv_getCurrentSample(ctx));

        w.GetComponent<AudioSource>().Play();
        Player.Step();
        Player.Step();
        // Each Step with the source playing advances the patch by 800 samples, so two Steps give
        // 1600.
        Assert.Equal(2u * 800, Patch.hv_getCurrentSample(ctx));
    }

    [Theory, MemberData(nameof(WrappersWithParameters))]
    public void SettingAParameterClampsKeepsAndSendsIt(Type wrapper) {
        MonoBehaviour w = Build(wrapper);
        IntPtr ctx = Patch.Of(w);
        Player.Step();

        foreach (var (p, hash, field) in Parameters(wrapper)) {
            // 1e9 lies beyond any range, so the kept value must come back lower, must read the
            // same through GetFloatParameter and must be the second value the patch received.
            wrapper.GetMethod("SetFloatParameter").Invoke(w, new[] { p, 1e9f });
            float kept = (float)field.GetValue(w);
            Assert.True(kept < 1e9f, p.ToString());
            Assert.Equal(kept, (float)wrapper.GetMethod("GetFloatParameter").Invoke(w, new[] { p }));
            Assert.Equal((2u, kept), Patch.Received(ctx, hash));
        }
    }

    [Fact]
    public void OutlierMainSendsEventsAsBangs() {
        var main = (Hv_outlier_main_AudioLib)Build(typeof(Hv_outlier_main_AudioLib));

        main.SendEvent(Hv_outlier_main_AudioLib.Event.Go_to_3);

        // An event counts as one receipt of its own hash.
        Assert.Equal(1u, Patch.Received(Patch.Of(main), (uint)Hv_outlier_main_AudioLib.Event.Go_to_3).count);
    }

    [Theory, MemberData(nameof(Wrappers))]
    public void FillingATablePutsTheSamplesIntoThePatch(Type wrapper) {
        MonoBehaviour w = Build(wrapper);
        IntPtr ctx = Patch.Of(w);

        wrapper.GetMethod("FillTableWithFloatBuffer").Invoke(w, new object[] { "notes", new[] { 0.1f, 0.2f, 0.3f } });
        wrapper.GetMethod("FillTableWithMonoAudioClip").Invoke(w, new object[] { "hit", Patch.Clip("hit", 1, 1f, -1f, 0.5f, 0f) });

        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, Patch.Table(ctx, "notes"));
        Assert.Equal(new[] { 1f, -1f, 0.5f, 0f }, Patch.Table(ctx, "hit"));

        // A two-channel clip keeps only its first channel: frames (1, 9), (-1, 9), (0.5, 9) leave
        // 1, -1, 0.5.
        wrapper.GetMethod("FillTableWithMonoAudioClip").Invoke(w, new object[] { "pad", Patch.Clip("pad", 2, 1f, 9f, -1f, 9f, 0.5f, 9f) });
        Assert.Equal(new[] { 1f, -1f, 0.5f }, Patch.Table(ctx, "pad"));
    }

    class Recorder {
        public readonly List<(string, float)> messages = new List<(string, float)>();
        /// <summary>
        /// On takes an object so that one method can be bound to each wrapper's own callback type,
        /// and it reads receiverName and value by reflection because the message type differs from
        /// wrapper to wrapper.
        /// </summary>
        public void On(object message) {
            Type t = message.GetType();
            messages.Add(((string)t.GetField("receiverName").GetValue(message), (float)t.GetField("value").GetValue(message)));
        }
    }

    [Theory, MemberData(nameof(Wrappers))]
    public void APatchsMessagesArriveInTheNextUpdate(Type wrapper) {
        MonoBehaviour w = Build(wrapper);
        Player.Step();
        var recorder = new Recorder();
        FieldInfo callback = wrapper.GetField("FloatReceivedCallback");
        callback.SetValue(w, Delegate.CreateDelegate(callback.FieldType, recorder, typeof(Recorder).GetMethod("On")));
        wrapper.GetMethod("RegisterSendHook").Invoke(w, null);

        Patch.hv_standin_send(Patch.Of(w), "beat", 4f);
        // Right after the send nothing has arrived; delivery waits for the next Step's update.
        Assert.Empty(recorder.messages);
        Player.Step();

        Assert.Equal(new[] { ("beat", 4f) }, recorder.messages);
    }
}
