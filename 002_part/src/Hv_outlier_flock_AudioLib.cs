/*
 * Wraps a native audio context in a Unity component: Awake creates the context at the output
 * sample rate, Start pushes every public parameter field into it, and OnAudioFilterRead has it
 * process Unity's audio buffer in place. Parameter changes made through SetFloatParameter are
 * clamped, stored in the matching field and forwarded by hash. Float messages the native side
 * sends go through a static callback into a locked queue, reached via a GCHandle stored as the
 * context's user data. Update drains that queue into FloatReceivedCallback, but only after
 * RegisterSendHook has been called.
 */
using System.Collections.Generic;
using UnityEngine;
using AOT;
using System;
using System.Runtime.InteropServices;

/**
 * This class wraps the Heavy audio context `Hv_outlier_flock_Context` in
 * a MonoBehaviour that can be used from within the Unity environment.
 *
 * Instantiate this class as a component of a `GameObject` containing
 * an `AudioSource` or instantiate it programmatically using
 *
 * var my_Hv_outlier_flock_AudioLib =
 *     gameObject.AddComponent<Hv_outlier_flock_AudioLib>();
 */
[RequireComponent(typeof(AudioSource))]
public class Hv_outlier_flock_AudioLib : MonoBehaviour
{
    /// <summary>
    /// Invoked once per queued message in Update, in the order the messages were queued.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    /// <summary>
    /// These fields hold both the initial values sent to the context in Start and the current
    /// values. Assigning them directly after Start does not reach the context; only
    /// SetFloatParameter forwards a change.
    /// </summary>
    public float del_time_l = 500.0f;
    public float del_time_r = 400.0f;
    public float delay_amt = 0.0f;
    public float flock_azimuth = 90.0f;
    public float flock_distance = 1.0f;
    public float flock_vol = 1.0f;
    public float num_birds = 1.0f;
    public float pulse_width = 4.7300000190734863f;
    public float set_speed = 1.0f;
    public float speed = 0.0f;
    public float boid_0_speed = 0.0f;
    public float boid_0_pan = 0.0f;
    public float boid_speed_scale = 0.0f;
    public float pan2 = 0.0f;
    public float stage_Bonobo_5_Outro_ReverbR1Set_LowPass = 0.0f;

    /// <summary>
    /// Created in Awake. IsInstantiated reports whether it is non-null.
    /// </summary>
    private Hv_outlier_flock_Context _context;

    /**
     * An object containing information about a message sent by the Heavy context.
     */
    public class FloatMessage
    {
        public string receiverName;
        public float value;

        public FloatMessage(string name, float x)
        {
            receiverName = name;
            value = x;
        }
    }

    /**
     * Callback delegate for when a float message is sent by the Heavy context.
     */
    public delegate void FloatMessageReceived(FloatMessage message);

    /**
     * An enum containing the hashes of the parameter strings.
     */
    public enum Parameter : uint
    {
        /// <summary>
        /// Each value is the hash the context uses to address a receiver. It is cast to uint and
        /// passed as receiverHash in Start and SetFloatParameter.
        /// </summary>
        Del_time_l = 0x66947A55,
        Del_time_r = 0xFF82C12E,
        Delay_amt = 0x899A73C1,
        Flock_azimuth = 0xF7911963,
        Flock_distance = 0x92707A09,
        Flock_vol = 0xB51B6F57,
        Num_birds = 0xB98394A0,
        Pulse_width = 0x6150D345,
        Set_speed = 0xC223DB4E,
        Speed = 0x29E4A0EF,
        Boid_0_speed = 0x4A2FC1F4,
        Boid_0_pan = 0x9E4F4700,
        Boid_speed_scale = 0xA9EF1AC2,
        Pan2 = 0xC247077A,
        Stage_Bonobo_5_Outro_ReverbR1Set_LowPass = 0xF7C36559,
    }

    /**
     * Returns true if the Heavy context has been instantiated and is ready to use.
     */
    public bool IsInstantiated() { return _context != null; }

