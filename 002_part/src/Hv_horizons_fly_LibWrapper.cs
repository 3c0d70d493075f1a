using UnityEngine;

/// <summary>
/// AudioSource is required because OnAudioFilterRead only runs on a GameObject that has one, and
/// that callback is where the engine renders audio.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Hv_horizons_fly_LibWrapper : MonoBehaviour
{
    /// <summary>
    /// The signature of the handler that Update calls once for each queued float message. Because
    /// Update calls it, the handler runs on the main thread.
    /// </summary>
    public delegate void FloatMessageReceived(FloatMessage message);

    /// <summary>
    /// Update invokes this for every queued message once RegisterSendHook has been called, so
    /// assign it before registering the hook.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    // Float messages are queued up by the context and dispatched on the main thread in Update,
    // so that callbacks may touch the Unity API.
    // This is a small wrapper class to enqueue instances of this message object.
    public class FloatMessage
    {
        public string receiverName;
        public float value;

        /// <summary>
        /// Holds the receiver name and the value exactly as given; nothing is validated here.
        /// </summary>
        public FloatMessage(string name, float x)
        {
            receiverName = name;
            value = x;
        }
    }

    /// <summary>
    /// Messages are queued, and Update dispatches them, only after this call. Until then Update
    /// leaves the queue untouched.
    /// </summary>
    public void RegisterSendHook() {
        _context.RegisterSendHook();
    }

    // immediately dispatch a bang to a named receiver
    public void SendBangToReceiver(uint receiverHash) {
        _context.SendBangToReceiver(receiverHash);
    }

    // immediately dispatch a float to a named receiver
    public void SendFloatToReceiver(uint receiverHash, float x) {
        _context.SendFloatToReceiver(receiverHash, x);
    }

    // this will overwrite the table's entire buffer with individual samples of an audio clip
    // for audio clips with multiple channels, only the first channel will be used
    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip) {
        // Multi-channel clips are still loaded after the warning; the warning does not stop the
        // load.
        if (clip.channels > 1) {
            Debug.LogWarning("Hv_horizons_fly_LibWrapper: Only loading first channel of '" + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        }
        // clip.samples is the clip length in sample frames; GetData reads them interleaved. A clip
        // with 44100 samples gives a table of 44100 floats.
        float[] buffer = new float[clip.samples * clip.channels];
        clip.GetData(buffer, 0);
        for (int i = 1; i < clip.samples; i++) buffer[i] = buffer[i * clip.channels];
        System.Array.Resize(ref buffer, clip.samples);
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    // this will overwrite the table's entire buffer with a float buffer of raw samples values
    public void FillTableWithFloatBuffer(string tableName, float[] buffer) {
        _context.FillTableWithFloatBuffer(tableName, buffer);
    }

    // private members
    private Hv_horizons_fly_Context _context;
    /// <summary>
    /// The context is created in Awake, before Start and before any audio callback, using the
    /// current output sample rate. Changing the order would leave _context null in Start.
    /// </summary>
    private void Awake() {
        _context = new Hv_horizons_fly_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    /// <summary>
    /// Runs on the main thread, so callbacks may use the Unity API even though messages are
    /// produced by the context.
    /// </summary>
    private void Update() {
        // dispatch callbacks on the main thread
        if (_context.IsSendHookRegistered()) {
            FloatMessage msg;
            // Drains the whole queue every frame. The loop ends when GetNextMessage returns null,
            // so one busy frame can dispatch many callbacks.
            while ((msg = _context.msgQueue.GetNextMessage()) != null) {
                FloatReceivedCallback(msg);
            }
        }
    }

    /// <summary>
    /// Called by Unity on the audio thread with interleaved samples.
    /// </summary>
    private void OnAudioFilterRead(float[] buffer, int numChannels) {
        // The frame count is the interleaved length divided by the channel count. For example,
        // 2048 floats in stereo are 1024 frames. The context fills the buffer in place.
        _context.Process(buffer, buffer.Length / numChannels);
    }
};
