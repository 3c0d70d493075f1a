using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Hv_e_repeater_AudioLib : MonoBehaviour {
  public delegate void FloatMessageReceived(FloatMessage message);

  public FloatMessageReceived FloatReceivedCallback;

  public float decay;
  public float filter_bw = 1.0f;
  public float filter_freq = 0.5f;
  public float filter_on;
  public float grid;
  public float mix_insert = 1.0f;
  public float no_triplets;
  public float repeat;
  public float tick_val = 16.0257f;
  public float variation;

  public enum Parameter : uint {
    Decay = 1330233311u,
    Filter_bw = 2413831557u,
    Filter_freq = 141138104u,
    Filter_on = 1191980288u,
    Grid = 2279514204u,
    Mix_insert = 3917794130u,
    No_triplets = 3596497670u,
    Repeat = 2127234203u,
    Tick_val = 1819080696u,
    Variation = 2473468148u
  }

  private Hv_e_repeater_Context _context;

  void Awake() {
    _context = new Hv_e_repeater_Context(AudioSettings.outputSampleRate, 10, 2);
  }

  void Start() {
    _context.SendFloatToReceiver((uint)Parameter.Decay, decay);
    _context.SendFloatToReceiver((uint)Parameter.Filter_bw, filter_bw);
    _context.SendFloatToReceiver((uint)Parameter.Filter_freq, filter_freq);
    _context.SendFloatToReceiver((uint)Parameter.Filter_on, filter_on);
    _context.SendFloatToReceiver((uint)Parameter.Grid, grid);
    _context.SendFloatToReceiver((uint)Parameter.Mix_insert, mix_insert);
    _context.SendFloatToReceiver((uint)Parameter.No_triplets, no_triplets);
    _context.SendFloatToReceiver((uint)Parameter.Repeat, repeat);
    _context.SendFloatToReceiver((uint)Parameter.Tick_val, tick_val);
    _context.SendFloatToReceiver((uint)Parameter.Variation, variation);
  }

  void Update() {
    // Handle next queue message, notifying client if needed.
    if (_context.IsSendHookRegistered()) {
      FloatMessage msg;
      while ((msg = _context.msgQueue.GetNextMessage()) != null) {
        FloatReceivedCallback(msg);
      }
    }
  }


  public bool IsInstantiated() {
    return _context != null;
  }

  public void RegisterSendHook() {
    _context.RegisterSendHook();
  }

  public float GetFloatParameter(Parameter param) {
    switch (param) {
      case Parameter.Decay:
        return decay;
      case Parameter.Filter_bw:
        return filter_bw;
      case Parameter.Filter_freq:
        return filter_freq;
      case Parameter.Filter_on:
        return filter_on;
      case Parameter.Grid:
        return grid;
      case Parameter.Mix_insert:
        return mix_insert;
      case Parameter.No_triplets:
        return no_triplets;
      case Parameter.Repeat:
        return repeat;
      case Parameter.Tick_val:
        return tick_val;
      case Parameter.Variation:
        return variation;
      default:
        return 0;
    }
  }

  public void SetFloatParameter(Parameter param, float x) {
    switch (param) {
      case Parameter.Decay:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        decay = x;
        break;
      case Parameter.Filter_bw:
        x = Mathf.Clamp(x, 0.0f, 10.0f);
        filter_bw = x;
        break;
      case Parameter.Filter_freq:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        filter_freq = x;
        break;
      case Parameter.Filter_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        filter_on = x;
        break;
      case Parameter.Grid:
        x = Mathf.Clamp(x, 0.0f, 15.0f);
        grid = x;
        break;
      case Parameter.Mix_insert:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        mix_insert = x;
        break;
      case Parameter.No_triplets:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        no_triplets = x;
        break;
      case Parameter.Repeat:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        repeat = x;
        break;
      case Parameter.Tick_val:
        x = Mathf.Clamp(x, 0.0f, 500.0f);
        tick_val = x;
        break;
      case Parameter.Variation:
        x = Mathf.Clamp(x, 0.0f, 10.0f);
        variation = x;
        break;
      default:
        return;
    }

    // Send the value to the context.
    if (IsInstantiated()) {
      _context.SendFloatToReceiver((uint) param, x);
    }
  }

  public void FillTableWithMonoAudioClip(string tableName, AudioClip clip) {
    // Since it's not easily possible to see what the plugin was exported with, avoid loading multi-channel AudioClips.
    if (clip.channels > 1) {
      Debug.LogWarning("Hv_e_repeater_AudioLib: Only loading first channel of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
    }

    float[] floatBuffer = new float[clip.samples * clip.channels];
    clip.GetData(floatBuffer, 0);
    for (int i = 1; i < clip.samples; i++) floatBuffer[i] = floatBuffer[i * clip.channels];
    System.Array.Resize(ref floatBuffer, clip.samples);

    _context.FillTableWithFloatBuffer(tableName, floatBuffer);
  }

  public void FillTableWithFloatBuffer(string tableName, float[] buffer) {
    _context.FillTableWithFloatBuffer(tableName, buffer);
  }

  public class FloatMessage {
    public string receiverName;
    public float value;

    public FloatMessage(string name, float x) {
      receiverName = name;
      value = x;
    }
  }

  void OnAudioFilterRead(float[] buffer, int numChannels) {
    _context.Process(buffer, buffer.Length / numChannels);
  }
}

/// Low Level Plugin Interface
internal class Hv_e_repeater_Context {
  private delegate void PrintHook(System.IntPtr context, string printName, string str, System.IntPtr message);

  private delegate void SendHook(System.IntPtr context, string sendName, uint sendHash, System.IntPtr message);

#if UNITY_IPHONE
  private const string _dllName = "__Internal";
#else
  private const string _dllName = "Hv_e_repeater_AudioLib";
#endif

  [DllImport(_dllName, EntryPoint = "hv_e_repeater_new_with_options")]
  private static extern System.IntPtr hv_e_repeater_new_with_options(double sampleRate, int poolKb, int queueKb);

  [DllImport(_dllName, EntryPoint = "hv_processInlineInterleaved")]
  private static extern int
      hv_processInlineInterleaved(System.IntPtr ctx, [In] float[] inBuffer, [Out] float[] outBuffer, int numSamples);

  [DllImport(_dllName, EntryPoint = "hv_delete")]
  private static extern void hv_delete(System.IntPtr ctx);

  [DllImport(_dllName, EntryPoint = "hv_getSampleRate")]
  private static extern double hv_getSampleRate(System.IntPtr ctx);

  [DllImport(_dllName, EntryPoint = "hv_getNumInputChannels")]
  private static extern int hv_getNumInputChannels(System.IntPtr ctx);

  [DllImport(_dllName, EntryPoint = "hv_getNumOutputChannels")]
  private static extern int hv_getNumOutputChannels(System.IntPtr ctx);

  [DllImport(_dllName, EntryPoint = "hv_setSendHook")]
  private static extern void hv_setSendHook(System.IntPtr ctx, SendHook sendHook);

  [DllImport(_dllName, EntryPoint = "hv_setPrintHook")]
  private static extern void hv_setPrintHook(System.IntPtr ctx, PrintHook printHook);

  [DllImport(_dllName, EntryPoint = "hv_setUserData")]
  private static extern int hv_setUserData(System.IntPtr ctx, System.IntPtr userData);

  [DllImport(_dllName, EntryPoint = "hv_getUserData")]
  private static extern System.IntPtr hv_getUserData(System.IntPtr ctx);

  [DllImport(_dllName, EntryPoint = "hv_sendBangToReceiver")]
  private static extern void hv_sendBangToReceiver(System.IntPtr ctx, uint receiverHash);

  [DllImport(_dllName, EntryPoint = "hv_sendFloatToReceiver")]
  private static extern void hv_sendFloatToReceiver(System.IntPtr ctx, uint receiverHash, float x);

  [DllImport(_dllName, EntryPoint = "hv_msg_getTimestamp")]
  private static extern uint hv_msg_getTimestamp(System.IntPtr message);

  [DllImport(_dllName, EntryPoint = "hv_msg_hasFormat")]
  private static extern bool hv_msg_hasFormat(System.IntPtr message, string format);

  [DllImport(_dllName, EntryPoint = "hv_msg_getFloat")]
  private static extern float hv_msg_getFloat(System.IntPtr message, int index);

  [DllImport(_dllName, EntryPoint = "hv_table_setLength")]
  private static extern bool hv_table_setLength(System.IntPtr ctx, uint tableHash, uint newSampleLength);

  [DllImport(_dllName, EntryPoint = "hv_table_getBuffer")]
  private static extern System.IntPtr hv_table_getBuffer(System.IntPtr ctx, uint tableHash);

  [DllImport(_dllName, EntryPoint = "hv_samplesToMilliseconds")]
  private static extern float hv_samplesToMilliseconds(System.IntPtr ctx, uint numSamples);

  [DllImport(_dllName, EntryPoint = "hv_stringToHash")]
  private static extern uint hv_stringToHash(string s);

  private readonly GCHandle gch;
  private readonly System.IntPtr _context;
  private SendHook _sendHook;
  private PrintHook _printHook;

  public readonly SendMessageQueue msgQueue = new SendMessageQueue();

  public Hv_e_repeater_Context(double sampleRate, int poolKb = 10, int queueKb = 2) {
    gch = GCHandle.Alloc(msgQueue);
    _context = hv_e_repeater_new_with_options(sampleRate, poolKb, queueKb);

    hv_setPrintHook(_context, _printHook = new PrintHook(OnPrint));
    hv_setUserData(_context, GCHandle.ToIntPtr(gch));
  }

  ~Hv_e_repeater_Context() {
    hv_delete(_context);

    System.GC.KeepAlive(_context);
    System.GC.KeepAlive(_sendHook);
    gch.Free();
  }

  public void RegisterSendHook() {
    if (_sendHook == null) {
      _sendHook = OnMessageSent;
      hv_setSendHook(_context, _sendHook);
    }
  }

  public bool IsSendHookRegistered() {
    return _sendHook != null;
  }

  public double GetSampleRate() {
    return hv_getSampleRate(_context);
  }

  public int GetNumInputChannels() {
    return hv_getNumInputChannels(_context);
  }

  public int GetNumOutputChannels() {
    return hv_getNumOutputChannels(_context);
  }

  [MonoPInvokeCallback(typeof(PrintHook))]
  private static void OnPrint(System.IntPtr context, string printName, string str, System.IntPtr message) {
    float print_time = hv_samplesToMilliseconds(context, hv_msg_getTimestamp(message)) / 1000.0f;
    Debug.Log(string.Format("{0} [{1:0.000}]: {2}", printName, print_time, str));
  }

  [MonoPInvokeCallback(typeof(SendHook))]
  private static void OnMessageSent(System.IntPtr context, string sendName, uint sendHash, System.IntPtr message) {
    if (hv_msg_hasFormat(message, "f")) {
      var msgQueueTarget = (SendMessageQueue) GCHandle.FromIntPtr(hv_getUserData(context)).Target;
      msgQueueTarget.AddMessage(sendName, hv_msg_getFloat(message, 0));
    }
  }

  public void SendBangToReceiver(uint receiverHash) {
    hv_sendBangToReceiver(_context, receiverHash);
  }

  public void SendFloatToReceiver(uint receiverHash, float x) {
    hv_sendFloatToReceiver(_context, receiverHash, x);
  }

  public void FillTableWithFloatBuffer(string tableName, float[] buffer) {
    var tableHash = hv_stringToHash(tableName);
    if (hv_table_getBuffer(_context, tableHash) != System.IntPtr.Zero) {
      hv_table_setLength(_context, tableHash, (uint) buffer.Length);
      Marshal.Copy(buffer, 0, hv_table_getBuffer(_context, tableHash), buffer.Length);
    } else {
      Debug.Log(string.Format("Table '{0}' doesn't exist in the patch context.", tableName));
    }
  }

  public uint StringToHash(string s) {
    return hv_stringToHash(s);
  }

  public int Process(float[] buffer, int numFrames) {
    return hv_processInlineInterleaved(_context, buffer, buffer, numFrames);
  }

  public class SendMessageQueue {
    private readonly object _msgQueueSync = new object();
    private readonly Queue<Hv_e_repeater_AudioLib.FloatMessage> _msgQueue = new Queue<Hv_e_repeater_AudioLib.FloatMessage>();

    public Hv_e_repeater_AudioLib.FloatMessage GetNextMessage() {
      lock (_msgQueueSync) {
        return _msgQueue.Count == 0 ? null : _msgQueue.Dequeue();
      }
    }

    public void AddMessage(string receiverName, float value) {
      Hv_e_repeater_AudioLib.FloatMessage msg = new Hv_e_repeater_AudioLib.FloatMessage(receiverName, value);
      lock (_msgQueueSync) {
        _msgQueue.Enqueue(msg);
      }
    }
  }
}
