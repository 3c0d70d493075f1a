using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Owns one native wind generator context and its hooks; the message queue reaches native code only
/// as user data, through a GCHandle.
/// </summary>
internal class Hv_outlier_wind_Context
{
    private const string _dllName = "Hv_outlier_wind_AudioLib";

    private readonly System.Runtime.InteropServices.GCHandle gch;
    private readonly System.IntPtr _context;
    private Hv_outlier_wind_Context.SendHook _sendHook;
    private Hv_outlier_wind_Context.PrintHook _printHook;

    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_outlier_wind_new_with_options")]
    private static extern System.IntPtr hv_outlier_wind_new_with_options(double sampleRate, int poolKb, int inQueueKb, int outQueueKb);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_processInlineInterleaved")]
    private static extern int hv_processInlineInterleaved(System.IntPtr ctx, [System.Runtime.InteropServices.In] float[] inBuffer, [System.Runtime.InteropServices.Out] float[] outBuffer, int numSamples);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_delete")]
    private static extern void hv_delete(System.IntPtr ctx);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_getSampleRate")]
    private static extern double hv_getSampleRate(System.IntPtr ctx);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_getNumInputChannels")]
    private static extern int hv_getNumInputChannels(System.IntPtr ctx);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_getNumOutputChannels")]
    private static extern int hv_getNumOutputChannels(System.IntPtr ctx);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_setSendHook")]
    private static extern void hv_setSendHook(System.IntPtr ctx, Hv_outlier_wind_Context.SendHook sendHook);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_setPrintHook")]
    private static extern void hv_setPrintHook(System.IntPtr ctx, Hv_outlier_wind_Context.PrintHook printHook);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_setUserData")]
    private static extern int hv_setUserData(System.IntPtr ctx, System.IntPtr userData);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_getUserData")]
    private static extern System.IntPtr hv_getUserData(System.IntPtr ctx);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_sendBangToReceiver")]
    private static extern void hv_sendBangToReceiver(System.IntPtr ctx, uint receiverHash);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_sendFloatToReceiver")]
    private static extern void hv_sendFloatToReceiver(System.IntPtr ctx, uint receiverHash, float x);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_msg_getTimestamp")]
    private static extern uint hv_msg_getTimestamp(System.IntPtr message);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_msg_hasFormat")]
    private static extern bool hv_msg_hasFormat(System.IntPtr message, string format);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_msg_getFloat")]
    private static extern float hv_msg_getFloat(System.IntPtr message, int index);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_table_setLength")]
    private static extern bool hv_table_setLength(System.IntPtr ctx, uint tableHash, uint newSampleLength);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_table_getBuffer")]
    private static extern System.IntPtr hv_table_getBuffer(System.IntPtr ctx, uint tableHash);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_samplesToMilliseconds")]
    private static extern float hv_samplesToMilliseconds(System.IntPtr ctx, uint numSamples);
    [System.Runtime.InteropServices.DllImport("Hv_outlier_wind_AudioLib", EntryPoint = "hv_stringToHash")]
    private static extern uint hv_stringToHash(string s);

    public readonly Hv_outlier_wind_Context.SendMessageQueue msgQueue = new Hv_outlier_wind_Context.SendMessageQueue();

    public Hv_outlier_wind_Context(double sampleRate, int poolKb = 10, int queueKb = 2)
    {
      // The handle keeps the queue alive and gives a stable pointer for user data, so
      // OnMessageSent can recover it with FromIntPtr. The finalizer frees it.
      this.gch = System.Runtime.InteropServices.GCHandle.Alloc((object) this.msgQueue);
      // queueKb sizes both the inbound and the outbound message queue.
      this._context = Hv_outlier_wind_Context.hv_outlier_wind_new_with_options(sampleRate, poolKb, queueKb, queueKb);
      Hv_outlier_wind_Context.hv_setPrintHook(this._context, this._printHook = new Hv_outlier_wind_Context.PrintHook(Hv_outlier_wind_Context.OnPrint));
      Hv_outlier_wind_Context.hv_setUserData(this._context, System.Runtime.InteropServices.GCHandle.ToIntPtr(this.gch));
    }

    ~Hv_outlier_wind_Context()
    {
      // The native context is deleted before the handle is freed, so no callback can look up user
      // data after the queue is released.
      Hv_outlier_wind_Context.hv_delete(this._context);
      System.GC.KeepAlive((object) this._context);
      System.GC.KeepAlive((object) this._sendHook);
      this.gch.Free();
    }

    public void RegisterSendHook()
    {
      // Registering twice is a no-op.
      if (this._sendHook != null)
        return;
      // The delegate is kept in a field so it stays reachable while native code holds its function
      // pointer.
      this._sendHook = new Hv_outlier_wind_Context.SendHook(Hv_outlier_wind_Context.OnMessageSent);
      Hv_outlier_wind_Context.hv_setSendHook(this._context, this._sendHook);
    }

