/*
 * Copies audio clips into the tables of two Heavy patch wrappers, one clip at a time, and forwards
 * the float messages those patches send back as receiver-name and value dispatches. Start
 * registers both hooks, queues every swells clip and then every main clip, and starts the chain.
 * loadNextSample and extractSampleDataToHeavy call each other until the queue is empty, so the
 * whole queue is handled inside Start. Once it is empty, the loading flags are set, every listed
 * AudioSource starts playing and OnAudioLoaded fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeavyBonoboInterface : HeavyInterface
{

    private ResourceRequest currentRequest;
    private bool waitingForRequest = false;

    public Hv_outlier_main_AudioLib heavyMainWrapper;
    public Hv_outlier_swells_AudioLib heavySwellsWrapper;

    public float[] audioBuffer;
    public List<float[]> channelBufferList;

    int sampleListStartLength;
    public bool waitingForClipLoad = false;

    /// <summary>
    /// Read from index 0 onward, so tables are filled in the order Start adds clips: swells first,
    /// then main.
    /// </summary>
    private List<SampleToLoad> samplesToLoad = new List<SampleToLoad>();
    private List<AudioClip> currentSampleList = new List<AudioClip>();

    public bool sendToHeavyComplete = false;

    public List<AudioSource> audioSources;

    public List<AudioClip> mainSampleList;
    public List<AudioClip> swellsSampleList;

    class SampleToLoad
    {
        public AudioClip clip;
        /// <summary>
        /// Typed as MonoBehaviour so either wrapper fits; extractSampleDataToHeavy compares it by
        /// reference to choose the wrapper to fill.
        /// </summary>
        public MonoBehaviour heavyWrapper;

        public SampleToLoad(AudioClip c, MonoBehaviour h)
        {
            clip = c;
            heavyWrapper = h;
        }
    }
    // Use this for initialization
    void Start()
    {
        heavySwellsWrapper.RegisterSendHook();
        heavySwellsWrapper.FloatReceivedCallback += onHeavySwellsFloatMessage;

        heavyMainWrapper.RegisterSendHook();
        heavyMainWrapper.FloatReceivedCallback += onHeavyMainFloatMessage;

        foreach (AudioClip sample in swellsSampleList)
        {
            samplesToLoad.Add(new SampleToLoad(sample, heavySwellsWrapper));
        }
        foreach (AudioClip sample in mainSampleList)
        {
            samplesToLoad.Add(new SampleToLoad(sample, heavyMainWrapper));
        }
        loadNextSample(samplesToLoad);
        
        Debug.Log("HEAVY SAMPLE RATE : " + AudioSettings.outputSampleRate);
        
    }
    void loadNextSample(List<SampleToLoad> sampleList)
    {

        if (sampleList.Count > 0)
        {
            SampleToLoad sample = sampleList[0];
            sampleList.RemoveAt(0);
            string clipName = sample.clip ? sample.clip.name : "";

            // A missing clip is logged and skipped by going straight on to the next entry.
            if (!sample.clip)
            {
                Debug.LogError("Error loading " + clipName +" - not found");
                loadNextSample(sampleList);
            } else
            {
                // Loads the clip's audio data before GetData reads it.
                sample.clip.LoadAudioData();
                    extractSampleDataToHeavy(sample);
            }
           
        }
        else
        {
            // Also reached when both sample lists start empty, so playback and OnAudioLoaded still
            // happen.
            isLoading = false;
            
            currentRequest = null;
            waitingForRequest = false;
            loadComplete = true;

            foreach (AudioSource audioSource in audioSources)
            {

                audioSource.Play();
            }
            OnAudioLoaded.Dispatch();

        }
    }
    void extractSampleDataToHeavy(SampleToLoad sample)
    {
        // Holds interleaved frames, so a stereo clip with 44100 samples gives 88200 floats; the
        // clip name becomes the table name.
        audioBuffer = new float[sample.clip.samples * sample.clip.channels];
        sample.clip.GetData(audioBuffer, 0);
        // A zero-length clip is only logged and no table is filled, but the chain still moves on.
        if (sample.clip.samples > 0)
        {
            if (sample.heavyWrapper == heavySwellsWrapper)
            {
                heavySwellsWrapper.FillTableWithFloatBuffer(sample.clip.name, audioBuffer);
            }
            else if (sample.heavyWrapper == heavyMainWrapper)
            {
                heavyMainWrapper.FillTableWithFloatBuffer(sample.clip.name, audioBuffer);
            }
        } else
        {
            Debug.Log("Just tried calling FillTableWithFloatBuffer with " + sample.clip.samples + " samples for " + sample.clip.name);
        }

        // Continues with the shared queue field, which is the same list Start passed in.
        loadNextSample(samplesToLoad);

    }

    void onHeavySwellsFloatMessage(Hv_outlier_swells_AudioLib.FloatMessage message)
    {

        OnMessageReceived.Dispatch(message.receiverName, message.value);
    }
    void onHeavyMainFloatMessage(Hv_outlier_main_AudioLib.FloatMessage message)
    {
        OnMessageReceived.Dispatch(message.receiverName, message.value);
    }
}
