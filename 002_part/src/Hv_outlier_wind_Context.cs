/*
 * Wraps one native audio context through P/Invoke: the constructor creates it with a sample rate
 * and memory sizes, Process runs interleaved float buffers through it in place, and callers send
 * bangs or floats to receivers identified by hashes. Float messages coming out of the context
 * reach managed code through a static send-hook callback. That callback finds this instance's
 * SendMessageQueue through a GCHandle stored as the context's user data, and queues each message
 * under a lock for GetNextMessage to drain. Print output goes to the Unity log with a timestamp in
 * seconds. No messages are queued until RegisterSendHook has been called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

internal class Hv_outlier_wind_Context
{
    private const string _dllName = "Hv_outlier_wind_AudioLib";

    /// <summary>
    /// Normal GCHandle that keeps msgQueue reachable and turns it into the IntPtr handed to native
    /// code as user data; it is freed only in the finalizer.
    /// </summary>
    private readonly GCHandle gch;
    private readonly IntPtr _context;
    /// <summary>
    /// Hook delegates are held in fields so they stay alive while native code keeps pointers to
    /// them.
    /// </summary>
    private SendHook _sendHook;
    private PrintHook _printHook;

    [DllImport(_dllName)]
    private static extern IntPtr hv_outlier_wind_new_with_options(double sampleRate, int poolKb, int inQueueKb, int outQueueKb);
    [DllImport(_dllName)]
    private static extern int hv_processInlineInterleaved(IntPtr ctx, [In] float[] inBuffer, [Out] float[] outBuffer, int numSamples);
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
    private static extern void hv_sendBangToReceiver(IntPtr ctx, uint receiverHash);
    [DllImport(_dllName)]
    private static extern void hv_sendFloatToReceiver(IntPtr ctx, uint receiverHash, float x);
    [DllImport(_dllName)]
    private static extern uint hv_msg_getTimestamp(IntPtr message);
    [DllImport(_dllName)]
    private static extern bool hv_msg_hasFormat(IntPtr message, string format);
    [DllImport(_dllName)]
    private static extern float hv_msg_getFloat(IntPtr message, int index);
    [DllImport(_dllName)]
    private static extern bool hv_table_setLength(IntPtr ctx, uint tableHash, uint newSampleLength);
    [DllImport(_dllName)]
    private static extern IntPtr hv_table_getBuffer(IntPtr ctx, uint tableHash);
    [DllImport(_dllName)]
    private static extern float hv_samplesToMilliseconds(IntPtr ctx, uint numSamples);
    [DllImport(_dllName)]
    private static extern uint hv_stringToHash(string s);

    public readonly SendMessageQueue msgQueue = new SendMessageQueue();

    public Hv_outlier_wind_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
      // The handle must exist before it can be passed to hv_setUserData below.
      gch = GCHandle.Alloc(msgQueue);
      _context = hv_outlier_wind_new_with_options(sampleRate, poolKb, queueKb, queueKb);
      hv_setPrintHook(_context, _printHook = new PrintHook(OnPrint));
      // The static callbacks cannot see this instance, so this pointer is how OnMessageSent
      // reaches msgQueue.
      hv_setUserData(_context, GCHandle.ToIntPtr(gch));
    }

    ~Hv_outlier_wind_Context()
    {
      // The native context is deleted before the handle its user data points to is freed.
      hv_delete(_context);
      GC.KeepAlive(_context);
      GC.KeepAlive(_sendHook);
      gch.Free();
    }

    public void RegisterSendHook()
    {
      // Repeat calls return early and keep the delegate the native side already holds.
      if (_sendHook != null)
        return;
      _sendHook = new SendHook(OnMessageSent);
      hv_setSendHook(_context, _sendHook);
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
      IntPtr source = hv_table_getBuffer(_context, tableHash);
      // A zero buffer pointer means no table has that name, so nothing is resized or written.
      if (source == IntPtr.Zero)
        Debug.Log(string.Format("Table '{0}' doesn't exist in the patch context.", tableName));
      else {
        // The table is resized to the array length and its pointer is fetched again before
        // copying; a 512-float array gives a 512-sample table and 512 copied floats.
        hv_table_setLength(_context, tableHash, (uint) buffer.Length);
        Marshal.Copy(buffer, 0, hv_table_getBuffer(_context, tableHash), buffer.Length);
      }
    }

    public uint StringToHash(string s)
    {
      return hv_stringToHash(s);
    }

    public int Process(float[] buffer, int numFrames)
    {
      // The same array is passed as input and output, so results overwrite the samples in place;
      // numFrames counts frames, not individual floats.
      return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
    }

    /// <summary>
    /// Callbacks from native code under AOT compilation must be static methods marked with this
    /// attribute.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(PrintHook))]
    private static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
      // Converts the timestamp from samples to milliseconds, then to seconds; for example, 44100
      // samples at 44.1 kHz gives 1000 ms, printed as 1.000.
      float timestamp = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000f;
      Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, timestamp, str));
    }

    [AOT.MonoPInvokeCallback(typeof(SendHook))]
    private static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
      // Messages that do not have format "f" are dropped, and only the float at index 0 is queued.
      if (!hv_msg_hasFormat(message, "f"))
        return;
      ((SendMessageQueue) GCHandle.FromIntPtr(hv_getUserData(context)).Target).AddMessage(sendName, hv_msg_getFloat(message, 0));
    }

    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    public class SendMessageQueue
    {
      private readonly object _msgQueueSync = new object();
      private readonly Queue<Hv_outlier_wind_AudioLib.FloatMessage> _msgQueue = new Queue<Hv_outlier_wind_AudioLib.FloatMessage>();

      /// <summary>
      /// Returns null rather than throwing when the queue is empty.
      /// </summary>
      public Hv_outlier_wind_AudioLib.FloatMessage GetNextMessage()
      {
        lock (_msgQueueSync)
          return _msgQueue.Count == 0 ? null : _msgQueue.Dequeue();
      }

      public void AddMessage(string receiverName, float value)
      {
        // The message is built outside the lock, so the lock covers only the enqueue.
        Hv_outlier_wind_AudioLib.FloatMessage floatMessage = new Hv_outlier_wind_AudioLib.FloatMessage(receiverName, value);
        lock (_msgQueueSync)
          _msgQueue.Enqueue(floatMessage);
      }
    }
}