    public bool IsSendHookRegistered()
    {
      return this._sendHook != null;
    }

    public double GetSampleRate()
    {
      return Hv_outlier_wind_Context.hv_getSampleRate(this._context);
    }

    public int GetNumInputChannels()
    {
      return Hv_outlier_wind_Context.hv_getNumInputChannels(this._context);
    }

    public int GetNumOutputChannels()
    {
      return Hv_outlier_wind_Context.hv_getNumOutputChannels(this._context);
    }

    public void SendBangToReceiver(uint receiverHash)
    {
      Hv_outlier_wind_Context.hv_sendBangToReceiver(this._context, receiverHash);
    }

    public void SendFloatToReceiver(uint receiverHash, float x)
    {
      Hv_outlier_wind_Context.hv_sendFloatToReceiver(this._context, receiverHash, x);
    }

    public void FillTableWithFloatBuffer(string tableName, float[] buffer)
    {
      uint tableHash = Hv_outlier_wind_Context.hv_stringToHash(tableName);
      IntPtr source = Hv_outlier_wind_Context.hv_table_getBuffer(this._context, tableHash);
      // A missing table is only logged; the buffer is not copied.
      if (!(source != IntPtr.Zero))
        Debug.Log((object) string.Format("Table '{0}' doesn't exist in the patch context.", (object) tableName));
      else {
        // The length becomes buffer.Length, and the pointer is fetched again afterwards, so the
        // copy targets the buffer after the length change.
        Hv_outlier_wind_Context.hv_table_setLength(this._context, tableHash, (uint) buffer.Length);
        System.Runtime.InteropServices.Marshal.Copy(buffer, 0, Hv_outlier_wind_Context.hv_table_getBuffer(this._context, tableHash), buffer.Length);
      }
    }

    public uint StringToHash(string s)
    {
      return Hv_outlier_wind_Context.hv_stringToHash(s);
    }

    public int Process(float[] buffer, int numFrames)
    {
      // The same array is both input and output, so processing happens in place. numFrames counts
      // frames of interleaved data: with 2 channels, 256 frames need 512 floats.
      return Hv_outlier_wind_Context.hv_processInlineInterleaved(this._context, buffer, buffer, numFrames);
    }

    /// <summary>
    /// Static and attributed so AOT builds can marshal it as a native callback.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof (Hv_outlier_wind_Context.PrintHook))]
    private static void OnPrint(IntPtr context, string printName, string str, IntPtr message)
    {
      // The timestamp is in samples. It is converted to milliseconds and then to seconds: 48000
      // samples at 48 kHz is 1000 ms, printed as 1.000.
      float num = Hv_outlier_wind_Context.hv_samplesToMilliseconds(context, Hv_outlier_wind_Context.hv_msg_getTimestamp(message)) / 1000f;
      Debug.Log((object) string.Format("{0} [{1:0.000}]: {2}", (object) printName, (object) num, (object) str));
    }

    [AOT.MonoPInvokeCallback(typeof (Hv_outlier_wind_Context.SendHook))]
    private static void OnMessageSent(IntPtr context, string sendName, uint sendHash, IntPtr message)
    {
      // Only messages with a single float format are queued. Anything else is dropped.
      if (!Hv_outlier_wind_Context.hv_msg_hasFormat(message, "f"))
        return;
      ((Hv_outlier_wind_Context.SendMessageQueue) System.Runtime.InteropServices.GCHandle.FromIntPtr(Hv_outlier_wind_Context.hv_getUserData(context)).Target).AddMessage(sendName, Hv_outlier_wind_Context.hv_msg_getFloat(message, 0));
    }

    private delegate void PrintHook(IntPtr context, string printName, string str, IntPtr message);
    private delegate void SendHook(IntPtr context, string sendName, uint sendHash, IntPtr message);

    /// <summary>
    /// Filled from the send hook while Process runs and drained by game code, so both sides take
    /// the same lock.
    /// </summary>
    public class SendMessageQueue
    {
      private readonly object _msgQueueSync = new object();
      private readonly Queue<Hv_outlier_wind_AudioLib.FloatMessage> _msgQueue = new Queue<Hv_outlier_wind_AudioLib.FloatMessage>();

      public SendMessageQueue()
      {
      }

      public Hv_outlier_wind_AudioLib.FloatMessage GetNextMessage()
      {
        // Returns null when empty instead of waiting.
        lock (this._msgQueueSync)
          return this._msgQueue.Count == 0 ? (Hv_outlier_wind_AudioLib.FloatMessage) null : this._msgQueue.Dequeue();
      }

      public void AddMessage(string receiverName, float value)
      {
        // The message is built outside the lock to keep the locked section short.
        Hv_outlier_wind_AudioLib.FloatMessage floatMessage = new Hv_outlier_wind_AudioLib.FloatMessage(receiverName, value);
        lock (this._msgQueueSync)
          this._msgQueue.Enqueue(floatMessage);
      }
    }
}
