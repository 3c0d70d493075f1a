/**
 * This file is intended for usage with the Heavy Audio Library for Unity.
 */

using UnityEngine;

/**
 * A `MonoBehaviour` class that wraps a Heavy C context.
 * The public API of this class is available for users to interact with.
 */
[RequireComponent(typeof(AudioSource))]
public class Hv_horizons_tortanor_AudioLib : MonoBehaviour
{
    // Public Delegates

    public delegate void FloatMessageReceived(FloatMessage message);

    // Public Members

    /**
     * This GameObject's receive callback interface.
     */
    public FloatMessageReceived FloatReceivedCallback;

    // Public Types

    /**
     * All nameable parameters in Hv_horizons_tortanor_AudioLib.
     */
    public enum Parameter : uint
    {
        /// <summary>
        /// Each value is passed unchanged as the receiver hash in SetFloatParameter and Start.
        /// The quoted text is the receiver name in the patch.
        /// </summary>
        Chap_3_bass_vol = 0x9C2D4466, // "chap_3_bass_vol"
        Control_0 = 0x24BD3865, // "control_0"
        Control_1 = 0xC2A41750, // "control_1"
        Control_10 = 0x0A89358E, // "control_10"
        Control_11 = 0x4211761B, // "control_11"
        Control_12 = 0x8E0EBAF8, // "control_12"
        Control_13 = 0xF44EF19D, // "control_13"
        Control_14 = 0xBEAD5E52, // "control_14"
        Control_2 = 0xACEBFA77, // "control_2"
        Control_3 = 0x949E2B0D, // "control_3"
        Control_4 = 0x0F7B192E, // "control_4"
        Control_5 = 0x3D2CD078, // "control_5"
        Control_6 = 0x5BED771F, // "control_6"
        Control_7 = 0x5FD3F0A8, // "control_7"
        Control_8 = 0x40D72EF6, // "control_8"
        Control_9 = 0xEAD7C811, // "control_9"
        Diamond_pad_vol = 0x5E46CC5F, // "diamond_pad_vol"
        Filter_lights_slide = 0x7556538F, // "filter_lights_slide"
        Go_to_chapter = 0x04177C35, // "go_to_chapter"
        Light_delay_comp = 0xC23CD932, // "light_delay_comp"
        Test_noise = 0xA1B15760, // "test_noise"
        To_chapter_1 = 0x7352D14A, // "to_chapter_1"
        To_chapter_2 = 0x8C14C233, // "to_chapter_2"
        To_chapter_3 = 0x423D244E, // "to_chapter_3"
        To_end = 0x64922F5B, // "to_end"
    }

    /**
     * All floating-point parameters in Hv_horizons_tortanor_AudioLib.
     */
    public float chap_3_bass_vol = 1f;

    // Properties

    public float control_0;

    public float control_1;

    public float control_10;

    public float control_11;

    public float control_12;

    public float control_13;

    public float control_14;

    public float control_2;

    public float control_3;

    public float control_4;

    public float control_5;

    public float control_6;

    public float control_7;

    public float control_8;

    public float control_9;

    public float diamond_pad_vol;

    /// <summary>
    /// The default of 300 lies inside the 150 to 1000 range that SetFloatParameter enforces. A
    /// value typed into this field outside that range is still sent by Start as it is.
    /// </summary>
    public float filter_lights_slide = 300f;

    public float go_to_chapter;

    /// <summary>
    /// The default of 50 lies inside the 0 to 500 range that SetFloatParameter enforces.
    /// </summary>
    public float light_delay_comp = 50f;

    public float test_noise;

    public float to_chapter_1;

    public float to_chapter_2;

    public float to_chapter_3;

    public float to_end;

    // Public Classes

    /**
     * A single float message.
     */
    public class FloatMessage
    {
        // Target

        /**
         * The message's target receiver's string name.
         */
        public string receiverName;

        // Properties

        /**
         * The float message's value.
         */
        public float value;

        // Constructors

        public FloatMessage(string name, float x)
        {
            receiverName = name;
            value = x;
        }
    }

    // Public API

    /**
     * Whether or not the C context has been instantiated.
     */
    public bool IsInstantiated()
    {
        // False until Awake has run. It stays true afterwards, because nothing in this class
        // clears the context.
        return _context != null;
    }

    /**
     * Registers a hook to which all Heavy messages are sent.
     * This method must be called at least once before attempting to
     * handle messages.
     */
    public void RegisterSendHook()
    {
        // The context only exists after Awake, so calling this earlier fails. Repeated calls
        // register the hook only once.
        _context.RegisterSendHook();
    }

