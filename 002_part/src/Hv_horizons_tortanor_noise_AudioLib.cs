/**
 * This file is intended for usage with the Heavy Audio Library for Unity.
 */

using UnityEngine;

/**
 * A `MonoBehaviour` class that wraps a Heavy C context.
 * The public API of this class is available for users to interact with.
 */
[RequireComponent(typeof(AudioSource))]
public class Hv_horizons_tortanor_noise_AudioLib : MonoBehaviour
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
     * All nameable parameters in Hv_horizons_tortanor_noise_AudioLib.
     */
    public enum Parameter : uint
    {
        /// <summary>
        /// Each value is passed unchanged as the receiver hash in SetFloatParameter, and Start
        /// repeats the same numbers as literals. Keep the two in step.
        /// </summary>
        Flame_pitch = 0x899264DA, // "flame_pitch"
        Flame_pitch_mod_amount = 0x1CF251D5, // "flame_pitch_mod_amount"
        Flame_pitch_mod_speed = 0xB316F336, // "flame_pitch_mod_speed"
        Flame_velocity = 0xCE1912D9, // "flame_velocity"
        Master_vol = 0xEE3607A9, // "master_vol"
        Noise_smooth = 0xA19E0714, // "noise_smooth"
        Noise_vol = 0x3166BB31, // "noise_vol"
        Osc_smooth = 0x92E6EFB8, // "osc_smooth"
        Osc_vol = 0x4B5FA135, // "osc_vol"
    }

    /**
     * All floating-point parameters in Hv_horizons_tortanor_noise_AudioLib.
     */
    public float flame_pitch = 0.5f;
    /// <summary>
    /// The default of 3 is the top of the 1 to 3 range enforced when set.
    /// </summary>
    public float flame_pitch_mod_amount = 3f;
    /// <summary>
    /// The default of 50 lies inside the 5 to 100 range enforced when set.
    /// </summary>
    public float flame_pitch_mod_speed = 50f;

    public float flame_velocity;

    /// <summary>
    /// The default of 1.5 lies inside the 1 to 4 range, so SetFloatParameter can never bring this
    /// below 1.
    /// </summary>
    public float master_vol = 1.5f;
    public float noise_smooth = 100f;
    /// <summary>
    /// The default of 1.58 lies inside the 0 to 2 range enforced when set.
    /// </summary>
    public float noise_vol = 1.58f;
    public float osc_smooth = 100f;
    public float osc_vol = 0.28f;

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
        // False until Awake has run; nothing in this class resets it afterwards.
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
        // Returns the stored field value; the native engine is never queried.
        switch (param)
        {
            case Parameter.Flame_pitch:
                return flame_pitch;
            case Parameter.Flame_pitch_mod_amount:
                return flame_pitch_mod_amount;
            case Parameter.Flame_pitch_mod_speed:
                return flame_pitch_mod_speed;
            case Parameter.Flame_velocity:
                return flame_velocity;
            case Parameter.Master_vol:
                return master_vol;
            case Parameter.Noise_smooth:
                return noise_smooth;
            case Parameter.Noise_vol:
                return noise_vol;
            case Parameter.Osc_smooth:
                return osc_smooth;
            case Parameter.Osc_vol:
                return osc_vol;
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
            // same value.
            case Parameter.Flame_pitch:
            {
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                flame_pitch = x;
                break;
            }
            case Parameter.Flame_pitch_mod_amount:
            {
                // Example: 0.5 becomes 1 and 4 becomes 3.
                x = Mathf.Clamp(x, 1.0f, 3.0f);
                flame_pitch_mod_amount = x;
                break;
            }
            case Parameter.Flame_pitch_mod_speed:
            {
                x = Mathf.Clamp(x, 5.0f, 100.0f);
                flame_pitch_mod_speed = x;
                break;
            }
            case Parameter.Flame_velocity:
            {
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                flame_velocity = x;
                break;
            }
            case Parameter.Master_vol:
            {
                // Example: 0 becomes 1, so a request of 0 never silences this through this method.
                x = Mathf.Clamp(x, 1.0f, 4f);
                master_vol = x;
                break;
            }
            case Parameter.Noise_smooth:
            {
                x = Mathf.Clamp(x, 0.0f, 1000.0f);
                noise_smooth = x;
                break;
            }
            case Parameter.Noise_vol:
            {
                x = Mathf.Clamp(x, 0.0f, 2.0f);
                noise_vol = x;
                break;
            }
            case Parameter.Osc_smooth:
            {
                x = Mathf.Clamp(x, 0.0f, 1000.0f);
                osc_smooth = x;
                break;
            }
            case Parameter.Osc_vol:
            {
                x = Mathf.Clamp(x, 0.0f, 2.0f);
                osc_vol = x;
                break;
            }
            // An unknown parameter changes no field and sends nothing.
            default:
            {
                return;
            }
        }

        // Before Awake only the field changes. The engine first hears the value from Start.
        if (IsInstantiated())
        {
            // The enum value is itself the receiver hash.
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
        if (clip.channels > 1) {
            Debug.LogWarning("Hv_horizons_tortanor_noise_AudioLib: Only loading first channel " +
                "of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are " +
                "not supported.");
        }

        var bufferLength = clip.samples;
        var buffer = new float[bufferLength];

        clip.GetData(buffer, 0);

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
        // This patch gets a 10 KB pool and 2 KB per message queue, at Unity's output sample rate.
        _context = new Hv_horizons_tortanor_noise_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    /**
     * Sends initialisation messages to the corresponding
     * Pd receivers.
     */
    void Start()
    {
        // These literals must equal the Parameter enum values. The fields are sent without
        // clamping, so inspector values outside the ranges reach the engine unchanged.
        _context.SendFloatToReceiver(0x899264DA, flame_pitch);
        _context.SendFloatToReceiver(0x1CF251D5, flame_pitch_mod_amount);
        _context.SendFloatToReceiver(0xB316F336, flame_pitch_mod_speed);
        _context.SendFloatToReceiver(0xCE1912D9, flame_velocity);
        _context.SendFloatToReceiver(0xEE3607A9, master_vol);
        _context.SendFloatToReceiver(0xA19E0714, noise_smooth);
        _context.SendFloatToReceiver(0x3166BB31, noise_vol);
        _context.SendFloatToReceiver(0x92E6EFB8, osc_smooth);
        _context.SendFloatToReceiver(0x4B5FA135, osc_vol);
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
            // Drains every queued message each frame, oldest first.
            while ((message = _context.msgQueue.GetNextMessage()) != null)
            {
                // If no callback is assigned, dequeued messages are dropped.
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
        // The buffer is interleaved, so 2048 floats in stereo give 1024 frames. This runs on the
        // audio thread, and the output overwrites the buffer in place.
        _context.Process(buffer, (buffer.Length / numChannels));
    }

    //====================
    // Internal interface
    //====================

    /**
     * Heavy context instance.
     */
    Hv_horizons_tortanor_noise_Context _context;
}
