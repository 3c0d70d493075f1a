/*
 * Connects an audio context to Unity as a component. Awake creates the context at the output
 * sample rate, Start pushes the parameter fields into it, and OnAudioFilterRead passes it each
 * audio buffer through Process. SetFloatParameter clamps a value to that parameter's range, stores
 * it in the matching public field and forwards it, keyed by the enum's uint value. SendEvent
 * forwards a bang with no value in the same way. Update drains messages from the context's queue
 * into FloatReceivedCallback once RegisterSendHook has been called, and clips or float arrays can
 * be copied into named tables of the context.
 */
using UnityEngine;

/// <summary>
/// Unity calls OnAudioFilterRead only on a GameObject with an AudioSource or AudioListener in its
/// audio chain. This attribute guarantees the AudioSource, so Process receives buffers whenever the
/// component is enabled.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Hv_outlier_main_AudioLib : MonoBehaviour
{
    // parameter and event types

    public enum Event : uint
    {
        //Eventname = hash
        Go_to_2   = 800903622,
        /// <summary>
        /// SendEvent casts the member straight to uint and passes it as the receiver id, so each
        /// number here must stay exactly as it is. A renumbered member would bang a different
        /// receiver, or none.
        /// </summary>
        Go_to_3   = 593341180,
        Go_to_4   = 2628517210,
        Go_to_5   = 1510970761,
        Master_timebase_reset   = 844803468,
        Rerandomize_drums   = 1425157751,
        Twist_release   = 348827622,
        Touchup   = 1717542501
    }

    /// <summary>
    /// Each value is the receiver hash the engine uses.
    /// </summary>
    public enum Parameter : uint
    {
        //Paramname = hash
        All_routing   = 1266108055,
        /// <summary>
        /// The uint value is the only link to the engine: SetFloatParameter and Start cast the
        /// member and pass it to SendFloatToReceiver. The member name is only used to pick the
        /// matching field in the two switches.
        /// </summary>
        Bass_intro_threshold   = 4057269015,
        Bass_outro_routing   = 4181999632,
        Bass_routing   = 539732749,
        Bells_routing   = 1300970396,
        Buffer_shuffle_randomize_in   = 1469172217,
        Build_2   = 4180323368,
        Build_3   = 4079670480,
        Build_4   = 1423252069,
        Build_5   = 36537229,
        Build_5_lop_ramp   = 2014377730,
        Build_outro   = 4120783092,
        Drum_delay_azimuth   = 2470773567,
        Drum_delay_distance   = 3556532017,
        Drum_delay_on   = 445087272,
        Drum_delay_vol   = 3759589481,
        Drum_loops_routing   = 3293885753,
        Drums_routing   = 1517573371,
        End_harps_routing   = 3996102270,
        Extra_drums_mod   = 4253254891,
        Extra_drums_wait   = 3882186360,
        Fade_to_grey_azimuth   = 3797923273,
        Fade_to_grey_distance   = 3236698399,
        Fade_to_grey_on   = 3689723494,
        Fade_to_grey_vol   = 284764692,
        Grey_br_mix_in   = 158368320,
        Jupiter_routing   = 3284076467,
        Midi_metro_nudge   = 1247007701,
        Oberheim_effects_azimuth   = 3812909337,
        Oberheim_effects_distance   = 1603248229,
        Oberheim_effects_gain   = 2590787152,
        Oberheim_effects_on   = 1952887335,
        Oberheim_effects_routing   = 3907976080,
        Oberheim_effects_vol   = 44810771,
        Oberheim_effects_x   = 2757878932,
        Oberheim_effects_y   = 2046191924,
        Oberheim_playable   = 2356564400,
        Oberheim_release   = 2799350058,
        Oberheim_routing   = 3602835491,
        Oberheim_width   = 838553125,
        Portal_azimuth   = 3529867899,
        Portal_distance   = 1495781097,
        Portal_fiter_freq   = 637465482,
        Portal_vol   = 2798734403,
        Quaver_repeat   = 2714438333,
        Sea_filter_multi   = 2640857633,
        Sea_position   = 299628548,
        Set_state   = 2395837133,
        Swell_drum_fade_del   = 546967747,
        Swell_drum_fade_time   = 3054879212,
        Swell_on   = 1454910880,
        Test_noise   = 2712754016,
        Thumb_piano_routing   = 1966166184,
        Amplitude   = 376728226,
        Twist_amount   = 2954959937,
        Pan_2   = 526812193,
        Bang   = 798301107,
        Boid   = 3701615683,
        Synth   = 3223408473,
        Bang_1   = 72300783,
        Reso_master   = 2315935741,
        Stage2   = 3315637965,
        Groove_Boid_Morph   = 230743347,
        Resonance   = 958726815,
        Pitch   = 3174189745,
        WF__RRP   = 3311817294,
        BonoboStage5_OutroOberheimIsAttractorR1Set_Bool   = 2127197912,
        BonoboWorld_OutroOberheimEnableEffectR1Set_Bool   = 899957411,
        BonoboWorld_OutroOberheimDistanceR1Set_Pan   = 4057998741,
        BonoboStage5_OutroOberheimAngleR1Set_Pan   = 3993303750,
        BonoboStage5_OutroOberheimInfluenceR1Set_Pan   = 1400732946,
        BonoboStage5_OutroOberheimInfluenceR1Set_Decay   = 3861026995,
        Vl8_scene_swells_theta_relative_to_look   = 2884876665,
        Pap_distanceToTrigger_0   = 2879011708
    }

    // patch message handling

    public class FloatMessage
    {
        // public fields
        public string receiverName;
        /// <summary>
        /// Both fields are set only by the constructor. Update passes each dequeued instance to
        /// FloatReceivedCallback as it is.
        /// </summary>
        public float value;

        // constructor
        public FloatMessage(string name, float x) { receiverName = name; value = x; }
    }

    /// <summary>
    /// Receives one FloatMessage per call, from Update, on the thread Unity runs Update on.
    /// </summary>
    public delegate void FloatMessageReceived(FloatMessage message);
    /// <summary>
    /// Update invokes this for each queued message once the send hook is registered, so assign a
    /// handler before calling RegisterSendHook.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    // patch parameters

    public float all_routing = 0f;
    /// <summary>
    /// The default 0.9 lies inside the 0.5–0.95 range that SetFloatParameter enforces for this
    /// parameter.
    /// </summary>
    public float bass_intro_threshold = 0.9f;
    public float bass_outro_routing = 0f;
    public float bass_routing = 0f;
    public float bells_routing = 0f;
    public float buffer_shuffle_randomize_in = 0f;
    public float build_2 = 0f;
    public float build_3 = 0f;
    public float build_4 = 0f;
    public float build_5 = 0f;
    /// <summary>
    /// The default 1000 lies inside the 100–4000 clamp range.
    /// </summary>
    public float build_5_lop_ramp = 1000f;
    public float build_outro = 0f;
    public float drum_delay_azimuth = 90f;
    public float drum_delay_distance = 1f;
    public float drum_delay_on = 0f;
    public float drum_delay_vol = 1f;
    public float drum_loops_routing = 0f;
    public float drums_routing = 0f;
    public float end_harps_routing = 0f;
    public float extra_drums_mod = 64f;
    /// <summary>
    /// The default 2 sits exactly on the lower clamp bound of the 2–10 range.
    /// </summary>
    public float extra_drums_wait = 2f;
    public float fade_to_grey_azimuth = 90f;
    public float fade_to_grey_distance = 1f;
    public float fade_to_grey_on = 0f;
    public float fade_to_grey_vol = 1f;
    public float grey_br_mix_in = 0f;
    public float jupiter_routing = 0f;
    /// <summary>
    /// Defaults to 6 within a signed range of -10 to 10.
    /// </summary>
    public float midi_metro_nudge = 6f;
    public float oberheim_effects_azimuth = 90f;
    public float oberheim_effects_distance = 1f;
    public float oberheim_effects_gain = 0.35f;
    public float oberheim_effects_on = 0f;
    public float oberheim_effects_routing = 0f;
    public float oberheim_effects_vol = 1f;
    public float oberheim_effects_x = 0f;
    public float oberheim_effects_y = 0f;
    public float oberheim_playable = 0f;
    public float oberheim_release = 0f;
    public float oberheim_routing = 0f;
    public float oberheim_width = 0f;
    public float portal_azimuth = 90f;
    public float portal_distance = 1f;
    public float portal_fiter_freq = 0f;
    public float portal_vol = 1f;
    public float quaver_repeat = 0f;
    /// <summary>
    /// The default 5 lies inside the 2–20 range, and sea_position's 1.4 lies inside 1–2.
    /// </summary>
    public float sea_filter_multi = 5f;
    public float sea_position = 1.4f;
    public float set_state = 0f;
    /// <summary>
    /// The defaults 3000 and 4000 fall inside the clamp ranges of 1000–6000 and 1000–8000
    /// respectively.
    /// </summary>
    public float swell_drum_fade_del = 3000f;
    public float swell_drum_fade_time = 4000f;
    public float swell_on = 0f;
    public float test_noise = 0f;
    public float thumb_piano_routing = 0f;
    public float amplitude = 0f;
    public float twist_amount = 0f;
    public float pan_2 = 0f;
    public float bang = 0f;
    public float boid = 0f;
    public float synth = 0f;
    public float bang_1 = 0f;
    public float reso_master = 0f;
    public float stage2 = 0f;
    public float groove_Boid_Morph = 0f;
    public float resonance = 0f;
    public float pitch = 0f;
    public float WF__RRP = 0f;
    public float bonoboStage5_OutroOberheimIsAttractorR1Set_Bool = 0f;
    public float bonoboWorld_OutroOberheimEnableEffectR1Set_Bool = 0f;
    public float bonoboWorld_OutroOberheimDistanceR1Set_Pan = 0f;
    public float bonoboStage5_OutroOberheimAngleR1Set_Pan = 0f;
    public float bonoboStage5_OutroOberheimInfluenceR1Set_Pan = 0f;
    public float bonoboStage5_OutroOberheimInfluenceR1Set_Decay = 0f;
    public float vl8_scene_swells_theta_relative_to_look = 0f;
    /// <summary>
    /// Start sends each field as it stands, without the clamping SetFloatParameter applies. A value
    /// entered in the inspector outside a parameter's range therefore reaches the context unchanged
    /// on the first frame.
    /// </summary>
    public float pap_distanceToTrigger_0 = 0f;

    // private members

    Hv_outlier_main_Context _context;

    /// <summary>
    /// True from Awake onward, since Awake is the only place _context is assigned. SendEvent and
    /// SetFloatParameter check it and skip the engine before then.
    /// </summary>
    public bool IsInstantiated()
    {
        return _context != null;
    }

    /// <summary>
    /// Update only drains msgQueue while _context.IsSendHookRegistered() returns true, so no
    /// message reaches FloatReceivedCallback until this is called. It uses _context without the
    /// IsInstantiated check, so call it no earlier than Awake.
    /// </summary>
    public void RegisterSendHook()
    {
        _context.RegisterSendHook();
    }

    /// <summary>
    /// Fire-and-forget: the event carries no value and nothing is cached.
    /// </summary>
    public void SendEvent(Event e)
    {
        // Before Awake the event is dropped, not queued, so it never reaches the context later.
        if(IsInstantiated())
            _context.SendBangToReceiver((uint)e);
    }

    /// <summary>
    /// Returns the cached field, not a value read back from the context, so it reports the last
    /// value stored by SetFloatParameter, Unity serialization or a direct field write.
    /// </summary>
    public float GetFloatParameter(Parameter param)
    {
        // Each case returns its own field, and the break after each return is never reached.
        switch (param)
        {
            case Parameter.All_routing: {
                return all_routing;
            } break;
            case Parameter.Bass_intro_threshold: {
                return bass_intro_threshold;
            } break;
            case Parameter.Bass_outro_routing: {
                return bass_outro_routing;
            } break;
            case Parameter.Bass_routing: {
                return bass_routing;
            } break;
            case Parameter.Bells_routing: {
                return bells_routing;
            } break;
            case Parameter.Buffer_shuffle_randomize_in: {
                return buffer_shuffle_randomize_in;
            } break;
            case Parameter.Build_2: {
                return build_2;
            } break;
            case Parameter.Build_3: {
                return build_3;
            } break;
            case Parameter.Build_4: {
                return build_4;
            } break;
            case Parameter.Build_5: {
                return build_5;
            } break;
            case Parameter.Build_5_lop_ramp: {
                return build_5_lop_ramp;
            } break;
            case Parameter.Build_outro: {
                return build_outro;
            } break;
            case Parameter.Drum_delay_azimuth: {
                return drum_delay_azimuth;
            } break;
            case Parameter.Drum_delay_distance: {
                return drum_delay_distance;
            } break;
            case Parameter.Drum_delay_on: {
                return drum_delay_on;
            } break;
            case Parameter.Drum_delay_vol: {
                return drum_delay_vol;
            } break;
            case Parameter.Drum_loops_routing: {
                return drum_loops_routing;
            } break;
            case Parameter.Drums_routing: {
                return drums_routing;
            } break;
            case Parameter.End_harps_routing: {
                return end_harps_routing;
            } break;
            case Parameter.Extra_drums_mod: {
                return extra_drums_mod;
            } break;
            case Parameter.Extra_drums_wait: {
                return extra_drums_wait;
            } break;
            case Parameter.Fade_to_grey_azimuth: {
                return fade_to_grey_azimuth;
            } break;
            case Parameter.Fade_to_grey_distance: {
                return fade_to_grey_distance;
            } break;
            case Parameter.Fade_to_grey_on: {
                return fade_to_grey_on;
            } break;
            case Parameter.Fade_to_grey_vol: {
                return fade_to_grey_vol;
            } break;
            case Parameter.Grey_br_mix_in: {
                return grey_br_mix_in;
            } break;
            case Parameter.Jupiter_routing: {
                return jupiter_routing;
            } break;
            case Parameter.Midi_metro_nudge: {
                return midi_metro_nudge;
            } break;
            case Parameter.Oberheim_effects_azimuth: {
                return oberheim_effects_azimuth;
            } break;
            case Parameter.Oberheim_effects_distance: {
                return oberheim_effects_distance;
            } break;
            case Parameter.Oberheim_effects_gain: {
                return oberheim_effects_gain;
            } break;
            case Parameter.Oberheim_effects_on: {
                return oberheim_effects_on;
            } break;
            case Parameter.Oberheim_effects_routing: {
                return oberheim_effects_routing;
            } break;
            case Parameter.Oberheim_effects_vol: {
                return oberheim_effects_vol;
            } break;
            case Parameter.Oberheim_effects_x: {
                return oberheim_effects_x;
            } break;
            case Parameter.Oberheim_effects_y: {
                return oberheim_effects_y;
            } break;
            case Parameter.Oberheim_playable: {
                return oberheim_playable;
            } break;
            case Parameter.Oberheim_release: {
                return oberheim_release;
            } break;
            case Parameter.Oberheim_routing: {
                return oberheim_routing;
            } break;
            case Parameter.Oberheim_width: {
                return oberheim_width;
            } break;
            case Parameter.Portal_azimuth: {
                return portal_azimuth;
            } break;
            case Parameter.Portal_distance: {
                return portal_distance;
            } break;
            case Parameter.Portal_fiter_freq: {
                return portal_fiter_freq;
            } break;
            case Parameter.Portal_vol: {
                return portal_vol;
            } break;
            case Parameter.Quaver_repeat: {
                return quaver_repeat;
            } break;
            case Parameter.Sea_filter_multi: {
                return sea_filter_multi;
            } break;
            case Parameter.Sea_position: {
                return sea_position;
            } break;
            case Parameter.Set_state: {
                return set_state;
            } break;
            case Parameter.Swell_drum_fade_del: {
                return swell_drum_fade_del;
            } break;
            case Parameter.Swell_drum_fade_time: {
                return swell_drum_fade_time;
            } break;
            case Parameter.Swell_on: {
                return swell_on;
            } break;
            case Parameter.Test_noise: {
                return test_noise;
            } break;
            case Parameter.Thumb_piano_routing: {
                return thumb_piano_routing;
            } break;
            case Parameter.Amplitude: {
                return amplitude;
            } break;
            case Parameter.Twist_amount: {
                return twist_amount;
            } break;
            case Parameter.Pan_2: {
                return pan_2;
            } break;
            case Parameter.Bang: {
                return bang;
            } break;
            case Parameter.Boid: {
                return boid;
            } break;
            case Parameter.Synth: {
                return synth;
            } break;
            case Parameter.Bang_1: {
                return bang_1;
            } break;
            case Parameter.Reso_master: {
                return reso_master;
            } break;
            case Parameter.Stage2: {
                return stage2;
            } break;
            case Parameter.Groove_Boid_Morph: {
                return groove_Boid_Morph;
            } break;
            case Parameter.Resonance: {
                return resonance;
            } break;
            case Parameter.Pitch: {
                return pitch;
            } break;
            case Parameter.WF__RRP: {
                return WF__RRP;
            } break;
            case Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool: {
                return bonoboStage5_OutroOberheimIsAttractorR1Set_Bool;
            } break;
            case Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool: {
                return bonoboWorld_OutroOberheimEnableEffectR1Set_Bool;
            } break;
            case Parameter.BonoboWorld_OutroOberheimDistanceR1Set_Pan: {
                return bonoboWorld_OutroOberheimDistanceR1Set_Pan;
            } break;
            case Parameter.BonoboStage5_OutroOberheimAngleR1Set_Pan: {
                return bonoboStage5_OutroOberheimAngleR1Set_Pan;
            } break;
            case Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Pan: {
                return bonoboStage5_OutroOberheimInfluenceR1Set_Pan;
            } break;
            case Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Decay: {
                return bonoboStage5_OutroOberheimInfluenceR1Set_Decay;
            } break;
            case Parameter.Vl8_scene_swells_theta_relative_to_look: {
                return vl8_scene_swells_theta_relative_to_look;
            } break;
            case Parameter.Pap_distanceToTrigger_0: {
                return pap_distanceToTrigger_0;
            } break;
            // An out-of-range value cast to Parameter matches no case and falls through to the 0
            // return below.
            default: break;
        }
        // Zero is returned only for values that match no member, since every listed member returns
        // its field above.
        return 0.0f;
    }

    /// <summary>
    /// Each case clamps x to a fixed range, stores the clamped value in its field, then breaks out
    /// to the send below. The field and the engine always receive the same clamped number.
    /// </summary>
    public void SetFloatParameter(Parameter param, float x)
    {
        switch(param)
        {
            case Parameter.All_routing: {
                // The routing parameters share a range of 0 to 3. For example, x = 4.5 is stored
                // and sent as 3, and x = -1 as 0.
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                all_routing = x;
            } break;
            case Parameter.Bass_intro_threshold: {
                // For example, x = 1.2 becomes 0.95 and x = 0.2 becomes 0.5; only values between
                // 0.5 and 0.95 pass through as given.
                x = Mathf.Clamp(x, 0.5f, 0.95f);
                bass_intro_threshold = x;
            } break;
            case Parameter.Bass_outro_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                bass_outro_routing = x;
            } break;
            case Parameter.Bass_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                bass_routing = x;
            } break;
            case Parameter.Bells_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                bells_routing = x;
            } break;
            case Parameter.Buffer_shuffle_randomize_in: {
                // This is one of the few signed ranges (-1 to 1); a negative input such as -0.4 is
                // kept rather than clamped to 0.
                x = Mathf.Clamp(x, -1.0f, 1.0f);
                buffer_shuffle_randomize_in = x;
            } break;
            case Parameter.Build_2: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                build_2 = x;
            } break;
            case Parameter.Build_3: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                build_3 = x;
            } break;
            case Parameter.Build_4: {
                // Build_4 allows up to 2, Build_5 up to 3 and Build_outro up to 4, unlike Build_2
                // and Build_3 which stop at 1.
                x = Mathf.Clamp(x, 0.0f, 2.0f);
                build_4 = x;
            } break;
            case Parameter.Build_5: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                build_5 = x;
            } break;
            case Parameter.Build_5_lop_ramp: {
                // For example, x = 50 is raised to 100 and x = 5000 is lowered to 4000.
                x = Mathf.Clamp(x, 100f, 4000f);
                build_5_lop_ramp = x;
            } break;
            case Parameter.Build_outro: {
                x = Mathf.Clamp(x, 0.0f, 4.0f);
                build_outro = x;
            } break;
            case Parameter.Drum_delay_azimuth: {
                // The azimuth parameters cap at 359, while Pan_2, Synth, Pitch and the angle and
                // theta parameters cap at 360. An input of 360 is stored as 359 here but passes
                // unchanged for those.
                x = Mathf.Clamp(x, 0.0f, 359.0f);
                drum_delay_azimuth = x;
            } break;
            case Parameter.Drum_delay_distance: {
                // The distance parameters have a floor of 0.25, so 0 or a negative input is sent
                // as 0.25, never zero.
                x = Mathf.Clamp(x, 0.25f, 100.0f);
                drum_delay_distance = x;
            } break;
            case Parameter.Drum_delay_on: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                drum_delay_on = x;
            } break;
            case Parameter.Drum_delay_vol: {
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                drum_delay_vol = x;
            } break;
            case Parameter.Drum_loops_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                drum_loops_routing = x;
            } break;
            case Parameter.Drums_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                drums_routing = x;
            } break;
            case Parameter.End_harps_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                end_harps_routing = x;
            } break;
            case Parameter.Extra_drums_mod: {
                x = Mathf.Clamp(x, 0.0f, 256.0f);
                extra_drums_mod = x;
            } break;
            case Parameter.Extra_drums_wait: {
                // For example, x = 1 is raised to 2 and x = 12 is lowered to 10.
                x = Mathf.Clamp(x, 2.0f, 10.0f);
                extra_drums_wait = x;
            } break;
            case Parameter.Fade_to_grey_azimuth: {
                x = Mathf.Clamp(x, 0.0f, 359.0f);
                fade_to_grey_azimuth = x;
            } break;
            case Parameter.Fade_to_grey_distance: {
                x = Mathf.Clamp(x, 0.25f, 100.0f);
                fade_to_grey_distance = x;
            } break;
            case Parameter.Fade_to_grey_on: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                fade_to_grey_on = x;
            } break;
            case Parameter.Fade_to_grey_vol: {
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                fade_to_grey_vol = x;
            } break;
            case Parameter.Grey_br_mix_in: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                grey_br_mix_in = x;
            } break;
            case Parameter.Jupiter_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                jupiter_routing = x;
            } break;
            case Parameter.Midi_metro_nudge: {
                // Signed range: -15 becomes -10, and 3.5 passes through unchanged.
                x = Mathf.Clamp(x, -10.0f, 10.0f);
                midi_metro_nudge = x;
            } break;
            case Parameter.Oberheim_effects_azimuth: {
                x = Mathf.Clamp(x, 0.0f, 359.0f);
                oberheim_effects_azimuth = x;
            } break;
            case Parameter.Oberheim_effects_distance: {
                x = Mathf.Clamp(x, 0.25f, 100.0f);
                oberheim_effects_distance = x;
            } break;
            case Parameter.Oberheim_effects_gain: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_effects_gain = x;
            } break;
            case Parameter.Oberheim_effects_on: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_effects_on = x;
            } break;
            case Parameter.Oberheim_effects_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                oberheim_effects_routing = x;
            } break;
            case Parameter.Oberheim_effects_vol: {
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                oberheim_effects_vol = x;
            } break;
            case Parameter.Oberheim_effects_x: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_effects_x = x;
            } break;
            case Parameter.Oberheim_effects_y: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_effects_y = x;
            } break;
            case Parameter.Oberheim_playable: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_playable = x;
            } break;
            case Parameter.Oberheim_release: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_release = x;
            } break;
            case Parameter.Oberheim_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                oberheim_routing = x;
            } break;
            case Parameter.Oberheim_width: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                oberheim_width = x;
            } break;
            case Parameter.Portal_azimuth: {
                x = Mathf.Clamp(x, 0.0f, 359.0f);
                portal_azimuth = x;
            } break;
            case Parameter.Portal_distance: {
                x = Mathf.Clamp(x, 0.25f, 100.0f);
                portal_distance = x;
            } break;
            case Parameter.Portal_fiter_freq: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                portal_fiter_freq = x;
            } break;
            case Parameter.Portal_vol: {
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                portal_vol = x;
            } break;
            case Parameter.Quaver_repeat: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                quaver_repeat = x;
            } break;
            case Parameter.Sea_filter_multi: {
                x = Mathf.Clamp(x, 2.0f, 20.0f);
                sea_filter_multi = x;
            } break;
            case Parameter.Sea_position: {
                x = Mathf.Clamp(x, 1.0f, 2.0f);
                sea_position = x;
            } break;
            case Parameter.Set_state: {
                // Only the range is enforced, not whole numbers, so 2.5 is stored and sent as 2.5.
                x = Mathf.Clamp(x, 0.0f, 8.0f);
                set_state = x;
            } break;
            case Parameter.Swell_drum_fade_del: {
                // 1.0E+3f and 6.0E+3f are 1000 and 6000, so for example 500 is sent as 1000.
                x = Mathf.Clamp(x, 1.0E+3f, 6.0E+3f);
                swell_drum_fade_del = x;
            } break;
            case Parameter.Swell_drum_fade_time: {
                x = Mathf.Clamp(x, 1.0E+3f, 8.0E+3f);
                swell_drum_fade_time = x;
            } break;
            case Parameter.Swell_on: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                swell_on = x;
            } break;
            case Parameter.Test_noise: {
                // The narrowest range in the switch: any input above 0.01, such as 1, is sent as
                // 0.01.
                x = Mathf.Clamp(x, 0.0f, 0.01f);
                test_noise = x;
            } break;
            case Parameter.Thumb_piano_routing: {
                x = Mathf.Clamp(x, 0.0f, 3.0f);
                thumb_piano_routing = x;
            } break;
            case Parameter.Amplitude: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                amplitude = x;
            } break;
            case Parameter.Twist_amount: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                twist_amount = x;
            } break;
            case Parameter.Pan_2: {
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                pan_2 = x;
            } break;
            case Parameter.Bang: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                bang = x;
            } break;
            case Parameter.Boid: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                boid = x;
            } break;
            case Parameter.Synth: {
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                synth = x;
            } break;
            case Parameter.Bang_1: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                bang_1 = x;
            } break;
            case Parameter.Reso_master: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                reso_master = x;
            } break;
            case Parameter.Stage2: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                stage2 = x;
            } break;
            case Parameter.Groove_Boid_Morph: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                groove_Boid_Morph = x;
            } break;
            case Parameter.Resonance: {
                // Resonance and WF__RRP both clamp to 0–10, so 12 becomes 10.
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                resonance = x;
            } break;
            case Parameter.Pitch: {
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                pitch = x;
            } break;
            case Parameter.WF__RRP: {
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                WF__RRP = x;
            } break;
            case Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                bonoboStage5_OutroOberheimIsAttractorR1Set_Bool = x;
            } break;
            case Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                bonoboWorld_OutroOberheimEnableEffectR1Set_Bool = x;
            } break;
            case Parameter.BonoboWorld_OutroOberheimDistanceR1Set_Pan: {
                // The two parameters named Distance and Decay clamp to 0–100, while the Bool and
                // Influence parameters clamp to 0–1.
                x = Mathf.Clamp(x, 0.0f, 100.0f);
                bonoboWorld_OutroOberheimDistanceR1Set_Pan = x;
            } break;
            case Parameter.BonoboStage5_OutroOberheimAngleR1Set_Pan: {
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                bonoboStage5_OutroOberheimAngleR1Set_Pan = x;
            } break;
            case Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Pan: {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                bonoboStage5_OutroOberheimInfluenceR1Set_Pan = x;
            } break;
            case Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Decay: {
                x = Mathf.Clamp(x, 0.0f, 100.0f);
                bonoboStage5_OutroOberheimInfluenceR1Set_Decay = x;
            } break;
            case Parameter.Vl8_scene_swells_theta_relative_to_look: {
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                vl8_scene_swells_theta_relative_to_look = x;
            } break;
            case Parameter.Pap_distanceToTrigger_0: {
                // The widest range in the switch: 0 to 1000, so 1500 is sent as 1000.
                x = Mathf.Clamp(x, 0.0f, 1000.0f);
                pap_distanceToTrigger_0 = x;
            } break;
            // Returning here skips the send, so an unmatched value neither changes a field nor
            // reaches the context.
            default: return;
        }

        // Before Awake the clamped value is still stored in the field, and Start later sends that
        // stored value. After Start the value goes to the context immediately, keyed by the
        // parameter's uint value.
        if(IsInstantiated())
            _context.SendFloatToReceiver((uint)param, x);
    }

    // Table functions

    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip)
    {
        // Only the first channel is kept. clip.samples counts frames per channel and GetData reads
        // them interleaved, so the buffer holds every channel and keeps each frame's first sample.
        if(clip.channels > 1)
            Debug.LogWarning("Hv_outlier_main_AudioLib: Only loading first channel of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        // clip.samples counts frames per channel, so this sizes the buffer for the whole
        // interleaved clip; a stereo clip of 4 frames needs 8 floats.
        float[] buffer = new float[clip.samples * clip.channels];
        // Reading from offset 0 fills the buffer from the clip's first frame.
        clip.GetData(buffer, 0);
        // Compacts in place by moving each frame's first sample down to index i. A stereo buffer
        // [L0,R0,L1,R1,L2,R2,L3,R3] gives buffer[1]=L1, buffer[2]=L2 and buffer[3]=L3. Each source
        // index i*channels is at least i and above every index already written, so nothing is read
        // after being overwritten. With one channel each copy is onto itself.
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        // Drops the tail left over from the other channels; in the stereo example the array
        // shrinks from 8 to 4 floats, [L0,L1,L2,L3].
        System.Array.Resize(ref buffer, clip.samples);
        // Uses _context without the IsInstantiated check, so this must run after Awake.
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    /// <summary>
    /// Hands the array to the context as it is, with no channel handling or resizing, so the caller
    /// supplies mono data of the length the table should get.
    /// </summary>
    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    // MonoBehaviour methods

    void Awake()
    {
        // Awake runs before this component's Start, so the context exists by the time Start pushes
        // the fields. The sample rate comes from AudioSettings.outputSampleRate, so the context
        // runs at the rate Unity mixes at.
        _context = new Hv_outlier_main_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    void Start()
    {
        // Renaming or adding a parameter means updating the enum, the field, both switches and
        // this list together.
        _context.SendFloatToReceiver((uint)Parameter.All_routing, all_routing);
        // Each call sends the field as stored, without clamping, in the same order as the enum.
        _context.SendFloatToReceiver((uint)Parameter.Bass_intro_threshold, bass_intro_threshold);
        _context.SendFloatToReceiver((uint)Parameter.Bass_outro_routing, bass_outro_routing);
        _context.SendFloatToReceiver((uint)Parameter.Bass_routing, bass_routing);
        _context.SendFloatToReceiver((uint)Parameter.Bells_routing, bells_routing);
        _context.SendFloatToReceiver((uint)Parameter.Buffer_shuffle_randomize_in, buffer_shuffle_randomize_in);
        _context.SendFloatToReceiver((uint)Parameter.Build_2, build_2);
        _context.SendFloatToReceiver((uint)Parameter.Build_3, build_3);
        _context.SendFloatToReceiver((uint)Parameter.Build_4, build_4);
        _context.SendFloatToReceiver((uint)Parameter.Build_5, build_5);
        _context.SendFloatToReceiver((uint)Parameter.Build_5_lop_ramp, build_5_lop_ramp);
        _context.SendFloatToReceiver((uint)Parameter.Build_outro, build_outro);
        _context.SendFloatToReceiver((uint)Parameter.Drum_delay_azimuth, drum_delay_azimuth);
        _context.SendFloatToReceiver((uint)Parameter.Drum_delay_distance, drum_delay_distance);
        _context.SendFloatToReceiver((uint)Parameter.Drum_delay_on, drum_delay_on);
        _context.SendFloatToReceiver((uint)Parameter.Drum_delay_vol, drum_delay_vol);
        _context.SendFloatToReceiver((uint)Parameter.Drum_loops_routing, drum_loops_routing);
        _context.SendFloatToReceiver((uint)Parameter.Drums_routing, drums_routing);
        _context.SendFloatToReceiver((uint)Parameter.End_harps_routing, end_harps_routing);
        _context.SendFloatToReceiver((uint)Parameter.Extra_drums_mod, extra_drums_mod);
        _context.SendFloatToReceiver((uint)Parameter.Extra_drums_wait, extra_drums_wait);
        _context.SendFloatToReceiver((uint)Parameter.Fade_to_grey_azimuth, fade_to_grey_azimuth);
        _context.SendFloatToReceiver((uint)Parameter.Fade_to_grey_distance, fade_to_grey_distance);
        _context.SendFloatToReceiver((uint)Parameter.Fade_to_grey_on, fade_to_grey_on);
        _context.SendFloatToReceiver((uint)Parameter.Fade_to_grey_vol, fade_to_grey_vol);
        _context.SendFloatToReceiver((uint)Parameter.Grey_br_mix_in, grey_br_mix_in);
        _context.SendFloatToReceiver((uint)Parameter.Jupiter_routing, jupiter_routing);
        _context.SendFloatToReceiver((uint)Parameter.Midi_metro_nudge, midi_metro_nudge);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_azimuth, oberheim_effects_azimuth);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_distance, oberheim_effects_distance);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_gain, oberheim_effects_gain);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_on, oberheim_effects_on);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_routing, oberheim_effects_routing);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_vol, oberheim_effects_vol);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_x, oberheim_effects_x);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_effects_y, oberheim_effects_y);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_playable, oberheim_playable);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_release, oberheim_release);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_routing, oberheim_routing);
        _context.SendFloatToReceiver((uint)Parameter.Oberheim_width, oberheim_width);
        _context.SendFloatToReceiver((uint)Parameter.Portal_azimuth, portal_azimuth);
        _context.SendFloatToReceiver((uint)Parameter.Portal_distance, portal_distance);
        _context.SendFloatToReceiver((uint)Parameter.Portal_fiter_freq, portal_fiter_freq);
        _context.SendFloatToReceiver((uint)Parameter.Portal_vol, portal_vol);
        _context.SendFloatToReceiver((uint)Parameter.Quaver_repeat, quaver_repeat);
        _context.SendFloatToReceiver((uint)Parameter.Sea_filter_multi, sea_filter_multi);
        _context.SendFloatToReceiver((uint)Parameter.Sea_position, sea_position);
        _context.SendFloatToReceiver((uint)Parameter.Set_state, set_state);
        _context.SendFloatToReceiver((uint)Parameter.Swell_drum_fade_del, swell_drum_fade_del);
        _context.SendFloatToReceiver((uint)Parameter.Swell_drum_fade_time, swell_drum_fade_time);
        _context.SendFloatToReceiver((uint)Parameter.Swell_on, swell_on);
        _context.SendFloatToReceiver((uint)Parameter.Test_noise, test_noise);
        _context.SendFloatToReceiver((uint)Parameter.Thumb_piano_routing, thumb_piano_routing);
        _context.SendFloatToReceiver((uint)Parameter.Amplitude, amplitude);
        _context.SendFloatToReceiver((uint)Parameter.Twist_amount, twist_amount);
        _context.SendFloatToReceiver((uint)Parameter.Pan_2, pan_2);
        _context.SendFloatToReceiver((uint)Parameter.Bang, bang);
        _context.SendFloatToReceiver((uint)Parameter.Boid, boid);
        _context.SendFloatToReceiver((uint)Parameter.Synth, synth);
        _context.SendFloatToReceiver((uint)Parameter.Bang_1, bang_1);
        _context.SendFloatToReceiver((uint)Parameter.Reso_master, reso_master);
        _context.SendFloatToReceiver((uint)Parameter.Stage2, stage2);
        _context.SendFloatToReceiver((uint)Parameter.Groove_Boid_Morph, groove_Boid_Morph);
        _context.SendFloatToReceiver((uint)Parameter.Resonance, resonance);
        _context.SendFloatToReceiver((uint)Parameter.Pitch, pitch);
        _context.SendFloatToReceiver((uint)Parameter.WF__RRP, WF__RRP);
        _context.SendFloatToReceiver((uint)Parameter.BonoboStage5_OutroOberheimIsAttractorR1Set_Bool, bonoboStage5_OutroOberheimIsAttractorR1Set_Bool);
        _context.SendFloatToReceiver((uint)Parameter.BonoboWorld_OutroOberheimEnableEffectR1Set_Bool, bonoboWorld_OutroOberheimEnableEffectR1Set_Bool);
        _context.SendFloatToReceiver((uint)Parameter.BonoboWorld_OutroOberheimDistanceR1Set_Pan, bonoboWorld_OutroOberheimDistanceR1Set_Pan);
        _context.SendFloatToReceiver((uint)Parameter.BonoboStage5_OutroOberheimAngleR1Set_Pan, bonoboStage5_OutroOberheimAngleR1Set_Pan);
        _context.SendFloatToReceiver((uint)Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Pan, bonoboStage5_OutroOberheimInfluenceR1Set_Pan);
        _context.SendFloatToReceiver((uint)Parameter.BonoboStage5_OutroOberheimInfluenceR1Set_Decay, bonoboStage5_OutroOberheimInfluenceR1Set_Decay);
        _context.SendFloatToReceiver((uint)Parameter.Vl8_scene_swells_theta_relative_to_look, vl8_scene_swells_theta_relative_to_look);
        // This is the last field in the enum; a parameter left out of this list would keep the
        // context's own starting value until SetFloatParameter is called.
        _context.SendFloatToReceiver((uint)Parameter.Pap_distanceToTrigger_0, pap_distanceToTrigger_0);
    }

    /// <summary>
    /// Runs once per frame on Unity's main thread, so FloatReceivedCallback is always called from
    /// there and can touch other Unity objects.
    /// </summary>
    void Update()
    {
        // consume all float messages in queue
        if(_context.IsSendHookRegistered())
        {
            // Reused for each message the loop below dequeues.
            FloatMessage msg;

            // Drains the queue completely each frame, stopping when GetNextMessage returns null. A
            // burst of messages is delivered in one frame, not spread over frames.
            while((msg = _context.msgQueue.GetNextMessage()) != null)
            {
                // Called once per message, in the order they are dequeued.
                FloatReceivedCallback(msg);
            }
        }
    }

    /// <summary>
    /// Unity calls this on its audio thread with an interleaved buffer. Process is handed that same
    /// array, so any samples it writes become this component's output.
    /// </summary>
    void OnAudioFilterRead(float[] buffer, int numChannels)
    {
        // The second argument is a frame count: a stereo buffer of 2048 floats gives 2048 / 2 =
        // 1024 frames.
        _context.Process(buffer, buffer.Length/numChannels);
    }
}
