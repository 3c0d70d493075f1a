/*
 * Binds a compiled Heavy patch in a native library to C#. The constructor creates the native
 * context, routes the patch's print output to the Unity console, and stores a GCHandle to msgQueue
 * as the context's user data. Process renders the patch in place over an interleaved buffer, the
 * Send methods push values into receivers by hash, and FillTableWithFloatBuffer resizes and
 * overwrites a table. After RegisterSendHook, each single-float message the patch sends is queued
 * under a lock for another thread to take with GetNextMessage. The finalizer deletes the native
 * context and frees the handle.
 */
using System.Collections.Generic;
using UnityEngine;
using AOT;
using System;
using System.Runtime.InteropServices;

/**
 * This class wraps the Heavy context in a C# interface.
 */
class Hv_outlier_main_Context
{
    /// <summary>
    /// Every DllImport in this class resolves against this library name.
    /// </summary>
    private const string _dllName = @"Hv_outlier_main_AudioLib";

    // declarations of the delegate functions for the hooks
    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    /// <summary>
    /// Delegate signatures for the native callbacks; the message arrives as an opaque pointer that
    /// only the hv_msg_* calls read.
    /// </summary>
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    /// <summary>
    /// Pool and queue sizes are in kilobytes; the constructor passes its single queueKb for both
    /// the input and output queue.
    /// </summary>
    [DllImport(_dllName)]
    private static extern IntPtr hv_outlier_main_new_with_options(
        double sampleRate, int poolKb,
        int inQueueKb, int outQueueKb);

    /// <summary>
    /// One managed array serves as input and output, and the [In]/[Out] marshalling copies the
    /// rendered samples back into it.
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
    /// Hands float messages from the thread that runs the patch to the thread that reads them; each
    /// enqueue and dequeue takes the same lock.
    /// </summary>
    public class SendMessageQueue
    {
        readonly object _msgQueueSync = new object();
        readonly Queue<Hv_outlier_main_AudioLib.FloatMessage>
            _msgQueue = new Queue<Hv_outlier_main_AudioLib.FloatMessage>();

        /// <summary>
        /// Returns null once the queue is empty, so a reader loops until null to take every pending
        /// message.
        /// </summary>
        public Hv_outlier_main_AudioLib.FloatMessage GetNextMessage()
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
            // The message is built before the lock is taken, so the lock covers only the enqueue.
            var msg = new Hv_outlier_main_AudioLib.FloatMessage(receiverName, value);
            lock (_msgQueueSync)
            {
                _msgQueue.Enqueue(msg);
            }
        }
    }

    /// <summary>
    /// Keeps msgQueue reachable and yields the IntPtr stored as user data, which OnMessageSent
    /// turns back into the queue.
    /// </summary>
    readonly GCHandle gch;
    readonly IntPtr _context;
    /// <summary>
    /// The delegate fields keep the callbacks alive while native code holds their function
    /// pointers; _sendHook stays null until RegisterSendHook and doubles as the registered flag.
    /// </summary>
    SendHook _sendHook;
    PrintHook _printHook;
    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    public Hv_outlier_main_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
        gch = GCHandle.Alloc(msgQueue);
        _context = hv_outlier_main_new_with_options(sampleRate, poolKb, queueKb, queueKb);

        // setup hooks
        hv_setPrintHook(_context, _printHook = OnPrint);
        // The user data has to be in place before any message reaches OnMessageSent, which reads
        // it on every call.
        hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    ~Hv_outlier_main_Context()
    {
        hv_delete(_context);
        GC.KeepAlive(_context);
        GC.KeepAlive(_sendHook);
        gch.Free();
    }

    /// <summary>
    /// Repeated calls do nothing after the first, so the hook is installed once.
    /// </summary>
    public void RegisterSendHook()
    {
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
        // A null buffer pointer marks a table name the patch does not define; then nothing is
        // written and only a log line results.
        if (hv_table_getBuffer(_context, tableHash) != IntPtr.Zero)
        {
            hv_table_setLength(_context, tableHash, (uint)buffer.Length);
            // The buffer pointer is looked up again after setLength, so the copy lands in the
            // resized table, one float per table sample.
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

    /// <summary>
    /// numFrames counts samples per channel: 2048 interleaved stereo floats give 1024 frames.
    /// </summary>
    public int Process(float[] buffer, int numFrames)
    {
        return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    /// <summary>
    /// Static and marked MonoPInvokeCallback so ahead-of-time compiled builds can call it from
    /// native code.
    /// </summary>
    [MonoPInvokeCallback(typeof(PrintHook))]
    static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
        // The timestamp arrives in samples and is turned into milliseconds, then seconds; 1500 ms
        // prints as 1.500.
        float timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000.0f;
        Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [MonoPInvokeCallback(typeof(SendHook))]
    static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
        // Only messages in the single-float format "f" are queued; other formats are dropped here.
        if (hv_msg_hasFormat(message, "f"))
        {
            var target = (SendMessageQueue) GCHandle.FromIntPtr(
                hv_getUserData(context)).Target;
            target.AddMessage(sendName, hv_msg_getFloat(message, 0));
        }
    }
}
