using UnityEngine;

/// <summary>
/// AudioSource is required because OnAudioFilterRead only runs on a GameObject that has one, and
/// that callback is where the engine renders audio.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Hv_s_operator_LibWrapper : MonoBehaviour
{
    /// <summary>
    /// The signature of the handler that Update calls once for each queued float message. Because
    /// Update calls it, the handler runs on the main thread.
    /// </summary>
    public delegate void FloatMessageReceived(FloatMessage message);

    /// <summary>
    /// Update invokes this for every queued message once RegisterSendHook has been called, so
    /// assign it before registering the hook.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    // Float messages are queued up by the context and dispatched on the main thread in Update,
    // so that callbacks may touch the Unity API.
    // This is a small wrapper class to enqueue instances of this message object.
    public class FloatMessage
    {
        public string receiverName;
        public float value;

        /// <summary>
        /// Holds the receiver name and the value exactly as given; nothing is validated here.
        /// </summary>
        public FloatMessage(string name, float x)
        {
            receiverName = name;
            value = x;
        }
    }

    // Indices speeding up lookup when sending commands to the plugin,
    // The actual string names are preserved as they are useful when debugging.
    public enum Parameter : uint
    {
            /// <summary>
            /// Each value is the receiver hash that Start and OnValidate send to.
            /// For example, (uint)Parameter.Op_a_amp is 4144827651, the hash used for op_a_amp, so
            /// SendFloatToReceiver((uint)p, x) reaches the same receiver. If a hash changes, change
            /// it in this enum and in the field comment.
            /// </summary>
            Op_a_amp = 4144827651,
            Op_a_attack = 2711201969,
            Op_a_attack_exp = 3449783527,
            Op_a_attack_peak = 2786363775,
            Op_a_decay = 3939430704,
            Op_a_fm_amt = 1930776502,
            Op_a_phase = 2158376266,
            Op_a_release = 3698804099,
            Op_a_release_exp = 1113702074,
            Op_a_routing = 3497279496,
            Op_a_sustain = 1072197760,
            Op_a_trislope = 1519960062,
            Op_a_tune_coarse = 1387401601,
            Op_a_tune_fine = 2457068416,
            Op_a_waveform = 3809668593,
            Op_b_amp = 1534659244,
            Op_b_attack = 4222864333,
            Op_b_attack_exp = 2375572242,
            Op_b_attack_peak = 3853864598,
            Op_b_decay = 4084363688,
            Op_b_fm_amt = 3781920927,
            Op_b_phase = 2333763594,
            Op_b_release = 3619292352,
            Op_b_release_exp = 52539209,
            Op_b_routing = 3254001855,
            Op_b_sustain = 1250168756,
            Op_b_trislope = 3938419330,
            Op_b_tune_coarse = 3102283692,
            Op_b_tune_fine = 4000099543,
            Op_b_waveform = 2978252513,
            Op_c_amp = 2353264637,
            Op_c_attack = 3959139244,
            Op_c_attack_exp = 3837807693,
            Op_c_attack_peak = 808735244,
            Op_c_decay = 1036790405,
            Op_c_fm_amt = 1619417848,
            Op_c_phase = 1476451853,
            Op_c_release = 3753427543,
            Op_c_release_exp = 1401509831,
            Op_c_routing = 1792106717,
            Op_c_sustain = 3172116778,
            Op_c_trislope = 3189547977,
            Op_c_tune_coarse = 2245864540,
            Op_c_tune_fine = 3437354983,
            Op_c_waveform = 3280984671,
            Op_d_amp = 3345421645,
            Op_d_attack = 601568384,
            Op_d_attack_exp = 3734812403,
            Op_d_attack_peak = 757605973,
            Op_d_decay = 1007002987,
            Op_d_fm_amt = 402794083,
            Op_d_phase = 769477565,
            Op_d_release = 1167148259,
            Op_d_release_exp = 3017079963,
            Op_d_routing = 373424166,
            Op_d_sustain = 212082840,
            Op_d_trislope = 683626797,
            Op_d_tune_coarse = 2930592880,
            Op_d_tune_fine = 1324864475,
            Op_d_waveform = 3297616018,
            /// <summary>
            /// Op_g_* entries address settings shared by all four operators; the Op_a to Op_d
            /// groups repeat one identical set of per-operator settings.
            /// </summary>
            Op_g_algorithm = 1828056837,
            Op_g_all_notes_off = 3499968338,
            Op_g_amp = 1398740844,
            Op_g_beat_loop_hold = 4044597679,
            Op_g_beat_loop_mod = 1022532438,
            Op_g_beat_loop_on = 4191438497,
            Op_g_default = 301611244,
            Op_g_lfo_amount = 3630807373,
            Op_g_lfo_freq = 2788684425,
            Op_g_lfo_routing = 2627449977,
            Op_g_lop_freq = 40745723,
            Op_g_lop_q = 2208120405,
            Op_g_min_velocity = 3916796779,
            Op_g_preset = 3512733519,
            Op_g_tick = 3560161343,
            /// <summary>
            /// The last four entries have no Op_ prefix, but they are sent in the same way as all
            /// the others.
            /// </summary>
            Operator_reset = 2806398286,
            Pitch_in = 2003967182,
            Test_notes = 2660371073,
            Velocity_in = 676428971,
    }


    /// <summary>
    /// Public fields are serialized and shown in the inspector. Each default equals the default of
    /// its private "last seen" mirror, so the first OnValidate sends nothing for a field that was
    /// never edited. If you change a default here, change the mirror too, or one extra send
    /// happens.
    /// </summary>
    public float op_a_amp = 1;      //  range [0, 1], receiver hash: 4144827651
    public float op_a_attack = 50;      //  range [0, 30000], receiver hash: 2711201969
    public float op_a_attack_exp = 1;      //  range [1, 10], receiver hash: 3449783527
    public float op_a_attack_peak = 1;      //  range [0, 1], receiver hash: 2786363775
    public float op_a_decay = 10;      //  range [0, 30000], receiver hash: 3939430704
    public float op_a_fm_amt;      //  range [0, 20000], receiver hash: 1930776502
    public float op_a_phase;      //  range [0, 1], receiver hash: 2158376266
    public float op_a_release = 50;      //  range [0, 30000], receiver hash: 3698804099
    public float op_a_release_exp = 1;      //  range [1, 10], receiver hash: 1113702074
    public float op_a_routing;      //  range [0, 1], receiver hash: 3497279496
    public float op_a_sustain = 0.8f;      //  range [0, 1], receiver hash: 1072197760
    public float op_a_trislope;      //  range [0, 1], receiver hash: 1519960062
    /// <summary>
    /// Clamped to [0.5, 8]. For example, 10 becomes 8 and 0.2 becomes 0.5 before it is sent.
    /// </summary>
    public float op_a_tune_coarse = 1;      //  range [0.5, 8], receiver hash: 1387401601
    /// <summary>
    /// The range is narrow: 1.5 is clamped to 1.1 and 0.5 to 0.9.
    /// </summary>
    public float op_a_tune_fine = 1;      //  range [0.9, 1.1], receiver hash: 2457068416
    public float op_a_waveform;      //  range [0, 3], receiver hash: 3809668593
    public float op_b_amp;      //  range [0, 1], receiver hash: 1534659244
    public float op_b_attack = 50;      //  range [0, 30000], receiver hash: 4222864333
    public float op_b_attack_exp = 1;      //  range [1, 10], receiver hash: 2375572242
    public float op_b_attack_peak = 1;      //  range [0, 1], receiver hash: 3853864598
    public float op_b_decay = 10;      //  range [0, 30000], receiver hash: 4084363688
    public float op_b_fm_amt;      //  range [0, 20000], receiver hash: 3781920927
    public float op_b_phase;      //  range [0, 1], receiver hash: 2333763594
    public float op_b_release = 50;      //  range [0, 30000], receiver hash: 3619292352
    public float op_b_release_exp = 1;      //  range [1, 10], receiver hash: 52539209
    public float op_b_routing;      //  range [0, 1], receiver hash: 3254001855
    public float op_b_sustain = 0.8f;      //  range [0, 1], receiver hash: 1250168756
    public float op_b_trislope;      //  range [0, 1], receiver hash: 3938419330
    public float op_b_tune_coarse = 1;      //  range [0.5, 8], receiver hash: 3102283692
    public float op_b_tune_fine = 1;      //  range [0.9, 1.1], receiver hash: 4000099543
    public float op_b_waveform;      //  range [0, 3], receiver hash: 2978252513
    public float op_c_amp;      //  range [0, 1], receiver hash: 2353264637
    public float op_c_attack = 50;      //  range [0, 30000], receiver hash: 3959139244
    public float op_c_attack_exp = 1;      //  range [1, 10], receiver hash: 3837807693
    public float op_c_attack_peak = 1;      //  range [0, 1], receiver hash: 808735244
    public float op_c_decay = 10;      //  range [0, 30000], receiver hash: 1036790405
    public float op_c_fm_amt;      //  range [0, 20000], receiver hash: 1619417848
    public float op_c_phase;      //  range [0, 1], receiver hash: 1476451853
    public float op_c_release = 50;      //  range [0, 30000], receiver hash: 3753427543
    public float op_c_release_exp = 1;      //  range [1, 10], receiver hash: 1401509831
    public float op_c_routing;      //  range [0, 1], receiver hash: 1792106717
    public float op_c_sustain = 0.8f;      //  range [0, 1], receiver hash: 3172116778
    public float op_c_trislope;      //  range [0, 1], receiver hash: 3189547977
    public float op_c_tune_coarse = 1;      //  range [0.5, 8], receiver hash: 2245864540
    public float op_c_tune_fine = 1;      //  range [0.9, 1.1], receiver hash: 3437354983
    public float op_c_waveform;      //  range [0, 3], receiver hash: 3280984671
    public float op_d_amp;      //  range [0, 1], receiver hash: 3345421645
    public float op_d_attack = 50;      //  range [0, 30000], receiver hash: 601568384
    public float op_d_attack_exp = 1;      //  range [1, 10], receiver hash: 3734812403
    public float op_d_attack_peak = 1;      //  range [0, 1], receiver hash: 757605973
    public float op_d_decay = 10;      //  range [0, 30000], receiver hash: 1007002987
    public float op_d_fm_amt;      //  range [0, 20000], receiver hash: 402794083
    public float op_d_phase;      //  range [0, 1], receiver hash: 769477565
    public float op_d_release = 50;      //  range [0, 30000], receiver hash: 1167148259
    public float op_d_release_exp = 1;      //  range [1, 10], receiver hash: 3017079963
    public float op_d_routing;      //  range [0, 1], receiver hash: 373424166
    public float op_d_sustain = 0.8f;      //  range [0, 1], receiver hash: 212082840
    public float op_d_trislope;      //  range [0, 1], receiver hash: 683626797
    public float op_d_tune_coarse = 1;      //  range [0.5, 8], receiver hash: 2930592880
    public float op_d_tune_fine = 1;      //  range [0.9, 1.1], receiver hash: 1324864475
    public float op_d_waveform;      //  range [0, 3], receiver hash: 3297616018
    /// <summary>
    /// Clamped as a float, not rounded, so a value such as 1.4 reaches the engine unchanged.
    /// </summary>
    public float op_g_algorithm;      //  range [0, 2], receiver hash: 1828056837
    public float op_g_all_notes_off;      //  range [0, 1], receiver hash: 3499968338
    public float op_g_amp = 1;      //  range [0, 1], receiver hash: 1398740844
    public float op_g_beat_loop_hold = 80;      //  range [0, 100000], receiver hash: 4044597679
    public float op_g_beat_loop_mod = 2;      //  range [0, 16], receiver hash: 1022532438
    public float op_g_beat_loop_on;      //  range [0, 1], receiver hash: 4191438497
    public float op_g_default;      //  range [0, 1], receiver hash: 301611244
    public float op_g_lfo_amount;      //  range [0, 1], receiver hash: 3630807373
    public float op_g_lfo_freq;      //  range [0, 2000], receiver hash: 2788684425
    public float op_g_lfo_routing;      //  range [0, 1], receiver hash: 2627449977
    public float op_g_lop_freq = 20000;      //  range [0, 20000], receiver hash: 40745723
    public float op_g_lop_q = 1;      //  range [0, 10], receiver hash: 2208120405
    public float op_g_min_velocity;      //  range [0, 127], receiver hash: 3916796779
    public float op_g_preset;      //  range [0, 4], receiver hash: 3512733519
    /// <summary>
    /// The upper bound is 1e7, written as 10000000 in the clamp calls.
    /// </summary>
    public float op_g_tick;      //  range [0, 1e+07], receiver hash: 3560161343
    public float operator_reset;      //  range [0, 1], receiver hash: 2806398286
    /// <summary>
    /// pitch_in and velocity_in start at 64 and are clamped to [0, 127].
    /// </summary>
    public float pitch_in = 64;      //  range [0, 127], receiver hash: 2003967182
    public float test_notes;      //  range [0, 1], receiver hash: 2660371073
    public float velocity_in = 64;      //  range [0, 127], receiver hash: 676428971

    /// <summary>
    /// Messages are queued, and Update dispatches them, only after this call. Until then Update
    /// leaves the queue untouched.
    /// </summary>
    public void RegisterSendHook() {
        _context.RegisterSendHook();
    }

    // immediately dispatch a bang to a named receiver
    public void SendBangToReceiver(uint receiverHash) {
        _context.SendBangToReceiver(receiverHash);
    }

    // immediately dispatch a float to a named receiver
    public void SendFloatToReceiver(uint receiverHash, float x) {
        _context.SendFloatToReceiver(receiverHash, x);
    }

    // this will overwrite the table's entire buffer with individual samples of an audio clip
    // for audio clips with multiple channels, only the first channel will be used
    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip) {
        // Multi-channel clips are still loaded after the warning; the warning does not stop the
        // load.
        if (clip.channels > 1) {
            Debug.LogWarning("Hv_s_operator_LibWrapper: Only loading first channel of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        }
        // clip.samples is the clip length in sample frames; GetData reads them interleaved. A clip
        // with 44100 samples gives a table of 44100 floats.
        float[] buffer = new float[clip.samples * clip.channels];
        clip.GetData(buffer, 0);
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        System.Array.Resize(ref buffer, clip.samples);
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    // this will overwrite the table's entire buffer with a float buffer of raw samples values
    public void FillTableWithFloatBuffer(string tableName, float[] buffer) {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    // private members
    private Hv_s_operator_Context _context;
    /// <summary>
    /// Each mirror holds the last clamped value sent through OnValidate. A mirror that differs from
    /// its public field is what triggers a send. Start does not write these mirrors.
    /// </summary>
    private float _op_a_amp = 1;      // stores last seen value of op_a_amp
    private float _op_a_attack = 50;      // stores last seen value of op_a_attack
    private float _op_a_attack_exp = 1;      // stores last seen value of op_a_attack_exp
    private float _op_a_attack_peak = 1;      // stores last seen value of op_a_attack_peak
    private float _op_a_decay = 10;      // stores last seen value of op_a_decay
    private float _op_a_fm_amt = 0;      // stores last seen value of op_a_fm_amt
    private float _op_a_phase = 0;      // stores last seen value of op_a_phase
    private float _op_a_release = 50;      // stores last seen value of op_a_release
    private float _op_a_release_exp = 1;      // stores last seen value of op_a_release_exp
    private float _op_a_routing = 0;      // stores last seen value of op_a_routing
    private float _op_a_sustain = 0.8f;      // stores last seen value of op_a_sustain
    private float _op_a_trislope = 0;      // stores last seen value of op_a_trislope
    private float _op_a_tune_coarse = 1;      // stores last seen value of op_a_tune_coarse
    private float _op_a_tune_fine = 1;      // stores last seen value of op_a_tune_fine
    private float _op_a_waveform = 0;      // stores last seen value of op_a_waveform
    private float _op_b_amp = 0;      // stores last seen value of op_b_amp
    private float _op_b_attack = 50;      // stores last seen value of op_b_attack
    private float _op_b_attack_exp = 1;      // stores last seen value of op_b_attack_exp
    private float _op_b_attack_peak = 1;      // stores last seen value of op_b_attack_peak
    private float _op_b_decay = 10;      // stores last seen value of op_b_decay
    private float _op_b_fm_amt = 0;      // stores last seen value of op_b_fm_amt
    private float _op_b_phase = 0;      // stores last seen value of op_b_phase
    private float _op_b_release = 50;      // stores last seen value of op_b_release
    private float _op_b_release_exp = 1;      // stores last seen value of op_b_release_exp
    private float _op_b_routing = 0;      // stores last seen value of op_b_routing
    private float _op_b_sustain = 0.8f;      // stores last seen value of op_b_sustain
    private float _op_b_trislope = 0;      // stores last seen value of op_b_trislope
    private float _op_b_tune_coarse = 1;      // stores last seen value of op_b_tune_coarse
    private float _op_b_tune_fine = 1;      // stores last seen value of op_b_tune_fine
    private float _op_b_waveform = 0;      // stores last seen value of op_b_waveform
    private float _op_c_amp = 0;      // stores last seen value of op_c_amp
    private float _op_c_attack = 50;      // stores last seen value of op_c_attack
    private float _op_c_attack_exp = 1;      // stores last seen value of op_c_attack_exp
    private float _op_c_attack_peak = 1;      // stores last seen value of op_c_attack_peak
    private float _op_c_decay = 10;      // stores last seen value of op_c_decay
    private float _op_c_fm_amt = 0;      // stores last seen value of op_c_fm_amt
    private float _op_c_phase = 0;      // stores last seen value of op_c_phase
    private float _op_c_release = 50;      // stores last seen value of op_c_release
    private float _op_c_release_exp = 1;      // stores last seen value of op_c_release_exp
    private float _op_c_routing = 0;      // stores last seen value of op_c_routing
    private float _op_c_sustain = 0.8f;      // stores last seen value of op_c_sustain
    private float _op_c_trislope = 0;      // stores last seen value of op_c_trislope
    private float _op_c_tune_coarse = 1;      // stores last seen value of op_c_tune_coarse
    private float _op_c_tune_fine = 1;      // stores last seen value of op_c_tune_fine
    private float _op_c_waveform = 0;      // stores last seen value of op_c_waveform
    private float _op_d_amp = 0;      // stores last seen value of op_d_amp
    private float _op_d_attack = 50;      // stores last seen value of op_d_attack
    private float _op_d_attack_exp = 1;      // stores last seen value of op_d_attack_exp
    private float _op_d_attack_peak = 1;      // stores last seen value of op_d_attack_peak
    private float _op_d_decay = 10;      // stores last seen value of op_d_decay
    private float _op_d_fm_amt = 0;      // stores last seen value of op_d_fm_amt
    private float _op_d_phase = 0;      // stores last seen value of op_d_phase
    private float _op_d_release = 50;      // stores last seen value of op_d_release
    private float _op_d_release_exp = 1;      // stores last seen value of op_d_release_exp
    private float _op_d_routing = 0;      // stores last seen value of op_d_routing
    private float _op_d_sustain = 0.8f;      // stores last seen value of op_d_sustain
    private float _op_d_trislope = 0;      // stores last seen value of op_d_trislope
    private float _op_d_tune_coarse = 1;      // stores last seen value of op_d_tune_coarse
    private float _op_d_tune_fine = 1;      // stores last seen value of op_d_tune_fine
    private float _op_d_waveform = 0;      // stores last seen value of op_d_waveform
    private float _op_g_algorithm = 0;      // stores last seen value of op_g_algorithm
    private float _op_g_all_notes_off = 0;      // stores last seen value of op_g_all_notes_off
    private float _op_g_amp = 1;      // stores last seen value of op_g_amp
    private float _op_g_beat_loop_hold = 80;      // stores last seen value of op_g_beat_loop_hold
    private float _op_g_beat_loop_mod = 2;      // stores last seen value of op_g_beat_loop_mod
    private float _op_g_beat_loop_on = 0;      // stores last seen value of op_g_beat_loop_on
    private float _op_g_default = 0;      // stores last seen value of op_g_default
    private float _op_g_lfo_amount = 0;      // stores last seen value of op_g_lfo_amount
    private float _op_g_lfo_freq = 0;      // stores last seen value of op_g_lfo_freq
    private float _op_g_lfo_routing = 0;      // stores last seen value of op_g_lfo_routing
    private float _op_g_lop_freq = 20000;      // stores last seen value of op_g_lop_freq
    private float _op_g_lop_q = 1;      // stores last seen value of op_g_lop_q
    private float _op_g_min_velocity = 0;      // stores last seen value of op_g_min_velocity
    private float _op_g_preset = 0;      // stores last seen value of op_g_preset
    private float _op_g_tick = 0;      // stores last seen value of op_g_tick
    private float _operator_reset = 0;      // stores last seen value of operator_reset
    private float _pitch_in = 64;      // stores last seen value of pitch_in
    private float _test_notes = 0;      // stores last seen value of test_notes
    private float _velocity_in = 64;      // stores last seen value of velocity_in

    /// <summary>
    /// The context is created in Awake, before Start and before any audio callback, using the
    /// current output sample rate. Changing the order would leave _context null in Start.
    /// </summary>
    private void Awake() {
        _context = new Hv_s_operator_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    /// <summary>
    /// Pushes every parameter once, clamped, so the engine matches the inspector at startup. The
    /// mirrors are not updated here. A field whose value differs from its default is therefore sent
    /// again on the next OnValidate, and an out-of-range field stays unclamped in the inspector
    /// until then.
    /// </summary>
    private void Start() {
        // Each pair sends a receiver hash followed by the clamped value.
        _context.SendFloatToReceiver((uint)Parameter.Op_a_amp,
            Mathf.Clamp(op_a_amp, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_attack,
            Mathf.Clamp(op_a_attack, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_attack_exp,
            Mathf.Clamp(op_a_attack_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_attack_peak,
            Mathf.Clamp(op_a_attack_peak, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_decay,
            Mathf.Clamp(op_a_decay, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_fm_amt,
            Mathf.Clamp(op_a_fm_amt, 0, 20000));     // range [0, 20000]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_phase,
            Mathf.Clamp(op_a_phase, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_release,
            Mathf.Clamp(op_a_release, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_release_exp,
            Mathf.Clamp(op_a_release_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_routing,
            Mathf.Clamp(op_a_routing, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_sustain,
            Mathf.Clamp(op_a_sustain, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_trislope,
            Mathf.Clamp(op_a_trislope, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_tune_coarse,
            Mathf.Clamp(op_a_tune_coarse, 0.5f, 8));     // range [0.5, 8]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_tune_fine,
            Mathf.Clamp(op_a_tune_fine, 0.9f, 1.1f));     // range [0.9, 1.1]
        _context.SendFloatToReceiver((uint)Parameter.Op_a_waveform,
            Mathf.Clamp(op_a_waveform, 0, 3));     // range [0, 3]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_amp,
            Mathf.Clamp(op_b_amp, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_attack,
            Mathf.Clamp(op_b_attack, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_attack_exp,
            Mathf.Clamp(op_b_attack_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_attack_peak,
            Mathf.Clamp(op_b_attack_peak, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_decay,
            Mathf.Clamp(op_b_decay, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_fm_amt,
            Mathf.Clamp(op_b_fm_amt, 0, 20000));     // range [0, 20000]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_phase,
            Mathf.Clamp(op_b_phase, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_release,
            Mathf.Clamp(op_b_release, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_release_exp,
            Mathf.Clamp(op_b_release_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_routing,
            Mathf.Clamp(op_b_routing, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_sustain,
            Mathf.Clamp(op_b_sustain, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_trislope,
            Mathf.Clamp(op_b_trislope, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_tune_coarse,
            Mathf.Clamp(op_b_tune_coarse, 0.5f, 8));     // range [0.5, 8]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_tune_fine,
            Mathf.Clamp(op_b_tune_fine, 0.9f, 1.1f));     // range [0.9, 1.1]
        _context.SendFloatToReceiver((uint)Parameter.Op_b_waveform,
            Mathf.Clamp(op_b_waveform, 0, 3));     // range [0, 3]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_amp,
            Mathf.Clamp(op_c_amp, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_attack,
            Mathf.Clamp(op_c_attack, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_attack_exp,
            Mathf.Clamp(op_c_attack_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_attack_peak,
            Mathf.Clamp(op_c_attack_peak, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_decay,
            Mathf.Clamp(op_c_decay, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_fm_amt,
            Mathf.Clamp(op_c_fm_amt, 0, 20000));     // range [0, 20000]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_phase,
            Mathf.Clamp(op_c_phase, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_release,
            Mathf.Clamp(op_c_release, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_release_exp,
            Mathf.Clamp(op_c_release_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_routing,
            Mathf.Clamp(op_c_routing, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_sustain,
            Mathf.Clamp(op_c_sustain, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_trislope,
            Mathf.Clamp(op_c_trislope, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_tune_coarse,
            Mathf.Clamp(op_c_tune_coarse, 0.5f, 8));     // range [0.5, 8]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_tune_fine,
            Mathf.Clamp(op_c_tune_fine, 0.9f, 1.1f));     // range [0.9, 1.1]
        _context.SendFloatToReceiver((uint)Parameter.Op_c_waveform,
            Mathf.Clamp(op_c_waveform, 0, 3));     // range [0, 3]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_amp,
            Mathf.Clamp(op_d_amp, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_attack,
            Mathf.Clamp(op_d_attack, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_attack_exp,
            Mathf.Clamp(op_d_attack_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_attack_peak,
            Mathf.Clamp(op_d_attack_peak, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_decay,
            Mathf.Clamp(op_d_decay, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_fm_amt,
            Mathf.Clamp(op_d_fm_amt, 0, 20000));     // range [0, 20000]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_phase,
            Mathf.Clamp(op_d_phase, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_release,
            Mathf.Clamp(op_d_release, 0, 30000));     // range [0, 30000]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_release_exp,
            Mathf.Clamp(op_d_release_exp, 1, 10));     // range [1, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_routing,
            Mathf.Clamp(op_d_routing, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_sustain,
            Mathf.Clamp(op_d_sustain, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_trislope,
            Mathf.Clamp(op_d_trislope, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_tune_coarse,
            Mathf.Clamp(op_d_tune_coarse, 0.5f, 8));     // range [0.5, 8]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_tune_fine,
            Mathf.Clamp(op_d_tune_fine, 0.9f, 1.1f));     // range [0.9, 1.1]
        _context.SendFloatToReceiver((uint)Parameter.Op_d_waveform,
            Mathf.Clamp(op_d_waveform, 0, 3));     // range [0, 3]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_algorithm,
            Mathf.Clamp(op_g_algorithm, 0, 2));     // range [0, 2]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_all_notes_off,
            Mathf.Clamp(op_g_all_notes_off, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_amp,
            Mathf.Clamp(op_g_amp, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_hold,
            Mathf.Clamp(op_g_beat_loop_hold, 0, 100000));     // range [0, 100000]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_mod,
            Mathf.Clamp(op_g_beat_loop_mod, 0, 16));     // range [0, 16]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_on,
            Mathf.Clamp(op_g_beat_loop_on, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_default,
            Mathf.Clamp(op_g_default, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_amount,
            Mathf.Clamp(op_g_lfo_amount, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_freq,
            Mathf.Clamp(op_g_lfo_freq, 0, 2000));     // range [0, 2000]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_routing,
            Mathf.Clamp(op_g_lfo_routing, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_lop_freq,
            Mathf.Clamp(op_g_lop_freq, 0, 20000));     // range [0, 20000]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_lop_q,
            Mathf.Clamp(op_g_lop_q, 0, 10));     // range [0, 10]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_min_velocity,
            Mathf.Clamp(op_g_min_velocity, 0, 127));     // range [0, 127]
        _context.SendFloatToReceiver((uint)Parameter.Op_g_preset,
            Mathf.Clamp(op_g_preset, 0, 4));     // range [0, 4]
        // This literal is written out as 10000000, matching the 1e+07 bound in the field comment.
        _context.SendFloatToReceiver((uint)Parameter.Op_g_tick,
            Mathf.Clamp(op_g_tick, 0, 10000000));     // range [0, 1e+07]
        _context.SendFloatToReceiver((uint)Parameter.Operator_reset,
            Mathf.Clamp(operator_reset, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Pitch_in,
            Mathf.Clamp(pitch_in, 0, 127));     // range [0, 127]
        _context.SendFloatToReceiver((uint)Parameter.Test_notes,
            Mathf.Clamp(test_notes, 0, 1));     // range [0, 1]
        _context.SendFloatToReceiver((uint)Parameter.Velocity_in,
            Mathf.Clamp(velocity_in, 0, 127));     // range [0, 127]
    }

    /// <summary>
    /// Runs on the main thread, so callbacks may use the Unity API even though messages are
    /// produced by the context.
    /// </summary>
    private void Update() {
        // dispatch callbacks on the main thread
        if (_context.IsSendHookRegistered()) {
            FloatMessage msg;
            // Drains the whole queue every frame. The loop ends when GetNextMessage returns null,
            // so one busy frame can dispatch many callbacks.
            while ((msg = _context.msgQueue.GetNextMessage()) != null) {
                FloatReceivedCallback(msg);
            }
        }
    }

    /// <summary>
    /// Compares each public field with its mirror and sends only the changed ones. The clamped
    /// value is written back to both, so the inspector shows the clamped number and the next call
    /// sees no difference. For example, op_g_lop_q set to 12 becomes 10 in both fields and 10 is
    /// sent once.
    /// </summary>
    private void OnValidate() {
        // OnValidate can be called in the editor when a value changes.
        // But it's also called at the beginning of the OnAudioFilterRead callback.
        // Therefore, this guard is needed to wait until context is valid.
        if(_context != null) {
            // The clamp happens only after the comparison. An out-of-range value therefore always
            // differs from its mirror once and is corrected on that pass.
            if (_op_a_amp != op_a_amp) {
                // The chained assignment stores the clamped value in the public field and in the
                // mirror. This keeps them equal, so the value is not resent every audio block.
                _op_a_amp = op_a_amp = Mathf.Clamp(op_a_amp, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_amp, _op_a_amp);     // range [0, 1]
            }
            if (_op_a_attack != op_a_attack) {
                _op_a_attack = op_a_attack = Mathf.Clamp(op_a_attack, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_attack, _op_a_attack);     // range [0, 30000]
            }
            if (_op_a_attack_exp != op_a_attack_exp) {
                _op_a_attack_exp = op_a_attack_exp = Mathf.Clamp(op_a_attack_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_attack_exp, _op_a_attack_exp);     // range [1, 10]
            }
            if (_op_a_attack_peak != op_a_attack_peak) {
                _op_a_attack_peak = op_a_attack_peak = Mathf.Clamp(op_a_attack_peak, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_attack_peak, _op_a_attack_peak);     // range [0, 1]
            }
            if (_op_a_decay != op_a_decay) {
                _op_a_decay = op_a_decay = Mathf.Clamp(op_a_decay, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_decay, _op_a_decay);     // range [0, 30000]
            }
            if (_op_a_fm_amt != op_a_fm_amt) {
                _op_a_fm_amt = op_a_fm_amt = Mathf.Clamp(op_a_fm_amt, 0, 20000);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_fm_amt, _op_a_fm_amt);     // range [0, 20000]
            }
            if (_op_a_phase != op_a_phase) {
                _op_a_phase = op_a_phase = Mathf.Clamp(op_a_phase, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_phase, _op_a_phase);     // range [0, 1]
            }
            if (_op_a_release != op_a_release) {
                _op_a_release = op_a_release = Mathf.Clamp(op_a_release, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_release, _op_a_release);     // range [0, 30000]
            }
            if (_op_a_release_exp != op_a_release_exp) {
                _op_a_release_exp = op_a_release_exp = Mathf.Clamp(op_a_release_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_release_exp, _op_a_release_exp);     // range [1, 10]
            }
            if (_op_a_routing != op_a_routing) {
                _op_a_routing = op_a_routing = Mathf.Clamp(op_a_routing, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_routing, _op_a_routing);     // range [0, 1]
            }
            if (_op_a_sustain != op_a_sustain) {
                _op_a_sustain = op_a_sustain = Mathf.Clamp(op_a_sustain, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_sustain, _op_a_sustain);     // range [0, 1]
            }
            if (_op_a_trislope != op_a_trislope) {
                _op_a_trislope = op_a_trislope = Mathf.Clamp(op_a_trislope, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_trislope, _op_a_trislope);     // range [0, 1]
            }
            if (_op_a_tune_coarse != op_a_tune_coarse) {
                // Clamped to [0.5, 8]. For example, 9 is stored and sent as 8.
                _op_a_tune_coarse = op_a_tune_coarse = Mathf.Clamp(op_a_tune_coarse, 0.5f, 8);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_tune_coarse, _op_a_tune_coarse);     // range [0.5, 8]
            }
            if (_op_a_tune_fine != op_a_tune_fine) {
                // Clamped to [0.9, 1.1]. For example, 0.8 is stored and sent as 0.9.
                _op_a_tune_fine = op_a_tune_fine = Mathf.Clamp(op_a_tune_fine, 0.9f, 1.1f);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_tune_fine, _op_a_tune_fine);     // range [0.9, 1.1]
            }
            if (_op_a_waveform != op_a_waveform) {
                _op_a_waveform = op_a_waveform = Mathf.Clamp(op_a_waveform, 0, 3);
                _context.SendFloatToReceiver((uint)Parameter.Op_a_waveform, _op_a_waveform);     // range [0, 3]
            }
            if (_op_b_amp != op_b_amp) {
                _op_b_amp = op_b_amp = Mathf.Clamp(op_b_amp, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_amp, _op_b_amp);     // range [0, 1]
            }
            if (_op_b_attack != op_b_attack) {
                _op_b_attack = op_b_attack = Mathf.Clamp(op_b_attack, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_attack, _op_b_attack);     // range [0, 30000]
            }
            if (_op_b_attack_exp != op_b_attack_exp) {
                _op_b_attack_exp = op_b_attack_exp = Mathf.Clamp(op_b_attack_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_attack_exp, _op_b_attack_exp);     // range [1, 10]
            }
            if (_op_b_attack_peak != op_b_attack_peak) {
                _op_b_attack_peak = op_b_attack_peak = Mathf.Clamp(op_b_attack_peak, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_attack_peak, _op_b_attack_peak);     // range [0, 1]
            }
            if (_op_b_decay != op_b_decay) {
                _op_b_decay = op_b_decay = Mathf.Clamp(op_b_decay, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_decay, _op_b_decay);     // range [0, 30000]
            }
            if (_op_b_fm_amt != op_b_fm_amt) {
                _op_b_fm_amt = op_b_fm_amt = Mathf.Clamp(op_b_fm_amt, 0, 20000);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_fm_amt, _op_b_fm_amt);     // range [0, 20000]
            }
            if (_op_b_phase != op_b_phase) {
                _op_b_phase = op_b_phase = Mathf.Clamp(op_b_phase, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_phase, _op_b_phase);     // range [0, 1]
            }
            if (_op_b_release != op_b_release) {
                _op_b_release = op_b_release = Mathf.Clamp(op_b_release, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_release, _op_b_release);     // range [0, 30000]
            }
            if (_op_b_release_exp != op_b_release_exp) {
                _op_b_release_exp = op_b_release_exp = Mathf.Clamp(op_b_release_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_release_exp, _op_b_release_exp);     // range [1, 10]
            }
            if (_op_b_routing != op_b_routing) {
                _op_b_routing = op_b_routing = Mathf.Clamp(op_b_routing, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_routing, _op_b_routing);     // range [0, 1]
            }
            if (_op_b_sustain != op_b_sustain) {
                _op_b_sustain = op_b_sustain = Mathf.Clamp(op_b_sustain, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_sustain, _op_b_sustain);     // range [0, 1]
            }
            if (_op_b_trislope != op_b_trislope) {
                _op_b_trislope = op_b_trislope = Mathf.Clamp(op_b_trislope, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_trislope, _op_b_trislope);     // range [0, 1]
            }
            if (_op_b_tune_coarse != op_b_tune_coarse) {
                _op_b_tune_coarse = op_b_tune_coarse = Mathf.Clamp(op_b_tune_coarse, 0.5f, 8);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_tune_coarse, _op_b_tune_coarse);     // range [0.5, 8]
            }
            if (_op_b_tune_fine != op_b_tune_fine) {
                _op_b_tune_fine = op_b_tune_fine = Mathf.Clamp(op_b_tune_fine, 0.9f, 1.1f);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_tune_fine, _op_b_tune_fine);     // range [0.9, 1.1]
            }
            if (_op_b_waveform != op_b_waveform) {
                _op_b_waveform = op_b_waveform = Mathf.Clamp(op_b_waveform, 0, 3);
                _context.SendFloatToReceiver((uint)Parameter.Op_b_waveform, _op_b_waveform);     // range [0, 3]
            }
            if (_op_c_amp != op_c_amp) {
                _op_c_amp = op_c_amp = Mathf.Clamp(op_c_amp, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_amp, _op_c_amp);     // range [0, 1]
            }
            if (_op_c_attack != op_c_attack) {
                _op_c_attack = op_c_attack = Mathf.Clamp(op_c_attack, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_attack, _op_c_attack);     // range [0, 30000]
            }
            if (_op_c_attack_exp != op_c_attack_exp) {
                _op_c_attack_exp = op_c_attack_exp = Mathf.Clamp(op_c_attack_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_attack_exp, _op_c_attack_exp);     // range [1, 10]
            }
            if (_op_c_attack_peak != op_c_attack_peak) {
                _op_c_attack_peak = op_c_attack_peak = Mathf.Clamp(op_c_attack_peak, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_attack_peak, _op_c_attack_peak);     // range [0, 1]
            }
            if (_op_c_decay != op_c_decay) {
                _op_c_decay = op_c_decay = Mathf.Clamp(op_c_decay, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_decay, _op_c_decay);     // range [0, 30000]
            }
            if (_op_c_fm_amt != op_c_fm_amt) {
                _op_c_fm_amt = op_c_fm_amt = Mathf.Clamp(op_c_fm_amt, 0, 20000);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_fm_amt, _op_c_fm_amt);     // range [0, 20000]
            }
            if (_op_c_phase != op_c_phase) {
                _op_c_phase = op_c_phase = Mathf.Clamp(op_c_phase, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_phase, _op_c_phase);     // range [0, 1]
            }
            if (_op_c_release != op_c_release) {
                _op_c_release = op_c_release = Mathf.Clamp(op_c_release, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_release, _op_c_release);     // range [0, 30000]
            }
            if (_op_c_release_exp != op_c_release_exp) {
                _op_c_release_exp = op_c_release_exp = Mathf.Clamp(op_c_release_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_release_exp, _op_c_release_exp);     // range [1, 10]
            }
            if (_op_c_routing != op_c_routing) {
                _op_c_routing = op_c_routing = Mathf.Clamp(op_c_routing, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_routing, _op_c_routing);     // range [0, 1]
            }
            if (_op_c_sustain != op_c_sustain) {
                _op_c_sustain = op_c_sustain = Mathf.Clamp(op_c_sustain, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_sustain, _op_c_sustain);     // range [0, 1]
            }
            if (_op_c_trislope != op_c_trislope) {
                _op_c_trislope = op_c_trislope = Mathf.Clamp(op_c_trislope, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_trislope, _op_c_trislope);     // range [0, 1]
            }
            if (_op_c_tune_coarse != op_c_tune_coarse) {
                _op_c_tune_coarse = op_c_tune_coarse = Mathf.Clamp(op_c_tune_coarse, 0.5f, 8);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_tune_coarse, _op_c_tune_coarse);     // range [0.5, 8]
            }
            if (_op_c_tune_fine != op_c_tune_fine) {
                _op_c_tune_fine = op_c_tune_fine = Mathf.Clamp(op_c_tune_fine, 0.9f, 1.1f);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_tune_fine, _op_c_tune_fine);     // range [0.9, 1.1]
            }
            if (_op_c_waveform != op_c_waveform) {
                _op_c_waveform = op_c_waveform = Mathf.Clamp(op_c_waveform, 0, 3);
                _context.SendFloatToReceiver((uint)Parameter.Op_c_waveform, _op_c_waveform);     // range [0, 3]
            }
            if (_op_d_amp != op_d_amp) {
                _op_d_amp = op_d_amp = Mathf.Clamp(op_d_amp, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_amp, _op_d_amp);     // range [0, 1]
            }
            if (_op_d_attack != op_d_attack) {
                _op_d_attack = op_d_attack = Mathf.Clamp(op_d_attack, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_attack, _op_d_attack);     // range [0, 30000]
            }
            if (_op_d_attack_exp != op_d_attack_exp) {
                _op_d_attack_exp = op_d_attack_exp = Mathf.Clamp(op_d_attack_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_attack_exp, _op_d_attack_exp);     // range [1, 10]
            }
            if (_op_d_attack_peak != op_d_attack_peak) {
                _op_d_attack_peak = op_d_attack_peak = Mathf.Clamp(op_d_attack_peak, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_attack_peak, _op_d_attack_peak);     // range [0, 1]
            }
            if (_op_d_decay != op_d_decay) {
                _op_d_decay = op_d_decay = Mathf.Clamp(op_d_decay, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_decay, _op_d_decay);     // range [0, 30000]
            }
            if (_op_d_fm_amt != op_d_fm_amt) {
                _op_d_fm_amt = op_d_fm_amt = Mathf.Clamp(op_d_fm_amt, 0, 20000);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_fm_amt, _op_d_fm_amt);     // range [0, 20000]
            }
            if (_op_d_phase != op_d_phase) {
                _op_d_phase = op_d_phase = Mathf.Clamp(op_d_phase, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_phase, _op_d_phase);     // range [0, 1]
            }
            if (_op_d_release != op_d_release) {
                _op_d_release = op_d_release = Mathf.Clamp(op_d_release, 0, 30000);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_release, _op_d_release);     // range [0, 30000]
            }
            if (_op_d_release_exp != op_d_release_exp) {
                _op_d_release_exp = op_d_release_exp = Mathf.Clamp(op_d_release_exp, 1, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_release_exp, _op_d_release_exp);     // range [1, 10]
            }
            if (_op_d_routing != op_d_routing) {
                _op_d_routing = op_d_routing = Mathf.Clamp(op_d_routing, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_routing, _op_d_routing);     // range [0, 1]
            }
            if (_op_d_sustain != op_d_sustain) {
                _op_d_sustain = op_d_sustain = Mathf.Clamp(op_d_sustain, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_sustain, _op_d_sustain);     // range [0, 1]
            }
            if (_op_d_trislope != op_d_trislope) {
                _op_d_trislope = op_d_trislope = Mathf.Clamp(op_d_trislope, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_trislope, _op_d_trislope);     // range [0, 1]
            }
            if (_op_d_tune_coarse != op_d_tune_coarse) {
                _op_d_tune_coarse = op_d_tune_coarse = Mathf.Clamp(op_d_tune_coarse, 0.5f, 8);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_tune_coarse, _op_d_tune_coarse);     // range [0.5, 8]
            }
            if (_op_d_tune_fine != op_d_tune_fine) {
                _op_d_tune_fine = op_d_tune_fine = Mathf.Clamp(op_d_tune_fine, 0.9f, 1.1f);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_tune_fine, _op_d_tune_fine);     // range [0.9, 1.1]
            }
            if (_op_d_waveform != op_d_waveform) {
                _op_d_waveform = op_d_waveform = Mathf.Clamp(op_d_waveform, 0, 3);
                _context.SendFloatToReceiver((uint)Parameter.Op_d_waveform, _op_d_waveform);     // range [0, 3]
            }
            if (_op_g_algorithm != op_g_algorithm) {
                // op_g_algorithm accepts fractional values in [0, 2]; nothing rounds them to whole
                // numbers.
                _op_g_algorithm = op_g_algorithm = Mathf.Clamp(op_g_algorithm, 0, 2);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_algorithm, _op_g_algorithm);     // range [0, 2]
            }
            if (_op_g_all_notes_off != op_g_all_notes_off) {
                _op_g_all_notes_off = op_g_all_notes_off = Mathf.Clamp(op_g_all_notes_off, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_all_notes_off, _op_g_all_notes_off);     // range [0, 1]
            }
            if (_op_g_amp != op_g_amp) {
                _op_g_amp = op_g_amp = Mathf.Clamp(op_g_amp, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_amp, _op_g_amp);     // range [0, 1]
            }
            if (_op_g_beat_loop_hold != op_g_beat_loop_hold) {
                // The upper bound is larger here: any value above 100000 is stored and sent as
                // 100000.
                _op_g_beat_loop_hold = op_g_beat_loop_hold = Mathf.Clamp(op_g_beat_loop_hold, 0, 100000);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_hold, _op_g_beat_loop_hold);     // range [0, 100000]
            }
            if (_op_g_beat_loop_mod != op_g_beat_loop_mod) {
                _op_g_beat_loop_mod = op_g_beat_loop_mod = Mathf.Clamp(op_g_beat_loop_mod, 0, 16);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_mod, _op_g_beat_loop_mod);     // range [0, 16]
            }
            if (_op_g_beat_loop_on != op_g_beat_loop_on) {
                _op_g_beat_loop_on = op_g_beat_loop_on = Mathf.Clamp(op_g_beat_loop_on, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_beat_loop_on, _op_g_beat_loop_on);     // range [0, 1]
            }
            if (_op_g_default != op_g_default) {
                _op_g_default = op_g_default = Mathf.Clamp(op_g_default, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_default, _op_g_default);     // range [0, 1]
            }
            if (_op_g_lfo_amount != op_g_lfo_amount) {
                _op_g_lfo_amount = op_g_lfo_amount = Mathf.Clamp(op_g_lfo_amount, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_amount, _op_g_lfo_amount);     // range [0, 1]
            }
            if (_op_g_lfo_freq != op_g_lfo_freq) {
                _op_g_lfo_freq = op_g_lfo_freq = Mathf.Clamp(op_g_lfo_freq, 0, 2000);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_freq, _op_g_lfo_freq);     // range [0, 2000]
            }
            if (_op_g_lfo_routing != op_g_lfo_routing) {
                _op_g_lfo_routing = op_g_lfo_routing = Mathf.Clamp(op_g_lfo_routing, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_lfo_routing, _op_g_lfo_routing);     // range [0, 1]
            }
            if (_op_g_lop_freq != op_g_lop_freq) {
                _op_g_lop_freq = op_g_lop_freq = Mathf.Clamp(op_g_lop_freq, 0, 20000);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_lop_freq, _op_g_lop_freq);     // range [0, 20000]
            }
            if (_op_g_lop_q != op_g_lop_q) {
                _op_g_lop_q = op_g_lop_q = Mathf.Clamp(op_g_lop_q, 0, 10);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_lop_q, _op_g_lop_q);     // range [0, 10]
            }
            if (_op_g_min_velocity != op_g_min_velocity) {
                _op_g_min_velocity = op_g_min_velocity = Mathf.Clamp(op_g_min_velocity, 0, 127);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_min_velocity, _op_g_min_velocity);     // range [0, 127]
            }
            if (_op_g_preset != op_g_preset) {
                _op_g_preset = op_g_preset = Mathf.Clamp(op_g_preset, 0, 4);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_preset, _op_g_preset);     // range [0, 4]
            }
            if (_op_g_tick != op_g_tick) {
                // Any value above 10000000 is stored and sent as 10000000.
                _op_g_tick = op_g_tick = Mathf.Clamp(op_g_tick, 0, 10000000);
                _context.SendFloatToReceiver((uint)Parameter.Op_g_tick, _op_g_tick);     // range [0, 1e+07]
            }
            if (_operator_reset != operator_reset) {
                _operator_reset = operator_reset = Mathf.Clamp(operator_reset, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Operator_reset, _operator_reset);     // range [0, 1]
            }
            if (_pitch_in != pitch_in) {
                // pitch_in above 127 is sent as 127, and negative values are sent as 0.
                _pitch_in = pitch_in = Mathf.Clamp(pitch_in, 0, 127);
                _context.SendFloatToReceiver((uint)Parameter.Pitch_in, _pitch_in);     // range [0, 127]
            }
            if (_test_notes != test_notes) {
                _test_notes = test_notes = Mathf.Clamp(test_notes, 0, 1);
                _context.SendFloatToReceiver((uint)Parameter.Test_notes, _test_notes);     // range [0, 1]
            }
            if (_velocity_in != velocity_in) {
                _velocity_in = velocity_in = Mathf.Clamp(velocity_in, 0, 127);
                _context.SendFloatToReceiver((uint)Parameter.Velocity_in, _velocity_in);     // range [0, 127]
            }
        }
    }

    /// <summary>
    /// Called by Unity on the audio thread with interleaved samples. Inspector edits reach the
    /// engine here once per audio block, as well as from the editor.
    /// </summary>
    private void OnAudioFilterRead(float[] buffer, int numChannels) {
        // Running this first means a changed value takes effect in the same block it is rendered.
        OnValidate();       // range checking of inspector value changes
        // The frame count is the interleaved length divided by the channel count. For example,
        // 2048 floats in stereo are 1024 frames. The context fills the buffer in place.
        _context.Process(buffer, buffer.Length / numChannels);
    }
};
