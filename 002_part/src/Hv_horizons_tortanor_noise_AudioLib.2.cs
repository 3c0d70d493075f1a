using System.Collections.Generic;
using UnityEngine;
using AOT;
using System;
using System.Runtime.InteropServices;

/**
 * This class wraps the Heavy audio context `Hv_horizons_tortanor_noise_Context` in
 * a MonoBehaviour that can be used from within the Unity environment.
 *
 * Instantiate this class as a component of a `GameObject` containing
 * an `AudioSource` or instantiate it programmatically using
 *
 * var my_Hv_horizons_tortanor_noise_AudioLib =
 *     gameObject.AddComponent<Hv_horizons_tortanor_noise_AudioLib>();
 */
[RequireComponent(typeof(AudioSource))]
public class Hv_horizons_tortanor_noise_AudioLib : MonoBehaviour
{
    /// <summary>
    /// Update calls this once for each queued float message on the main thread, with no null check.
    /// It must be set before RegisterSendHook is called, or the first message throws.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    /// <summary>
    /// Start sends these fields exactly as they are, including Inspector values outside the ranges
    /// that SetFloatParameter enforces.
    /// </summary>
    public float Crossfader = 0.0f;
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
    public float Gain_1 = 0.0f;
    public float Gain_2 = 0.0f;
    public float Gain_3 = 0.0f;
    public float Gain_4 = 0.0f;
    public float Gain_5 = 0.0f;
    public float Gain_6 = 0.0f;
    public float Gain_7 = 0.0f;
    public float Gain_8 = 0.0f;

