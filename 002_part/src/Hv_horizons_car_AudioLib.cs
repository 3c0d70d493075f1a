using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Hv_horizons_car_AudioLib : MonoBehaviour {
  public delegate void FloatMessageReceived(FloatMessage message);

  public FloatMessageReceived FloatReceivedCallback;

  public float bass_solo_synth_on;
  public float build_on;
  public float delay_on;
  public float drum_break_on;
  public float glitcher_on;
  public float glitcher_roll_sensitivity = 9.0f;
  public float go_to_state = -1.0f;
  public float organ_filter_on;
  public float pitch;
  public float reset;
  public float roll;
  public float solo_synth_on;
  public float start;
  public float test_noise;
  public float test_notes;
  public float isDrumSyncSource;
  public float drumFreeWeightOffset;
  public float tick;

  public enum Parameter : uint {
    Bass_solo_synth_on = 3001828391u,
    Build_on = 1646406825u,
    Delay_on = 2965985760u,
    Drum_break_on = 368318693u,
    Glitcher_on = 367992821u,
    Glitcher_roll_sensitivity = 1408589885u,
    Go_to_state = 473756432u,
    Organ_filter_on = 4214594535u,
    Pitch = 2334214365u,
    Reset = 2635376146u,
    Roll = 3631780421u,
    Solo_synth_on = 2257133707u,
    Start = 1878359220u,
    Test_noise = 2712754016u,
    Test_notes = 2660371073u,
    IsDrumSyncSource = 1927490287u,
    DrumFreeWeightOffset = 2212611556u,
    Tick = 1532375204u
  }

  private Hv_horizons_car_Context _context;

  void Awake() {
    _context = new Hv_horizons_car_Context(AudioSettings.outputSampleRate, 100, 2);
  }

  void Start() {
    _context.SendFloatToReceiver((uint)Parameter.Bass_solo_synth_on, bass_solo_synth_on);
    _context.SendFloatToReceiver((uint)Parameter.Build_on, build_on);
    _context.SendFloatToReceiver((uint)Parameter.Delay_on, delay_on);
    _context.SendFloatToReceiver((uint)Parameter.Drum_break_on, drum_break_on);
    _context.SendFloatToReceiver((uint)Parameter.Glitcher_on, glitcher_on);
    _context.SendFloatToReceiver((uint)Parameter.Glitcher_roll_sensitivity, glitcher_roll_sensitivity);
    _context.SendFloatToReceiver((uint)Parameter.Go_to_state, go_to_state);
    _context.SendFloatToReceiver((uint)Parameter.Organ_filter_on, organ_filter_on);
    _context.SendFloatToReceiver((uint)Parameter.Pitch, pitch);
    _context.SendFloatToReceiver((uint)Parameter.Reset, reset);
    _context.SendFloatToReceiver((uint)Parameter.Roll, roll);
    _context.SendFloatToReceiver((uint)Parameter.Solo_synth_on, solo_synth_on);
    _context.SendFloatToReceiver((uint)Parameter.Start, start);
    _context.SendFloatToReceiver((uint)Parameter.Test_noise, test_noise);
    _context.SendFloatToReceiver((uint)Parameter.Test_notes, test_notes);
    _context.SendFloatToReceiver((uint)Parameter.IsDrumSyncSource, isDrumSyncSource);
    _context.SendFloatToReceiver((uint)Parameter.DrumFreeWeightOffset, drumFreeWeightOffset);
    _context.SendFloatToReceiver((uint)Parameter.Tick, tick);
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
      case Parameter.Bass_solo_synth_on:
        return bass_solo_synth_on;
      case Parameter.Build_on:
        return build_on;
      case Parameter.Delay_on:
        return delay_on;
      case Parameter.Drum_break_on:
        return drum_break_on;
      case Parameter.Glitcher_on:
        return glitcher_on;
      case Parameter.Glitcher_roll_sensitivity:
        return glitcher_roll_sensitivity;
      case Parameter.Go_to_state:
        return go_to_state;
      case Parameter.Organ_filter_on:
        return organ_filter_on;
      case Parameter.Pitch:
        return pitch;
      case Parameter.Reset:
        return reset;
      case Parameter.Roll:
        return roll;
      case Parameter.Solo_synth_on:
        return solo_synth_on;
      case Parameter.Start:
        return start;
      case Parameter.Test_noise:
        return test_noise;
      case Parameter.Test_notes:
        return test_notes;
      case Parameter.IsDrumSyncSource:
        return isDrumSyncSource;
      case Parameter.DrumFreeWeightOffset:
        return drumFreeWeightOffset;
      case Parameter.Tick:
        return tick;
      default:
        return 0;
    }
  }

  public void SetFloatParameter(Parameter param, float x) {
    switch (param) {
      case Parameter.Bass_solo_synth_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        bass_solo_synth_on = x;
        break;
      case Parameter.Build_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        build_on = x;
        break;
      case Parameter.Delay_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        delay_on = x;
        break;
      case Parameter.Drum_break_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        drum_break_on = x;
        break;
      case Parameter.Glitcher_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        glitcher_on = x;
        break;
      case Parameter.Glitcher_roll_sensitivity:
        x = Mathf.Clamp(x, 7.0f, 13.0f);
        glitcher_roll_sensitivity = x;
        break;
      case Parameter.Go_to_state:
        x = Mathf.Clamp(x, -1.0f, 6.0f);
        go_to_state = x;
        break;
      case Parameter.Organ_filter_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        organ_filter_on = x;
        break;
      case Parameter.Pitch:
        x = Mathf.Clamp(x, -1.0f, 1.0f);
        pitch = x;
        break;
      case Parameter.Reset:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        reset = x;
        break;
      case Parameter.Roll:
        x = Mathf.Clamp(x, -1.0f, 1.0f);
        roll = x;
        break;
      case Parameter.Solo_synth_on:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        solo_synth_on = x;
        break;
      case Parameter.Start:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        start = x;
        break;
      case Parameter.Test_noise:
        x = Mathf.Clamp(x, 0.0f, 0.01f);
        test_noise = x;
        break;
      case Parameter.Test_notes:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        test_notes = x;
        break;
      case Parameter.IsDrumSyncSource:
        x = Mathf.Clamp(x, -1.0f, 1.0f);
        isDrumSyncSource = x;
        break;
      case Parameter.DrumFreeWeightOffset:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        drumFreeWeightOffset = x;
        break;
      case Parameter.Tick:
        x = Mathf.Clamp(x, 0.0f, 1.0f);
        tick = x;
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
      Debug.LogWarning("Hv_horizons_car_AudioLib: Only loading first channel of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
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
internal class Hv_horizons_car_Context {
  private delegate void PrintHook(System.IntPtr context, string printName, string str, System.IntPtr message);

  private delegate void SendHook(System.IntPtr context, string sendName, uint sendHash, System.IntPtr message);

#if UNITY_IPHONE
  private const string _dllName = "__Internal";
#else
  private const string _dllName = "Hv_horizons_car_AudioLib";
#endif

  [DllImport(_dllName, EntryPoint = "hv_horizons_car_new_with_options")]
  private static extern System.IntPtr hv_horizons_car_new_with_options(double sampleRate, int poolKb, int queueKb);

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

  public Hv_horizons_car_Context(double sampleRate, int poolKb = 10, int queueKb = 2) {
    gch = GCHandle.Alloc(msgQueue);
    _context = hv_horizons_car_new_with_options(sampleRate, poolKb, queueKb);

    hv_setPrintHook(_context, _printHook = new PrintHook(OnPrint));
    hv_setUserData(_context, GCHandle.ToIntPtr(gch));
  }

  ~Hv_horizons_car_Context() {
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
    private readonly Queue<Hv_horizons_car_AudioLib.FloatMessage> _msgQueue = new Queue<Hv_horizons_car_AudioLib.FloatMessage>();

    public Hv_horizons_car_AudioLib.FloatMessage GetNextMessage() {
      lock (_msgQueueSync) {
        return _msgQueue.Count == 0 ? null : _msgQueue.Dequeue();
      }
    }

    public void AddMessage(string receiverName, float value) {
      Hv_horizons_car_AudioLib.FloatMessage msg = new Hv_horizons_car_AudioLib.FloatMessage(receiverName, value);
      lock (_msgQueueSync) {
        _msgQueue.Enqueue(msg);
      }
    }
  }
}