    /**
     * Get the current value for a float parameter.
     */
    public float GetFloatParameter(Parameter param)
    {
        // Returns what is stored in the field, whether it came through SetFloatParameter or was
        // assigned directly. The native engine is never queried.
        switch (param)
        {
            case Parameter.Chap_3_bass_vol:
                return chap_3_bass_vol;
            case Parameter.Control_0:
                return control_0;
            case Parameter.Control_1:
                return control_1;
            case Parameter.Control_10:
                return control_10;
            case Parameter.Control_11:
                return control_11;
            case Parameter.Control_12:
                return control_12;
            case Parameter.Control_13:
                return control_13;
            case Parameter.Control_14:
                return control_14;
            case Parameter.Control_2:
                return control_2;
            case Parameter.Control_3:
                return control_3;
            case Parameter.Control_4:
                return control_4;
            case Parameter.Control_5:
                return control_5;
            case Parameter.Control_6:
                return control_6;
            case Parameter.Control_7:
                return control_7;
            case Parameter.Control_8:
                return control_8;
            case Parameter.Control_9:
                return control_9;
            case Parameter.Diamond_pad_vol:
                return diamond_pad_vol;
            case Parameter.Filter_lights_slide:
                return filter_lights_slide;
            case Parameter.Go_to_chapter:
                return go_to_chapter;
            case Parameter.Light_delay_comp:
                return light_delay_comp;
            case Parameter.Test_noise:
                return test_noise;
            case Parameter.To_chapter_1:
                return to_chapter_1;
            case Parameter.To_chapter_2:
                return to_chapter_2;
            case Parameter.To_chapter_3:
                return to_chapter_3;
            case Parameter.To_end:
                return to_end;
            // A value outside the enum reads as 0.
            default:
                return 0.0f;
        }
    }