    /// <summary>
    /// This stays null until Awake runs, which is what IsInstantiated reports.
    /// </summary>
    private Hv_horizons_tortanor_noise_Context _context;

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
        /// Start and SetFloatParameter pass each value straight to the patch as a receiver hash. A
        /// member can be renamed freely, but changing a value routes the parameter to a different
        /// receiver.
        /// </summary>
        Crossfader = (uint)0xA841DB22,
        Event_1_Param_1 = (uint)0xF29A701F,
        Event_1_Param_2 = (uint)0xB17256DD,
        Event_2_Param_1 = (uint)0x1D1279D4,
        Event_2_Param_2 = (uint)0x164BDBA8,
        Event_3_Param_1 = (uint)0x34ED97E7,
        Event_3_Param_2 = (uint)0xE1280713,
        Event_4_Param_1 = (uint)0x292563FD,
        Event_4_Param_2 = (uint)0xA52E7BE1,
        Event_5_Param_1 = (uint)0xA90DD4E3,
        Event_5_Param_2 = (uint)0x7FCE90B5,
        Event_6_Param_1 = (uint)0x150F4308,
        Event_6_Param_2 = (uint)0x5835899C,
        Event_7_Param_1 = (uint)0x0B99DBC0,
        Event_7_Param_2 = (uint)0x3F371F64,
        Event_8_Param_1 = (uint)0xC70F3D79,
        Event_8_Param_2 = (uint)0xBCB31731,
        Gain_1 = (uint)0x4413CA26,
        Gain_2 = (uint)0x91731C16,
        Gain_3 = (uint)0xE012D021,
        Gain_4 = (uint)0xD2886411,
        Gain_5 = (uint)0xBC4DB1E6,
        Gain_6 = (uint)0x75C35F96,
        Gain_7 = (uint)0xCB96F9E7,
        Gain_8 = (uint)0x8265E797,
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
        // Until this is called, send messages from the patch are not queued and Update delivers
        // nothing.
        _context.RegisterSendHook();
    }

    /**
     * Gets the float value of a parameter.
     */
    public float GetFloatParameter(Parameter param)
    {
        // This returns the cached field, not a value read back from the patch. An unknown enum
        // value yields 0.
        switch (param)
        {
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
        }
        return 0.0f;
    }

    /**
     * Sets the float value of a parameter.
     */
    public void SetFloatParameter(Parameter param, float x)
    {
        // The clamped value is both stored and sent, so the field and the patch agree. For
        // example, Gain_3 set to 20 stores and sends 12.
        switch (param)
        {
            case Parameter.Crossfader:
                x = Mathf.Clamp(x, 0.0f, 1.0f);
                Crossfader = x;
                break;
            case Parameter.Event_1_Param_1:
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
        }

        // There is no default case, so an unknown enum value skips the clamp and the store but is
        // still sent once the context exists. Before Awake the value is only cached, and Start
        // pushes it later.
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
        // A multi-channel clip is still loaded; this check only logs a warning.
        if (clip.channels > 1)
        {
            Debug.LogWarning("Hv_horizons_tortanor_noise_AudioLib: Only loading first channel of '"
                + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        }

        var buffer = new float[clip.samples];
        clip.GetData(buffer, 0);

        // If the patch has no table of this name, this only logs and changes nothing.
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    /**
     * Copies a float buffer into a Heavy table.
     */
    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    void Awake()
    {
        // Awake runs before any Start, so other components can set parameters or fill tables from
        // their own Start. The arguments are a 10 KB pool and 2 KB for each of the input and
        // output message queues.
        _context = new Hv_horizons_tortanor_noise_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    void Start()
    {
        // This pushes every cached field, including values set before Awake, so the patch begins
        // from the component's state.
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

    void Update()
    {
        // Only the send hook fills the queue, so nothing is drained before RegisterSendHook. The
        // loop empties the queue each frame, in arrival order.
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
    /// Unity calls this on the audio thread with interleaved samples, and the patch renders in
    /// place into the same array. The frame count is floats divided by channels: 2048 floats in
    /// stereo is 1024 frames.
    /// </summary>
    void OnAudioFilterRead(float[] buffer, int numChannels)
    {
        _context.Process(buffer, buffer.Length / numChannels);
    }
}


/**
 * This class wraps the Heavy context in a C# interface.
 */
class Hv_horizons_tortanor_noise_Context
{
    /// <summary>
    /// Every extern below binds to this native plugin name.
    /// </summary>
    private const string _dllName = @"Hv_horizons_tortanor_noise_AudioLib";

    // declarations of the delegate functions for the hooks
    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    [DllImport(_dllName)]
    private static extern IntPtr hv_horizons_tortanor_noise_new_with_options(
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
    /// The send hook may fire during Process on the audio thread while Update drains on the main
    /// thread. Both sides therefore take the same lock.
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
                // An empty queue returns null, which ends the drain loop in Update.
                if (_msgQueue.Count != 0)
                {
                    return _msgQueue.Dequeue();
                }
            }
            return null;
        }

        public void AddMessage(string receiverName, float value)
        {
            // The message is built outside the lock to keep the locked section short.
            var msg = new Hv_horizons_tortanor_noise_AudioLib.FloatMessage(receiverName, value);
            lock (_msgQueueSync)
            {
                _msgQueue.Enqueue(msg);
            }
        }
    }

    /// <summary>
    /// This handle keeps the queue reachable and turns it into the IntPtr stored as native user
    /// data. The static OnMessageSent uses that pointer to get the queue back.
    /// </summary>
    readonly GCHandle gch;
    readonly IntPtr _context;
    /// <summary>
    /// The delegate is held in a field so it is not collected while native code holds it as the
    /// send hook.
    /// </summary>
    SendHook _sendHook;
    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    public Hv_horizons_tortanor_noise_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
        // The handle has to exist before hv_setUserData stores it.
        gch = GCHandle.Alloc(msgQueue);
        _context = hv_horizons_tortanor_noise_new_with_options(sampleRate, poolKb, queueKb, queueKb);

        // setup hooks
        hv_setPrintHook(_context, OnPrint);
        hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    /// <summary>
    /// This is the only place hv_delete is called, so the native instance lives until the wrapper
    /// is finalized. The handle is freed after the context is deleted, so user data never points at
    /// a freed handle while the context exists.
    /// </summary>
    ~Hv_horizons_tortanor_noise_Context()
    {
        hv_delete(_context);
        GC.KeepAlive(_context);
        GC.KeepAlive(_sendHook);
        gch.Free();
    }

    public void RegisterSendHook()
    {
        // This registers at most once; later calls do nothing.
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
        // An unknown table name gives a null buffer, which leads only to the log line below.
        if (hv_table_getBuffer(_context, tableHash) != IntPtr.Zero)
        {
            // The buffer pointer is fetched again after the resize instead of reused, because the
            // resize may replace the buffer. The copy length equals the new table length.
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
        return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    /// <summary>
    /// MonoPInvokeCallback lets AOT builds call this static method from native code. Because the
    /// callback is static, state is reached through the context pointer.
    /// </summary>
    [MonoPInvokeCallback(typeof(PrintHook))]
    static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
        // The timestamp is in samples and is shown in seconds. At 48 kHz, 24000 samples give 500
        // ms, printed as 0.500.
        float timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000.0f;
        Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [MonoPInvokeCallback(typeof(SendHook))]
    static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
        // Only messages in single-float format are queued; any other message is dropped.
        if (hv_msg_hasFormat(message, "f"))
        {
            // User data holds the handle set in the constructor, so this gets the queue belonging
            // to the context that sent the message.
            var target = (SendMessageQueue) GCHandle.FromIntPtr(
                hv_getUserData(context)).Target;
            target.AddMessage(sendName, hv_msg_getFloat(message, 0));
        }
    }
}