    /**
     * Enable the send hook.
     */
    public void RegisterSendHook()
    {
        _context.RegisterSendHook();
    }

    /**
     * Gets the float value of a parameter.
     */
    public float GetFloatParameter(Parameter param)
    {
        // Reads the stored field rather than querying the context, so it returns the last clamped
        // value set or the initial value. Any value outside the enum falls through and returns 0.
        switch (param)
        {
            case Parameter.Del_time_l: return del_time_l;
            case Parameter.Del_time_r: return del_time_r;
            case Parameter.Delay_amt: return delay_amt;
            case Parameter.Flock_azimuth: return flock_azimuth;
            case Parameter.Flock_distance: return flock_distance;
            case Parameter.Flock_vol: return flock_vol;
            case Parameter.Num_birds: return num_birds;
            case Parameter.Pulse_width: return pulse_width;
            case Parameter.Set_speed: return set_speed;
            case Parameter.Speed: return speed;
            case Parameter.Boid_0_speed: return boid_0_speed;
            case Parameter.Boid_0_pan: return boid_0_pan;
            case Parameter.Boid_speed_scale: return boid_speed_scale;
            case Parameter.Pan2: return pan2;
            case Parameter.Stage_Bonobo_5_Outro_ReverbR1Set_LowPass: return stage_Bonobo_5_Outro_ReverbR1Set_LowPass;
        }
        return 0.0f;
    }

    /**
     * Sets the float value of a parameter.
     */
    public void SetFloatParameter(Parameter param, float x)
    {
        // Each case clamps the value to that parameter's range before storing it, so the field and
        // the context receive the same number.
        switch (param)
        {
            case Parameter.Del_time_l:
                x = Mathf.Clamp(x, 0.0f, 1000.0f);
                del_time_l = x;
                break;
            case Parameter.Del_time_r:
                x = Mathf.Clamp(x, 0.0f, 1000.0f);
                del_time_r = x;
                break;
            case Parameter.Delay_amt:
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                delay_amt = x;
                break;
            case Parameter.Flock_azimuth:
                x = Mathf.Clamp(x, 0.0f, 359.0f);
                flock_azimuth = x;
                break;
            case Parameter.Flock_distance:
                // For example, 0.1 becomes 0.25 and 250 becomes 100.
                x = Mathf.Clamp(x, 0.25f, 100.0f);
                flock_distance = x;
                break;
            case Parameter.Flock_vol:
                x = Mathf.Clamp(x, 0.0f, 5.0f);
                flock_vol = x;
                break;
            case Parameter.Num_birds:
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                num_birds = x;
                break;
            case Parameter.Pulse_width:
                x = Mathf.Clamp(x, 1.0f, 10.0f);
                pulse_width = x;
                break;
            case Parameter.Set_speed:
                x = Mathf.Clamp(x, 1.0f, 4.0f);
                set_speed = x;
                break;
            case Parameter.Speed:
                x = Mathf.Clamp(x, -1.0f, 3.0f);
                speed = x;
                break;
            case Parameter.Boid_0_speed:
                x = Mathf.Clamp(x, 0.0f, 10.0f);
                boid_0_speed = x;
                break;
            case Parameter.Boid_0_pan:
                x = Mathf.Clamp(x, -1.0f, 1.0f);
                boid_0_pan = x;
                break;
            case Parameter.Boid_speed_scale:
                x = Mathf.Clamp(x, 0.0f, 100.0f);
                boid_speed_scale = x;
                break;
            case Parameter.Pan2:
                x = Mathf.Clamp(x, 0.0f, 360.0f);
                pan2 = x;
                break;
            case Parameter.Stage_Bonobo_5_Outro_ReverbR1Set_LowPass:
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                stage_Bonobo_5_Outro_ReverbR1Set_LowPass = x;
                break;
            // A value outside the enum returns here, so nothing is stored and nothing is sent.
            default:
                return;
        }

        // Before Awake has run, the clamped value is only stored in the field. Start sends it
        // later.
        if (IsInstantiated())
        {
            _context.SendFloatToReceiver((uint)param, x);
        }
    }

