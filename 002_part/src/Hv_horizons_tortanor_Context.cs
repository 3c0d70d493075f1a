/*
 * Wraps a native Heavy patch library through P/Invoke for the AudioLib component. The constructor
 * creates the native context, installs the print hook and stores a GCHandle to msgQueue as the
 * context's user data. The static callbacks receive only the native context pointer, so
 * OnMessageSent recovers the queue from that user data. RegisterSendHook must be called before any
 * float messages are queued, and the component drains msgQueue on the main thread. Process runs
 * the patch in place on an interleaved buffer, and the finalizer deletes the native context and
 * frees the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

/**
 * Low-level interface with the Heavy context's C API.
 * You should prefer to use `Hv_horizons_tortanor_AudioLib`.
 */
class Hv_horizons_tortanor_Context
{
    /// <summary>
    /// Every DllImport below resolves against this library name, so it has to match the native
    /// plugin's name.
    /// </summary>
    const string _dllName = "Hv_horizons_tortanor_AudioLib";

    // Internal Delegates

    delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);

    delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    // Internal Classes

    /**
     * A thread-safe queue for sent messages.
     */
    public class SendMessageQueue
    {
        /**
         * Responsible for locking the queue and dequeuing the
         * next message (if any).
         */
        public Hv_horizons_tortanor_AudioLib.FloatMessage GetNextMessage()
        {
            // The same lock object guards AddMessage, which runs on whatever thread the native
            // send hook fires from, so enqueue and dequeue never interleave.
            lock (_msgQueueSync) {
                // Returning null when the queue is empty is what ends the drain loop in the
                // component's Update.
                return _msgQueue.Count != 0 ? _msgQueue.Dequeue() : null;
            }
        }

        // For use on non-main thread
        /**
         * Responsible for locking the queue and enqueuing a
         * message.
         */
        public void AddMessage(string receiverName, float value)
        {
            // The message object is built before taking the lock, so only the Enqueue itself runs
            // inside the locked section.
            var message = new Hv_horizons_tortanor_AudioLib.FloatMessage(receiverName, value);

            lock (_msgQueueSync) {
                _msgQueue.Enqueue(message);
            }
        }

        readonly object _msgQueueSync = new object();

        readonly Queue<Hv_horizons_tortanor_AudioLib.FloatMessage> _msgQueue = new
            Queue<Hv_horizons_tortanor_AudioLib.FloatMessage>();
    }

    // Wrapped C API

    [DllImport(_dllName)]

    static extern IntPtr hv_horizons_tortanor_new_with_options(double sampleRate, int poolKb, int inQueueKb,
        int outQueueKb);

    // int hv_processInline(HvContext *, float *, float *, int, int)
    [DllImport(_dllName)]

    static extern int hv_processInlineInterleaved(IntPtr ctx, [In] float[] inBuffer,
        [Out] float[] outBuffer,
        int numSamples);

    [DllImport(_dllName)]

    static extern void hv_delete(IntPtr ctx);

    [DllImport(_dllName)]

    static extern double hv_getSampleRate(IntPtr ctx);

    [DllImport(_dllName)]

    static extern int hv_getNumInputChannels(IntPtr ctx);

    [DllImport(_dllName)]

    static extern int hv_getNumOutputChannels(IntPtr ctx);

    [DllImport(_dllName)]

    static extern void hv_setSendHook(IntPtr ctx, SendHook sendHook);

    [DllImport(_dllName)]

    static extern void hv_setPrintHook(IntPtr ctx, PrintHook printHook);

    [DllImport(_dllName)]

    static extern int hv_setUserData(IntPtr ctx, IntPtr userData);

    [DllImport(_dllName)]

    static extern IntPtr hv_getUserData(IntPtr ctx);

    [DllImport(_dllName)]

    static extern void hv_sendBangToReceiver(IntPtr ctx, uint receiverHash);

    [DllImport(_dllName)]

    static extern void hv_sendFloatToReceiver(IntPtr ctx, uint receiverHash, float x);

    [DllImport(_dllName)]

    static extern uint hv_msg_getTimestamp(IntPtr message);

    // bool msg_hasFormat(HvMessage *, const char *)
    [DllImport(_dllName)]

    static extern bool hv_msg_hasFormat(IntPtr message, string format);

    [DllImport(_dllName)]

    static extern float hv_msg_getFloat(IntPtr message, int index);

    [DllImport(_dllName)]

    static extern bool hv_table_setLength(IntPtr ctx, uint tableHash, uint newSampleLength);

    [DllImport(_dllName)]

    static extern IntPtr hv_table_getBuffer(IntPtr ctx, uint tableHash);

    [DllImport(_dllName)]

    static extern float hv_samplesToMilliseconds(IntPtr ctx, uint numSamples);

    [DllImport(_dllName)]

    static extern uint hv_stringToHash(string s);

    // Public Members

    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    // Constructors

    /**
     * Heavy context constructor.
     */
    public Hv_horizons_tortanor_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
        // Bridge managed and unmanaged code through a GCHandle
        gch = GCHandle.Alloc(msgQueue);
        // The input and output queues both get queueKb; the component calls this with a pool of
        // 100 and a queue size of 2.
        _context = hv_horizons_tortanor_new_with_options(sampleRate, poolKb, queueKb, queueKb);
        // Storing the delegate in _printHook keeps it referenced by this object while the native
        // side holds a pointer to it.
        hv_setPrintHook(_context, _printHook = OnPrint);
        // The native side hands this user data back to the static callbacks, which is their only
        // route to msgQueue.
        hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    ~Hv_horizons_tortanor_Context()
    {
        // The native context is deleted before gch.Free, so the user-data handle is released only
        // after the context that holds it is gone.
        hv_delete(_context);
        GC.KeepAlive(_context);
        GC.KeepAlive(_sendHook);
        gch.Free();
    }

    public void RegisterSendHook()
    {
        // Repeated calls keep the first delegate and do not register a second hook.
        if (_sendHook == null)
        {
            _sendHook = OnMessageSent;
            hv_setSendHook(_context, _sendHook);
        }
    }

    public bool IsSendHookRegistered()
    {
        return (_sendHook != null);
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
        uint hash = hv_stringToHash(tableName);
        // A zero buffer pointer is taken to mean that the patch has no table with this name, so
        // nothing is resized in that case.
        if (hv_table_getBuffer(_context, hash) != IntPtr.Zero)
        {
            // The length is set to the array length first, and the buffer pointer is fetched again
            // after the resize instead of reusing the one from the check.
            hv_table_setLength(_context, hash, (uint)(buffer.Length));
            Marshal.Copy(buffer, 0, hv_table_getBuffer(_context, hash), buffer.Length);
        }
        else
        {
            Debug.Log(string.Format("Table '{0}' doesn't exist in the patch context.", tableName));
        }
    }

    /**
     * Helper function.
     * Returns the hash of a string. The string is equivalent to what
     * would be passed into the `[send <name>`, `[receive <name>` and
     * `[table <name>` Pd objects and should always return the same
     * hash.
     */
    public uint StringToHash(string s)
    {
        return hv_stringToHash(s);
    }

    /**
     * The process callback.
     */
    public int Process(float[] buffer, int numFrames)
    {
        // Passing the same array as input and output makes the patch overwrite the samples in
        // place; numFrames counts frames per channel, not floats.
        return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    // Internal Functions

    /**
     * The function invoked by Pd's `[print <name>(` object.
     */
    [MonoPInvokeCallback(typeof(PrintHook))]
    static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
        // The timestamp arrives in samples, is converted to milliseconds and is then divided by
        // 1000, so a stamp worth 1500 ms prints as 1.500.
        var timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000f;
        Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [MonoPInvokeCallback(typeof(SendHook))]
    static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
        // Only messages that match the single-float format "f" are queued; any other message sent
        // by the patch is dropped here.
        if (hv_msg_hasFormat(message, "f"))
        {
            // This is the handle stored by the constructor, and its Target is the msgQueue
            // instance of the owning context.
            var handle = GCHandle.FromIntPtr(hv_getUserData(context));
            var queue = (SendMessageQueue)handle.Target;
            queue.AddMessage(sendName, hv_msg_getFloat(message, 0));
        }
    }

    // Internal Members

    readonly GCHandle gch;

    readonly IntPtr _context;

    SendHook _sendHook;
    PrintHook _printHook;
}
