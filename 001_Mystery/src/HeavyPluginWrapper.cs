/*
 * Pushes every clip in samples into the fly patch when the component starts, one table per
 * channel. It then raises OnAudioLoaded and starts the AudioSource. SendFloat and SendBang forward
 * to patch receivers by hash. Any incoming receiver name containing "tick" raises OnTick,
 * including tick_global; all other messages raise OnMessageReceived. Update polls a
 * ResourceRequest and reports load progress while loadComplete is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeavyPluginWrapper : HeavyInterface
{

    public Hv_horizons_fly_LibWrapper heavyWrapper;
    public AudioSource audioSource;

    public string audioFolderName;
    public List<AudioClip> samples;

    string sampleName = string.Empty;

    ResourceRequest currentRequest;
    bool waitingForRequest;
    int sampleListStartLength;

    ArrayList sampleLoadList = new ArrayList();

    void Start()
    {
        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;

        if( debugMode )
            Debug.Log("HEAVY SAMPLE RATE : " + AudioSettings.outputSampleRate);


        SendSamplesToHeavy(samples);

        audioSource.Play();
    }

    void extractSampleDataToHeavy( AudioClip src )
    {
        src.LoadAudioData();

        float[] magnitudeBuffer = new float[src.samples * src.channels];
        List<float[]> channelBufferList = new List<float[]>();

        // The interleaved buffer is split into one array per channel. For a stereo clip of 3
        // samples, GetData gives L0 R0 L1 R1 L2 R2; i steps 0, 2, 4, and i / 2 is the frame, so
        // channel 0 receives L0 L1 L2.
        for (int channel = 0; channel < src.channels; channel++)
        {
            float[] channelBuffer = new float[src.samples];
            channelBufferList.Add( channelBuffer );
        }


        src.GetData( magnitudeBuffer, 0 );

        for( int i = 0; i < magnitudeBuffer.Length; i+= src.channels )
        {
            for (int channel = 0; channel < src.channels; channel++)
            {
                channelBufferList[ channel ][i/src.channels] = magnitudeBuffer[ i + channel ];
            }
        }


        string filterName = src.name;

        if( debugMode )
        {
            string s = string.Empty;

            // Debug output of ten random values, alternating between the first and last channel,
            // which are the same channel for a mono clip.
            for( int i = 0; i < 10; i++ )
            {
                int idx = Random.Range( 0, src.samples );
                
                s += channelBufferList[ i % 2 == 0 ? 0 : src.channels - 1 ][idx] + ",";
            
            }
            Debug.Log( "random sample for " + filterName + " : " + s );
        }

        for (int channel = 0; channel < src.channels; channel++)
        {
            // Tables are named after the clip plus the channel index, so a stereo clip named drums
            // fills drums-0 and drums-1.
            heavyWrapper.FillTableWithFloatBuffer( filterName + "-" + channel, channelBufferList[ channel ]);

        }
    }

    public void SendSamplesToHeavy( List< AudioClip > clips )
    {
        for( int i = 0; i < clips.Count; i++ )
        {
            extractSampleDataToHeavy( clips[ i ] );
        }
        // Forces one collection after every clip's temporary buffers have gone out of scope, then
        // signals that loading is done.
        System.GC.Collect();
        OnAudioLoaded.Dispatch();
    }

    public override void SendFloat (int receiverHash, float x)
    {
        heavyWrapper.SendFloatToReceiver((uint)receiverHash, x);
    }

    public override void SendBang (int receiverHash)
    {
        heavyWrapper.SendBangToReceiver((uint)receiverHash);
    }

    void onHeavyFloatMessage (Hv_horizons_fly_LibWrapper.FloatMessage message)
	{
		if (message.receiverName.IndexOf ("tick") != -1) {
            if( OnTick != null )
            {
                OnTick();
            }
		}
		else
        {
            if( OnMessageReceived != null )
            {
                OnMessageReceived(message.receiverName, message.value);
            }
        }
    }

    void Update ()
    {

        // Once the pending request finishes, its asset is pushed to the patch as a clip, and the
        // flag is cleared so this happens only once.
        if ( waitingForRequest && currentRequest != null && currentRequest.isDone )
        {
            waitingForRequest = false;

            extractSampleDataToHeavy( currentRequest.asset as AudioClip );
        }

        if (!loadComplete)
        {
            // Progress counts the queued clips plus the current request's fraction against the
            // starting count. With 4 clips at the start, 1 still queued and the current one at
            // 0.5, p is 1 - 1.5 / 4 = 0.625.
            float p = 1 - ((sampleLoadList.Count + currentRequest.progress ) / sampleListStartLength );

            if( OnAudioLoadProgress != null )
            {
                OnAudioLoadProgress( p );
            }

            if( debugMode )
            {
                Debug.Log("sample " + sampleName + " load progress : " + currentRequest.progress);
            }
        }


    }
}
