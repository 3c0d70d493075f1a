using UnityEngine;

/**
 * This class wraps the Heavy audio context `Hv_outlier_wind_Context` in
 * a MonoBehaviour that can be used from within the Unity environment.
 *
 * Instantiate this class as a component of a `GameObject` containing
 * an `AudioSource` or instantiate it programmatically using
 *
 * var my_Hv_outlier_wind_AudioLib =
 *     gameObject.AddComponent<Hv_outlier_wind_AudioLib>();
 */
[RequireComponent(typeof(AudioSource))]
public class Hv_outlier_wind_AudioLib : MonoBehaviour
{
    /// <summary>
    /// Update calls this without a null check once RegisterSendHook has been called, so set it
    /// first.
    /// </summary>
    public FloatMessageReceived FloatReceivedCallback;

    private Hv_outlier_wind_Context _context;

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
     * Copies the contents of an audio clip into a Heavy table.
     */
    public void FillTableWithMonoAudioClip(string tableName, AudioClip clip)
    {
        if (clip.channels > 1)
        {
            Debug.LogWarning("Hv_outlier_wind_AudioLib: Only loading first channel of '"
                + clip.name + "' into table '" + tableName + "'. Multi-channel files are not supported.");
        }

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

    void Awake()
    {
        // The arguments are a 10 KB pool and 2 KB for each message queue. Creating the context
        // here lets other components use it from their Start.
        _context = new Hv_outlier_wind_Context(AudioSettings.outputSampleRate, 10, 2);
    }

    void Update()
    {
        // Only the send hook fills the queue. Each frame drains it fully, in arrival order.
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

    void OnAudioFilterRead(float[] buffer, int numChannels)
    {
        // This runs on the audio thread and renders in place. The frame count is floats divided by
        // channels, so 2048 stereo floats is 1024 frames.
        _context.Process(buffer, buffer.Length / numChannels);
    }
}
