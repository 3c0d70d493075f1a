/*
 * Loads audio clips into a sound patch through the heavyWrapper and relays messages between the
 * patch and the rest of the game. Start sets a few starting parameters, hooks the message callback
 * and sets the initial state. It then drains sampleList one clip at a time, copying each clip's
 * samples into a patch table named after the clip. When the list is empty it starts the
 * AudioSource with a fade-in and raises OnAudioLoaded. Effect toggles and orientation are sent to
 * the patch as parameters. Incoming float messages are split into beat ticks and named events.
 */
using System.Collections.Generic;
using System.Threading;
using DG.Tweening;
using UnityEngine;

public class HeavyCarInterface : HeavyInterface
{

    public Hv_horizons_car_AudioLib heavyWrapper;
    public AudioSource audioSource;

    /// <summary>
    /// Per-receiver actions: ProcessHeavyMessage invokes the one whose name matches an incoming
    /// message's receiver name, passing the message value.
    /// </summary>
    public System.Action<float> drum_play;
    public System.Action<float> vox_play;
    public System.Action<float> plinks_play;
    public System.Action<float> arp_note;
    public System.Action<float> bass_solo_synth_on;
    public System.Action<float> bass_note;
    public System.Action<float> tick_global;
    public System.Action<float> state;
    public System.Action<float> organ_lop_actual;
    public System.Action<float> main_ambient_mix;
    public System.Action<float> build_progress;
    public System.Action<float> transitioning_to_state;

    /// <summary>
    /// Name of the clip being loaded, which is also the name of the table its data is written to.
    /// </summary>
    string sampleName = string.Empty;
    ResourceRequest currentRequest;
    bool waitingForRequest;
    int sampleListStartLength;

    public AudioClip currentClip;
    public bool waitingForClipLoad;

    public Thread processingThread;
    public bool waitingForThread;
    public bool sendToHeavyComplete;
    public float[] audioBuffer;

    public List<float[]> channelBufferList;
    public int numSrcChannels;
    public long numSrcSamples;