    /**
     * Sets a float paramter to the given value `x`. If the value is
     * outside of the parameter's range, it is is clamped to fit within
     * that range.
     */
    public void SetFloatParameter(
        Parameter param,
        float x)
    {
        // Switch statement is specialised to handle different
        // parameter constraints.
        switch (param)
        {
            // Every case clamps x before storing it, so the field and the engine always get the
            // same clamped value.
            case Parameter.Chap_3_bass_vol:
            {
                x = Mathf.Clamp(x, 0.5f, 1.5f);
                chap_3_bass_vol = x;
                break;
            }
            case Parameter.Control_0:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_0 = x;
                break;
            }
            case Parameter.Control_1:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_1 = x;
                break;
            }
            case Parameter.Control_10:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_10 = x;
                break;
            }
            case Parameter.Control_11:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_11 = x;
                break;
            }
            case Parameter.Control_12:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_12 = x;
                break;
            }
            case Parameter.Control_13:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_13 = x;
                break;
            }
            case Parameter.Control_14:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_14 = x;
                break;
            }
            case Parameter.Control_2:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_2 = x;
                break;
            }
            case Parameter.Control_3:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_3 = x;
                break;
            }
            case Parameter.Control_4:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_4 = x;
                break;
            }
            case Parameter.Control_5:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_5 = x;
                break;
            }
            case Parameter.Control_6:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_6 = x;
                break;
            }
            case Parameter.Control_7:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_7 = x;
                break;
            }
            case Parameter.Control_8:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_8 = x;
                break;
            }
            case Parameter.Control_9:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                control_9 = x;
                break;
            }
            case Parameter.Diamond_pad_vol:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                diamond_pad_vol = x;
                break;
            }
            // Example: 100 is stored and sent as 150, and 1200 as 1000.
            case Parameter.Filter_lights_slide:
            {
                x = Mathf.Clamp(x, 150.0f, 1000.0f);
                filter_lights_slide = x;
                break;
            }
            // Only the range is enforced and there is no rounding: 3.7 becomes 3, while 1.5 passes
            // through unchanged.
            case Parameter.Go_to_chapter:
            {
                x = Mathf.Clamp(x, 0.0f, 3f);
                go_to_chapter = x;
                break;
            }
            case Parameter.Light_delay_comp:
            {
                x = Mathf.Clamp(x, 0.0f, 500.0f);
                light_delay_comp = x;
                break;
            }
            // The upper bound is 0.01, so a request of 0.5 is stored and sent as 0.01.
            case Parameter.Test_noise:
            {
                x = Mathf.Clamp(x, 0.0f, 0.01f);
                test_noise = x;
                break;
            }
            case Parameter.To_chapter_1:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                to_chapter_1 = x;
                break;
            }
            case Parameter.To_chapter_2:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                to_chapter_2 = x;
                break;
            }
            case Parameter.To_chapter_3:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                to_chapter_3 = x;
                break;
            }
            case Parameter.To_end:
            {
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                to_end = x;
                break;
            }
            // An unknown parameter changes no field and sends nothing.
            default:
            {
                return;
            }
        }

        // Before Awake only the field changes. The engine first hears the value when Start sends
        // all fields.
        if (IsInstantiated())
        {
            // The enum value is itself the receiver hash, so no lookup is needed.
            _context.SendFloatToReceiver((uint) param, x);
        }
    }

    /**
     * Fill a table with the contents of an `AudioClip`. The table
     * may be resized to fit the entire clip's data.
     *
     * Note that this table has a single channel, so only the first
     * channel of multi-channel `AudioClip`s will be used.
     */
    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip)
    {
        // This only warns and then carries on loading.
        if (clip.channels > 1) {
            Debug.LogWarning("Hv_horizons_tortanor_AudioLib: Only loading first channel " +
                "of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are " +
                "not supported.");
        }

        var bufferLength = clip.samples * clip.channels;
        var buffer = new float[bufferLength];

        clip.GetData(buffer, 0);
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        System.Array.Resize(ref buffer, clip.samples);

        // If the patch has no table of this name, only a log line is written and nothing is
        // copied.
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    /**
     * Fill a table with the contents of an array. The table
     * may be resized to fit the entire array's contents.
     *
     * Note that this table has a single channel, so only the first
     * channel of multi-channel "buffers" will be used.
     */
    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    //=========================
    // MonoBehaviour Lifecycle
    //=========================

    /**
     * Initialises the Heavy context.
     */
    void Awake()
    {
        // Creating the context in Awake means it exists before Start sends the initial values and
        // before the first audio callback. It runs at Unity's output sample rate, with a 100 KB
        // pool and 2 KB for each message queue.
        _context = new Hv_horizons_tortanor_Context(AudioSettings.outputSampleRate, 100, 2);
    }

    /**
     * Sends initialisation messages to the corresponding
     * Pd receivers.
     */
    void Start()
    {
        // The fields are sent without clamping, so an out-of-range inspector value reaches the engine unchanged.
        _context.SendFloatToReceiver((uint)Parameter.Chap_3_bass_vol, chap_3_bass_vol);
        _context.SendFloatToReceiver((uint)Parameter.Control_0, control_0);
        _context.SendFloatToReceiver((uint)Parameter.Control_1, control_1);
        _context.SendFloatToReceiver((uint)Parameter.Control_10, control_10);
        _context.SendFloatToReceiver((uint)Parameter.Control_11, control_11);
        _context.SendFloatToReceiver((uint)Parameter.Control_12, control_12);
        _context.SendFloatToReceiver((uint)Parameter.Control_13, control_13);
        _context.SendFloatToReceiver((uint)Parameter.Control_14, control_14);
        _context.SendFloatToReceiver((uint)Parameter.Control_2, control_2);
        _context.SendFloatToReceiver((uint)Parameter.Control_3, control_3);
        _context.SendFloatToReceiver((uint)Parameter.Control_4, control_4);
        _context.SendFloatToReceiver((uint)Parameter.Control_5, control_5);
        _context.SendFloatToReceiver((uint)Parameter.Control_6, control_6);
        _context.SendFloatToReceiver((uint)Parameter.Control_7, control_7);
        _context.SendFloatToReceiver((uint)Parameter.Control_8, control_8);
        _context.SendFloatToReceiver((uint)Parameter.Control_9, control_9);
        _context.SendFloatToReceiver((uint)Parameter.Diamond_pad_vol, diamond_pad_vol);
        _context.SendFloatToReceiver((uint)Parameter.Filter_lights_slide, filter_lights_slide);
        _context.SendFloatToReceiver((uint)Parameter.Go_to_chapter, go_to_chapter);
        _context.SendFloatToReceiver((uint)Parameter.Light_delay_comp, light_delay_comp);
        _context.SendFloatToReceiver((uint)Parameter.Test_noise, test_noise);
        _context.SendFloatToReceiver((uint)Parameter.To_chapter_1, to_chapter_1);
        _context.SendFloatToReceiver((uint)Parameter.To_chapter_2, to_chapter_2);
        _context.SendFloatToReceiver((uint)Parameter.To_chapter_3, to_chapter_3);
        _context.SendFloatToReceiver((uint)Parameter.To_end, to_end);
    }

    /**
     * Passes Heavy messages to the receive callback (if any),
     * so that message handling is on the main thread.
     */
    void Update()
    {
        // Until RegisterSendHook has been called, nothing is queued and this loop is skipped.
        if (_context.IsSendHookRegistered())
        {
            FloatMessage message;
            // Drains the whole queue each frame, oldest message first. Messages from several audio
            // blocks therefore arrive together in one Update.
            while ((message = _context.msgQueue.GetNextMessage()) != null)
            {
                // If no callback is assigned, dequeued messages are dropped rather than kept for
                // later.
                if (FloatReceivedCallback != null)
                {
                    FloatReceivedCallback.Invoke(message);
                }
            }
        }
    }

    /**
     * Process a block of audio using the built-in `AudioSource` component.
     */
    void OnAudioFilterRead(float[] buffer, int numChannels)
    {
        // The buffer is interleaved, so frames = floats / channels; for example, 2048 floats in
        // stereo give 1024 frames. This runs on the audio thread, and the patch output overwrites
        // the samples in place.
        _context.Process(buffer, (buffer.Length / numChannels));
    }

    //====================
    // Internal interface
    //====================

    /**
     * Heavy context instance.
     */
    Hv_horizons_tortanor_Context _context;
}
