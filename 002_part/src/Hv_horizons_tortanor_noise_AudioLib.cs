/**
 * This file is intended for usage with the Heavy Audio Library for Unity.
 */

using System.Collections.Generic;
using UnityEngine;
using AOT;
using System;
using System.Runtime.InteropServices;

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
        /// Each value is passed unchanged as the receiver hash in SetFloatParameter and Start.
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
        FlameDistance = 0x461EFCFB, // "flameDistance"
        NumActivatedControls = 0x6BD5CB00, // "numActivatedControls"
        /// <summary>
        /// From here on the entries carry no receiver-name comment; like the others, each value is
        /// cast to uint and sent as the receiver hash by SetFloatParameter and Start.
        /// </summary>
        Crossfader = 0xA841DB22,
        Event_1_Param_1 = 0xF29A701F,
        Event_1_Param_2 = 0xB17256DD,
        Event_2_Param_1 = 0x1D1279D4,
        Event_2_Param_2 = 0x164BDBA8,
        Event_3_Param_1 = 0x34ED97E7,
        Event_3_Param_2 = 0xE1280713,
        Event_4_Param_1 = 0x292563FD,
        Event_4_Param_2 = 0xA52E7BE1,
        Event_5_Param_1 = 0xA90DD4E3,
        Event_5_Param_2 = 0x7FCE90B5,
        Event_6_Param_1 = 0x150F4308,
        Event_6_Param_2 = 0x5835899C,
        Event_7_Param_1 = 0x0B99DBC0,
        Event_7_Param_2 = 0x3F371F64,
        Event_8_Param_1 = 0xC70F3D79,
        Event_8_Param_2 = 0xBCB31731,
        Gain_1 = 0x4413CA26,
        Gain_2 = 0x91731C16,
        Gain_3 = 0xE012D021,
        Gain_4 = 0xD2886411,
        Gain_5 = 0xBC4DB1E6,
        Gain_6 = 0x75C35F96,
        Gain_7 = 0xCB96F9E7,
        Gain_8 = 0x8265E797,
    }

    /**
     * All floating-point parameters in Hv_horizons_tortanor_noise_AudioLib.
     */
    public float flame_pitch = 0.5f;
    /// <summary>
    /// Both defaults fall within the SetFloatParameter ranges: 3 is the top of the 1 to 3 range for
    /// the mod amount, and 50 lies inside 5 to 100 for the mod speed.
    /// </summary>
    public float flame_pitch_mod_amount = 3f;
    public float flame_pitch_mod_speed = 50f;

    public float flame_velocity;

    /// <summary>
    /// 1.5 lies within the 1 to 4 clamp for master_vol; noise_vol 1.58 and osc_vol 0.28 lie within
    /// 0 to 2, and both smoothing defaults of 100 lie within 0 to 1000.
    /// </summary>
    public float master_vol = 1.5f;
    public float noise_smooth = 100f;
    public float noise_vol = 1.58f;
    public float osc_smooth = 100f;
    public float osc_vol = 0.28f;
    /// <summary>
    /// These two default to 0, the lower end of their 0 to 10 and 0 to 12 ranges.
    /// </summary>
    public float flameDistance;
    public float numActivatedControls;
    public float Crossfader = 0.0f;
    /// <summary>
    /// The 0.0 defaults of the event parameters lie below the 0.1 and 0.01 minimums that
    /// SetFloatParameter applies; passing 0 to SetFloatParameter(Event_1_Param_1) stores 0.1, but
    /// Start sends the 0.0 field as it stands.
    /// </summary>
    public float Event_1_Param_1 = 0.0f;
    public float Event_1_Param_2 = 0.0f;
    public float Event_2_Param_1 = 0.0f;
    public float Event_2_Param_2 = 0.0f;
    public float Event_3_Param_1 = 0.0f;
    public float Event_3_Param_2 = 0.0f;
    public float Event_4_Param_1 = 0.0f;
    public float Event_4_Param_2 = 0.0f;
    public float Event_5_Param_1 = 0.0f;
    public float Event_5_Param_2 = 0.0f;
    public float Event_6_Param_1 = 0.0f;
    public float Event_6_Param_2 = 0.0f;
    public float Event_7_Param_1 = 0.0f;
    public float Event_7_Param_2 = 0.0f;
    public float Event_8_Param_1 = 0.0f;
    public float Event_8_Param_2 = 0.0f;
    /// <summary>
    /// The gain defaults of 0 are the lower bound of the 0 to 12 range that SetFloatParameter
    /// enforces.
    /// </summary>
    public float Gain_1 = 0.0f;
    public float Gain_2 = 0.0f;
    public float Gain_3 = 0.0f;
    public float Gain_4 = 0.0f;
    public float Gain_5 = 0.0f;
    public float Gain_6 = 0.0f;
    public float Gain_7 = 0.0f;
    public float Gain_8 = 0.0f;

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
            // Name and value are stored as given; the name is the send name that the patch used,
            // so a callback can tell messages apart by it.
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
        // _context is assigned only in Awake, so this is false before Awake runs and true from
        // then on.
        return _context != null;
    }

    /**
     * Registers a hook to which all Heavy messages are sent.
     * This method must be called at least once before attempting to
     * handle messages.
     */
    public void RegisterSendHook()
    {
        // The context installs the native send hook only once. Until this is called, Update skips
        // the queue and no FloatMessage reaches FloatReceivedCallback. Calling it before Awake
        // dereferences a null _context.
        _context.RegisterSendHook();
    }

    /**
     * Get the current value for a float parameter.
     */
    public float GetFloatParameter(Parameter param)
    {
        // Returns the stored field, which after SetFloatParameter holds the clamped value. A cast
        // value outside the declared enum members falls through to default and yields 0.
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
            case Parameter.FlameDistance:
                return flameDistance;
            case Parameter.NumActivatedControls:
                return numActivatedControls;
            case Parameter.Crossfader: return Crossfader;
            case Parameter.Event_1_Param_1: return Event_1_Param_1;
            case Parameter.Event_1_Param_2: return Event_1_Param_2;
            case Parameter.Event_2_Param_1: return Event_2_Param_1;
            case Parameter.Event_2_Param_2: return Event_2_Param_2;
            case Parameter.Event_3_Param_1: return Event_3_Param_1;
            case Parameter.Event_3_Param_2: return Event_3_Param_2;
            case Parameter.Event_4_Param_1: return Event_4_Param_1;
            case Parameter.Event_4_Param_2: return Event_4_Param_2;
            case Parameter.Event_5_Param_1: return Event_5_Param_1;
            case Parameter.Event_5_Param_2: return Event_5_Param_2;
            case Parameter.Event_6_Param_1: return Event_6_Param_1;
            case Parameter.Event_6_Param_2: return Event_6_Param_2;
            case Parameter.Event_7_Param_1: return Event_7_Param_1;
            case Parameter.Event_7_Param_2: return Event_7_Param_2;
            case Parameter.Event_8_Param_1: return Event_8_Param_1;
            case Parameter.Event_8_Param_2: return Event_8_Param_2;
            case Parameter.Gain_1: return Gain_1;
            case Parameter.Gain_2: return Gain_2;
            case Parameter.Gain_3: return Gain_3;
            case Parameter.Gain_4: return Gain_4;
            case Parameter.Gain_5: return Gain_5;
            case Parameter.Gain_6: return Gain_6;
            case Parameter.Gain_7: return Gain_7;
            case Parameter.Gain_8: return Gain_8;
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
            // Each case clamps x, stores the clamped value and then breaks to the shared send
            // below, so the field and the engine receive the same number.
            case Parameter.Flame_pitch:
            {
                // For example, 12.5 becomes 10 and -1 becomes 0.
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                flame_pitch = x;
                break;
            }
            case Parameter.Flame_pitch_mod_amount:
            {
                // For example, 0.5 is raised to 1 and 4 is lowered to 3.
                x = Mathf.Clamp(x, 1.0f, 3.0f);
                flame_pitch_mod_amount = x;
                break;
            }
            case Parameter.Flame_pitch_mod_speed:
            {
                // The minimum is 5, so a speed of 0 is stored and sent as 5.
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
                // Because the lower bound is 1, this method cannot set master_vol below 1; a
                // request for 0 stores and sends 1.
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
            case Parameter.FlameDistance:
            {
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                flameDistance = x;
                break;
            }
            case Parameter.NumActivatedControls:
            {
                // The value is clamped but not rounded, so 3.7 stays 3.7 and 15 becomes 12.
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                numActivatedControls = x;
                break;
            }
            // The cases from here on have no braces, but each still assigns, breaks and reaches
            // the same send as the braced cases above.
            case Parameter.Crossfader:
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                Crossfader = x;
                break;
            case Parameter.Event_1_Param_1:
                // Every Param_1 case uses the 0.1 to 1 range and every Param_2 case uses 0.01 to
                // 5, for all eight events.
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_1_Param_1 = x;
                break;
            case Parameter.Event_1_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_1_Param_2 = x;
                break;
            case Parameter.Event_2_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_2_Param_1 = x;
                break;
            case Parameter.Event_2_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_2_Param_2 = x;
                break;
            case Parameter.Event_3_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_3_Param_1 = x;
                break;
            case Parameter.Event_3_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_3_Param_2 = x;
                break;
            case Parameter.Event_4_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_4_Param_1 = x;
                break;
            case Parameter.Event_4_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_4_Param_2 = x;
                break;
            case Parameter.Event_5_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_5_Param_1 = x;
                break;
            case Parameter.Event_5_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_5_Param_2 = x;
                break;
            case Parameter.Event_6_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_6_Param_1 = x;
                break;
            case Parameter.Event_6_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_6_Param_2 = x;
                break;
            case Parameter.Event_7_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_7_Param_1 = x;
                break;
            case Parameter.Event_7_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_7_Param_2 = x;
                break;
            case Parameter.Event_8_Param_1:
                x = Mathf.Clamp(x, 0.1f, 1.0f);
                Event_8_Param_1 = x;
                break;
            case Parameter.Event_8_Param_2:
                x = Mathf.Clamp(x, 0.01f, 5.0f);
                Event_8_Param_2 = x;
                break;
            case Parameter.Gain_1:
                // All eight gains share the 0 to 12 range, so 15 is stored and sent as 12.
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_1 = x;
                break;
            case Parameter.Gain_2:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_2 = x;
                break;
            case Parameter.Gain_3:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_3 = x;
                break;
            case Parameter.Gain_4:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_4 = x;
                break;
            case Parameter.Gain_5:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_5 = x;
                break;
            case Parameter.Gain_6:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_6 = x;
                break;
            case Parameter.Gain_7:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_7 = x;
                break;
            case Parameter.Gain_8:
                x = Mathf.Clamp(x, 0.0f, 12.0f);
                Gain_8 = x;
                break;
            default:
            {
                // An enum value without a case returns here, so no field changes and nothing is
                // sent.
                return;
            }
        }

        // Before Awake, only the field is updated; Start later sends that stored value to the
        // engine.
        if (IsInstantiated())
        {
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
        // This only logs a warning; loading continues and keeps the first channel.
        if (clip.channels > 1) {
            Debug.LogWarning("Hv_horizons_tortanor_noise_AudioLib: Only loading first channel " +
                "of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are " +
                "not supported.");
        }

        // GetData fills the array with interleaved samples, one float per channel for each frame.
        var bufferLength = clip.samples * clip.channels;
        var buffer = new float[bufferLength];

        clip.GetData(buffer, 0);
        // De-interleaves in place. For 2 channels and 3 frames the array holds 6 floats: i=1
        // copies index 2 and i=2 copies index 4. The read index i*channels is never below i, so
        // every source value is read before its slot is overwritten. With one channel, each step
        // copies a value onto itself.
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        // Truncates the array to one float per frame, dropping the leftover interleaved tail.
        System.Array.Resize(ref buffer, clip.samples);

        // If the patch has no table with this name, the context only logs a message and the clip
        // data is discarded.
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
        // The array is passed as it stands: its length becomes the table length and every element
        // is copied, with no channel splitting done here.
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
        // The engine runs at Unity's output sample rate, with a pool of 10 and a queue size of 2
        // for both its input and output queues.
        _context = new Hv_horizons_tortanor_noise_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    /**
     * Sends initialisation messages to the corresponding
     * Pd receivers.
     */
    void Start()
    {
        // The fields are sent without clamping, so inspector values outside the ranges reach the engine unchanged.
        _context.SendFloatToReceiver((uint)Parameter.Flame_pitch, flame_pitch);
        // Start runs after Awake, so _context is set here; one message is sent per enum member, in
        // declaration order.
        _context.SendFloatToReceiver((uint)Parameter.Flame_pitch_mod_amount, flame_pitch_mod_amount);
        _context.SendFloatToReceiver((uint)Parameter.Flame_pitch_mod_speed, flame_pitch_mod_speed);
        _context.SendFloatToReceiver((uint)Parameter.Flame_velocity, flame_velocity);
        _context.SendFloatToReceiver((uint)Parameter.Master_vol, master_vol);
        _context.SendFloatToReceiver((uint)Parameter.Noise_smooth, noise_smooth);
        _context.SendFloatToReceiver((uint)Parameter.Noise_vol, noise_vol);
        _context.SendFloatToReceiver((uint)Parameter.Osc_smooth, osc_smooth);
        _context.SendFloatToReceiver((uint)Parameter.Osc_vol, osc_vol);
        _context.SendFloatToReceiver((uint)Parameter.FlameDistance, flameDistance);
        _context.SendFloatToReceiver((uint)Parameter.NumActivatedControls, numActivatedControls);
        _context.SendFloatToReceiver((uint)Parameter.Crossfader, Crossfader);
        _context.SendFloatToReceiver((uint)Parameter.Event_1_Param_1, Event_1_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_1_Param_2, Event_1_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_2_Param_1, Event_2_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_2_Param_2, Event_2_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_3_Param_1, Event_3_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_3_Param_2, Event_3_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_4_Param_1, Event_4_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_4_Param_2, Event_4_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_5_Param_1, Event_5_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_5_Param_2, Event_5_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_6_Param_1, Event_6_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_6_Param_2, Event_6_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_7_Param_1, Event_7_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_7_Param_2, Event_7_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Event_8_Param_1, Event_8_Param_1);
        _context.SendFloatToReceiver((uint)Parameter.Event_8_Param_2, Event_8_Param_2);
        _context.SendFloatToReceiver((uint)Parameter.Gain_1, Gain_1);
        _context.SendFloatToReceiver((uint)Parameter.Gain_2, Gain_2);
        _context.SendFloatToReceiver((uint)Parameter.Gain_3, Gain_3);
        _context.SendFloatToReceiver((uint)Parameter.Gain_4, Gain_4);
        _context.SendFloatToReceiver((uint)Parameter.Gain_5, Gain_5);
        _context.SendFloatToReceiver((uint)Parameter.Gain_6, Gain_6);
        _context.SendFloatToReceiver((uint)Parameter.Gain_7, Gain_7);
        _context.SendFloatToReceiver((uint)Parameter.Gain_8, Gain_8);
    }

    /**
     * Passes Heavy messages to the receive callback (if any),
     * so that message handling is on the main thread.
     */
    void Update()
    {
        // Without a registered send hook nothing is ever queued, so the drain is skipped.
        if (_context.IsSendHookRegistered())
        {
            FloatMessage message;
            // Drains every message queued since the last frame. When no callback is set, the
            // messages are still dequeued and discarded.
            while ((message = _context.msgQueue.GetNextMessage()) != null)
            {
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
        // The frame count is the buffer length divided by the channel count; for example, 2048
        // floats over 2 channels gives 1024 frames.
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


/**
 * This class wraps the Heavy context in a C# interface.
 */
class Hv_horizons_tortanor_noise_Context
{
    /// <summary>
    /// Every DllImport in this class binds to this library name.
    /// </summary>
    private const string _dllName = @"Hv_horizons_tortanor_noise_AudioLib";

    // declarations of the delegate functions for the hooks
    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    /// <summary>
    /// These signatures must match the native hook types, because the delegates are passed to the
    /// library as function pointers.
    /// </summary>
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    [DllImport(_dllName)]
    private static extern IntPtr hv_horizons_tortanor_noise_new_with_options(
        double sampleRate, int poolKb,
        int inQueueKb, int outQueueKb);

    /// <summary>
    /// Process passes one array as both the input and the output, so the patch writes its output
    /// over the input samples.
    /// </summary>
    [DllImport(_dllName)]
    private static extern int hv_processInlineInterleaved(
        IntPtr ctx, [In] float[] inBuffer,
        [Out] float[] outBuffer, int numSamples);

    [DllImport(_dllName)]
    private static extern void hv_delete(IntPtr ctx);

    [DllImport(_dllName)]
    private static extern double hv_getSampleRate(IntPtr ctx);

    [DllImport(_dllName)]
    private static extern int hv_getNumInputChannels(IntPtr ctx);

    [DllImport(_dllName)]
    private static extern int hv_getNumOutputChannels(IntPtr ctx);

    [DllImport(_dllName)]
    private static extern void hv_setSendHook(IntPtr ctx, SendHook sendHook);

    [DllImport(_dllName)]
    private static extern void hv_setPrintHook(IntPtr ctx, PrintHook printHook);

    [DllImport(_dllName)]
    private static extern int hv_setUserData(IntPtr ctx, IntPtr userData);

    [DllImport(_dllName)]
    private static extern IntPtr hv_getUserData(IntPtr ctx);

    [DllImport(_dllName)]
    private static extern void hv_sendBangToReceiver(
        IntPtr ctx, uint receiverHash);

    [DllImport(_dllName)]
    private static extern void hv_sendFloatToReceiver(
        IntPtr ctx, uint receiverHash, float x);

    [DllImport(_dllName)]
    private static extern uint hv_msg_getTimestamp(IntPtr message);

    [DllImport(_dllName)]
    private static extern bool hv_msg_hasFormat(IntPtr message, string format);

    [DllImport(_dllName)]
    private static extern float hv_msg_getFloat(IntPtr message, int index);

    [DllImport(_dllName)]
    private static extern bool hv_table_setLength(
        IntPtr ctx, uint tableHash, uint newSampleLength);

    [DllImport(_dllName)]
    private static extern IntPtr hv_table_getBuffer(
        IntPtr ctx, uint tableHash);

    [DllImport(_dllName)]
    private static extern float hv_samplesToMilliseconds(
        IntPtr ctx, uint numSamples);

    [DllImport(_dllName)]
    private static extern uint hv_stringToHash(string s);

    /// <summary>
    /// Carries float messages from the native send hook to the component's Update; both methods
    /// take the same lock.
    /// </summary>
    public class SendMessageQueue
    {
        readonly object _msgQueueSync = new object();
        readonly Queue<Hv_horizons_tortanor_noise_AudioLib.FloatMessage>
            _msgQueue = new Queue<Hv_horizons_tortanor_noise_AudioLib.FloatMessage>();

        public Hv_horizons_tortanor_noise_AudioLib.FloatMessage GetNextMessage()
        {
            lock (_msgQueueSync)
            {
                // The count check and the Dequeue happen under one lock, so no other caller can
                // empty the queue between them.
                if (_msgQueue.Count != 0)
                {
                    return _msgQueue.Dequeue();
                }
            }
            // This is reached only when the queue was empty; returning null ends the caller's
            // loop.
            return null;
        }

        public void AddMessage(string receiverName, float value)
        {
            var msg = new Hv_horizons_tortanor_noise_AudioLib.FloatMessage(receiverName, value);
            // Only the Enqueue is locked; the message is built before the lock is taken.
            lock (_msgQueueSync)
            {
                _msgQueue.Enqueue(msg);
            }
        }
    }

    /// <summary>
    /// A normal GCHandle keeps msgQueue reachable until Free, even though native code refers to it
    /// only through an IntPtr.
    /// </summary>
    readonly GCHandle gch;
    readonly IntPtr _context;
    /// <summary>
    /// Both delegate fields keep the hook delegates referenced by this object while the native side
    /// holds pointers to them.
    /// </summary>
    SendHook _sendHook;
    PrintHook _printHook;
    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    public Hv_horizons_tortanor_noise_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
        // The handle is allocated before the native context exists; its pointer is stored as user
        // data once the hooks are set.
        gch = GCHandle.Alloc(msgQueue);
        _context = hv_horizons_tortanor_noise_new_with_options(sampleRate, poolKb, queueKb, queueKb);

        // setup hooks
        hv_setPrintHook(_context, _printHook = OnPrint);
        hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    ~Hv_horizons_tortanor_noise_Context()
    {
        // The native context is deleted before the handle is freed; the KeepAlive calls keep
        // _context and _sendHook referenced up to this point of the finalizer.
        hv_delete(_context);
        GC.KeepAlive(_context);
        GC.KeepAlive(_sendHook);
        gch.Free();
    }

    public void RegisterSendHook()
    {
        // Only the first call creates and registers the delegate; later calls do nothing.
        if (_sendHook == null)
        {
            _sendHook = OnMessageSent;
            hv_setSendHook(_context, _sendHook);
        }
    }

    public bool IsSendHookRegistered()
    {
        return _sendHook != null;
    }

    public double GetSampleRate()
    {
        return hv_getSampleRate(_context);
    }

    public int GetNumInputChannels()
    {
        return hv_getNumInputChannels(_context);
    }

    public int GetNumOutputChannels()
    {
        return hv_getNumOutputChannels(_context);
    }

    public void SendBangToReceiver(uint receiverHash)
    {
        hv_sendBangToReceiver(_context, receiverHash);
    }

    public void SendFloatToReceiver(uint receiverHash, float x)
    {
        hv_sendFloatToReceiver(_context, receiverHash, x);
    }

    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
        uint tableHash = hv_stringToHash(tableName);
        // A zero buffer pointer means that the patch has no table with this name.
        if (hv_table_getBuffer(_context, tableHash) != IntPtr.Zero)
        {
            // The table length is set to the array length, and the buffer pointer is fetched again
            // after the resize before copying.
            hv_table_setLength(_context, tableHash, (uint)buffer.Length);
            Marshal.Copy(buffer, 0, hv_table_getBuffer(_context, tableHash), buffer.Length);
        }
        else
        {
            Debug.Log(string.Format("Table '{0}' doesn't exist in the patch context.", tableName));
        }
    }

    public uint StringToHash(string s)
    {
        return hv_stringToHash(s);
    }

    public int Process(float[] buffer, int numFrames)
    {
        // numFrames counts frames per channel, and the same array is used as both the input and
        // the output.
        return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    [MonoPInvokeCallback(typeof(PrintHook))]
    static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
        // A timestamp in samples becomes milliseconds and then seconds; 250 ms prints as 0.250.
        float timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000.0f;
        Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [MonoPInvokeCallback(typeof(SendHook))]
    static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
        // Only single-float messages are forwarded, and the float at index 0 is the value that
        // gets queued.
        if (hv_msg_hasFormat(message, "f"))
        {
            // The user data is the GCHandle stored by the constructor, so its Target is this
            // context's msgQueue.
            var target = (SendMessageQueue) GCHandle.FromIntPtr(
                hv_getUserData(context)).Target;
            target.AddMessage(sendName, hv_msg_getFloat(message, 0));
        }
    }
}