    /// <summary>
    /// Clips still to load. They are taken from the front and removed as they load, so the list is
    /// empty once loading ends. It must be assigned before Start reads its Count.
    /// </summary>
    public List<AudioClip> sampleList; 

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        Application.runInBackground = true;
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.IsDrumSyncSource, -1);
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.DrumFreeWeightOffset, 1);
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.Tick, 1);
        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;
        SetInitState();
        loadNextSample();

        Debug.Log("HEAVY SAMPLE RATE : " + AudioSettings.outputSampleRate);
    }

    public void OnFxChange( CarInputEffect id, bool value )
    {
        Debug.Log( "fx change " + id + " = " + value );
        // Each toggle sets the parameter of the same name to 1 or 0. Ids not listed here change
        // nothing.
        switch(id)
        {
            case CarInputEffect.build_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Build_on, value ? 1f : 0f );
                break;
            case CarInputEffect.drum_break_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Drum_break_on, value ? 1f : 0f );
                break;
            case CarInputEffect.delay_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Delay_on, value ? 1f : 0f );
                break;
            case CarInputEffect.organ_filter_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Organ_filter_on, value ? 1f : 0f );
                break;
            case CarInputEffect.solo_synth_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Solo_synth_on, value ? 1f : 0f );
                break;
            case CarInputEffect.glitcher_on:
                heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Glitcher_on, value ? 1f : 0f );
                break;
        }
    }

    public void OnOrientation( Vector3 o  )
    {
        // Only x and y are sent, as Pitch and Roll; z is not used.
        heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Pitch, o.x );
        heavyWrapper.SetFloatParameter( Hv_horizons_car_AudioLib.Parameter.Roll, o.y );
    }

    void loadNextSample()
    {
        // loadNextSample and extractSampleDataToHeavy call each other, one clip per round, until
        // sampleList is empty. All loading therefore finishes inside the first call, and the call
        // depth grows with the number of clips.
        if (sampleList.Count > 0)
        {
            currentClip = sampleList[ 0 ];
            sampleList.RemoveAt( 0 );
            sampleName = currentClip ? currentClip.name : string.Empty;

            // A null entry is logged and skipped, and the recursion moves on to the next clip.
            if (!currentClip)
            {
                Debug.LogError("Error loading " + sampleName + " - not found");
                loadNextSample();
                return;
            }

            currentClip.LoadAudioData();
            extractSampleDataToHeavy();
            return;
        }
        else
        {
            // Reached once the queue is drained. The loading flags are reset, playback starts and
            // its volume fades to 1 over one second with DOTween, and OnAudioLoaded fires.
            isLoading = false;

            currentRequest = null;
            waitingForRequest = false;
            loadComplete = true;
            audioSource.Play();
            audioSource.DOFade( 1f, 1f );   
            OnAudioLoaded.Dispatch();
        }
    }

    void SetInitState()
    {
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.Go_to_state, -1);
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.Start, 1);
        heavyWrapper.SetFloatParameter(Hv_horizons_car_AudioLib.Parameter.Reset, 1);
    }

    void extractSampleDataToHeavy()
    {
        // GetData fills the buffer interleaved, so its length is frames times channels. A stereo
        // clip of 44100 samples needs 88200 floats, and the table receives them still interleaved.
        audioBuffer = new float[ currentClip.samples * currentClip.channels ];
        currentClip.GetData( audioBuffer, 0 );

        // A clip with zero samples is logged instead of written, and loading still continues with
        // the next clip.
        if( currentClip.samples > 0 )
        {
            heavyWrapper.FillTableWithFloatBuffer( sampleName, audioBuffer );
        }
        else
        {
            Debug.Log("Just tried calling FillTableWithFloatBuffer with " + currentClip.samples + " samples for " + sampleName);
        }
        loadNextSample();
    }

    /// <summary>
    /// Writes the current buffer to the table named by sampleName, then sets sendToHeavyComplete.
    /// </summary>
    void _threadedSendToHeavy()
    {
        heavyWrapper.FillTableWithFloatBuffer( sampleName, audioBuffer );
        sendToHeavyComplete = true;
    }

	public void SendFloat (uint receiverHash, float x)
	{

	}

	public void SendBang (uint receiverHash)
	{

	}

	/// <summary>
	/// Any receiver whose name contains "tick", save tick_global, counts as a beat and is not passed
	/// on as a message.
	/// </summary>
	void onHeavyFloatMessage (Hv_horizons_car_AudioLib.FloatMessage message)
	{
		if (message.receiverName.IndexOf ("tick") != -1 && message.receiverName != "tick_global")
        {
            OnTick.Dispatch();
		}
        else
        {
            // The generic event fires first, then the per-name action for known receivers.
            OnMessageReceived.Dispatch( message.receiverName, message.value );   
            ProcessHeavyMessage( message.receiverName, message.value );
        }
	}

    void ProcessHeavyMessage( string name, float value )
    {
        // Receiver names not listed here are dropped after the generic dispatch. tick_global
        // arrives here because onHeavyFloatMessage passes it on instead of counting it as a beat.
        switch( name )
        {
            case "drum_play":
                drum_play.Dispatch( value );
                break;
            case "vox_play":
                vox_play.Dispatch( value );
                break;
            case "plinks_play":
                plinks_play.Dispatch( value );
                break;
            case "arp_note":
                arp_note.Dispatch( value );
                break;
            case "bass_solo_synth_on":
                bass_solo_synth_on.Dispatch( value );
                break;
            case "bass_note":
                bass_note.Dispatch( value );
                break;
            case "tick_global":
                tick_global.Dispatch( value );
                break;
            case "state":
                state.Dispatch( value );
                break;
            case "organ_lop_actual":
                organ_lop_actual.Dispatch( value );
                break;
            case "main_ambient_mix":
                main_ambient_mix.Dispatch( value );
                break;
            case "build_progress":
                build_progress.Dispatch( value );
                break;
            case "transitioning_to_state":
                transitioning_to_state.Dispatch( value );
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnDestroy()
    {
        // Unsubscribing stops the wrapper from calling onHeavyFloatMessage on this component after
        // it is destroyed.
        audioSource.Stop();
        heavyWrapper.FloatReceivedCallback -= onHeavyFloatMessage;

    }
}