    /**
     * Copies the contents of an audio clip into a Heavy table.
     */
    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip)
    {
        // A multi-channel clip is still loaded, but only its first channel.
        if (clip.channels > 1)
        {
            Debug.LogWarning("Hv_outlier_flock_AudioLib: Only loading first channel of '"
                + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        }

        // GetData fills samples × channels interleaved floats. The loop then moves each frame's
        // first-channel sample down to index i. For example, with 2 channels and 3 samples, index
        // 1 takes index 2 and index 2 takes index 4, and the array is then cut to 3. Each read
        // index i × channels is never below i, so no read hits a slot that was already
        // overwritten.
        var buffer = new float[clip.samples * clip.channels];
        clip.GetData(buffer, 0);
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        System.Array.Resize(ref buffer, clip.samples);

        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    /**
     * Copies a float buffer into a Heavy table.
     */
    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    /// <summary>
    /// Runs before Start, so the context exists when Start sends the initial parameter values.
    /// </summary>
    void Awake()
    {
        _context = new Hv_outlier_flock_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    /// <summary>
    /// Pushes all the field values, including any set in the inspector, so the context starts from
    /// the component's state.
    /// </summary>
    void Start()
    {
        _context.SendFloatToReceiver((uint)Parameter.Del_time_l, del_time_l);
        _context.SendFloatToReceiver((uint)Parameter.Del_time_r, del_time_r);
        _context.SendFloatToReceiver((uint)Parameter.Delay_amt, delay_amt);
        _context.SendFloatToReceiver((uint)Parameter.Flock_azimuth, flock_azimuth);
        _context.SendFloatToReceiver((uint)Parameter.Flock_distance, flock_distance);
        _context.SendFloatToReceiver((uint)Parameter.Flock_vol, flock_vol);
        _context.SendFloatToReceiver((uint)Parameter.Num_birds, num_birds);
        _context.SendFloatToReceiver((uint)Parameter.Pulse_width, pulse_width);
        _context.SendFloatToReceiver((uint)Parameter.Set_speed, set_speed);
        _context.SendFloatToReceiver((uint)Parameter.Speed, speed);
        _context.SendFloatToReceiver((uint)Parameter.Boid_0_speed, boid_0_speed);
        _context.SendFloatToReceiver((uint)Parameter.Boid_0_pan, boid_0_pan);
        _context.SendFloatToReceiver((uint)Parameter.Boid_speed_scale, boid_speed_scale);
        _context.SendFloatToReceiver((uint)Parameter.Pan2, pan2);
        _context.SendFloatToReceiver((uint)Parameter.Stage_Bonobo_5_Outro_ReverbR1Set_LowPass, stage_Bonobo_5_Outro_ReverbR1Set_LowPass);
    }

    /// <summary>
    /// Runs on the main thread and takes messages until the queue is empty, so
    /// FloatReceivedCallback sees every message queued since the previous frame.
    /// </summary>
    void Update()
    {
        if (_context.IsSendHookRegistered())
        {
            var msg = _context.msgQueue.GetNextMessage();
            while (msg != null)
            {
                FloatReceivedCallback(msg);
                msg = _context.msgQueue.GetNextMessage();
            }
        }
    }

    /// <summary>
    /// Unity passes interleaved samples. Dividing the length by the channel count gives frames, so
    /// 1024 floats over 2 channels is 512 frames. The same array serves as input and output.
    /// </summary>
    void OnAudioFilterRead(float[] buffer, int numChannels)
    {
        _context.Process(buffer, buffer.Length / numChannels);
    }
}


/**
 * This class wraps the Heavy context in a C# interface.
 */
class Hv_outlier_flock_Context
{
    /// <summary>
    /// Every DllImport below binds to the native library of this name.
    /// </summary>
    private const string _dllName = @"Hv_outlier_flock_AudioLib";

    // declarations of the delegate functions for the hooks
    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    /// <summary>
    /// The delegate shapes the native library calls back through. OnPrint and OnMessageSent match
    /// them.
    /// </summary>
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    [DllImport(_dllName)]
    private static extern IntPtr hv_outlier_flock_new_with_options(
        double sampleRate, int poolKb,
        int inQueueKb, int outQueueKb);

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
    /// Holds float messages from OnMessageSent until Update drains them. The lock covers both the
    /// enqueue and the dequeue, because the native callback and Update can run on different
    /// threads.
    /// </summary>
    public class SendMessageQueue
    {
        readonly object _msgQueueSync = new object();
        readonly Queue<Hv_outlier_flock_AudioLib.FloatMessage>
            _msgQueue = new Queue<Hv_outlier_flock_AudioLib.FloatMessage>();

        /// <summary>
        /// Returns null once the queue is empty, which ends the drain loop in Update.
        /// </summary>
        public Hv_outlier_flock_AudioLib.FloatMessage GetNextMessage()
        {
            lock (_msgQueueSync)
            {
                if (_msgQueue.Count != 0)
                {
                    return _msgQueue.Dequeue();
                }
            }
            return null;
        }

        public void AddMessage(string receiverName, float value)
        {
            var msg = new Hv_outlier_flock_AudioLib.FloatMessage(receiverName, value);
            lock (_msgQueueSync)
            {
                _msgQueue.Enqueue(msg);
            }
        }
    }

    /// <summary>
    /// Keeps msgQueue reachable through a native pointer, so the static send callback can recover
    /// it from the context's user data.
    /// </summary>
    readonly GCHandle gch;
    readonly IntPtr _context;
    /// <summary>
    /// The delegates are kept in fields so they are not collected while native code holds pointers
    /// to them.
    /// </summary>
    SendHook _sendHook;
    PrintHook _printHook;
    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    /// <summary>
    /// The value of queueKb is used for both the input and the output queue sizes.
    /// </summary>
    public Hv_outlier_flock_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
        gch = GCHandle.Alloc(msgQueue);
        _context = hv_outlier_flock_new_with_options(sampleRate, poolKb, queueKb, queueKb);

        // setup hooks
        hv_setPrintHook(_context, _printHook = OnPrint);
        // Stores the handle to msgQueue as user data. OnMessageSent turns it back into the queue.
        hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    /// <summary>
    /// Deletes the native context and then frees the handle created in the constructor.
    /// </summary>
    ~Hv_outlier_flock_Context()
    {
        hv_delete(_context);
        GC.KeepAlive(_context);
        GC.KeepAlive(_sendHook);
        gch.Free();
    }

    public void RegisterSendHook()
    {
        // Only the first call installs the hook. Later calls do nothing, and from then on
        // IsSendHookRegistered is true.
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
        // A zero buffer pointer means the context has no table under that hash, so the call only
        // logs.
        if (hv_table_getBuffer(_context, tableHash) != IntPtr.Zero)
        {
            // The table is resized to the buffer's length, then its buffer pointer is fetched
            // again so the copy targets the table at its new length.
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
        // Passes the same array as input and output, so the processed audio replaces the input.
        // Returns the native call's result.
        return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    /// <summary>
    /// The callback must be static and carry this attribute so ahead-of-time compiled builds can
    /// hand it to native code.
    /// </summary>
    [MonoPInvokeCallback(typeof(PrintHook))]
    static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
        // The message timestamp is in samples. It is converted to milliseconds by the context,
        // then divided by 1000 to give seconds, shown with three decimals.
        float timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000.0f;
        Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [MonoPInvokeCallback(typeof(SendHook))]
    static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
        // Only messages with the single-float format "f" are queued. Any other format is ignored.
        if (hv_msg_hasFormat(message, "f"))
        {
            // Being static, the callback has no instance. It recovers the queue from the GCHandle
            // stored as user data in the constructor.
            var target = (SendMessageQueue) GCHandle.FromIntPtr(
                hv_getUserData(context)).Target;
            target.AddMessage(sendName, hv_msg_getFloat(message, 0));
        }
    }
}
