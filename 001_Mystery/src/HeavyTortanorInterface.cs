/*
 * Connects to the tortanor patch wrapper on the same GameObject and relays its messages. Start
 * fetches the wrapper with GetComponent, replacing any value set in the Inspector.
 * SendSamplesToHeavy writes each clip's interleaved samples into a table named after the clip,
 * logging progress after each, then raises OnAudioLoaded. Only the receiver named exactly "1-tick"
 * raises OnTick; every other message goes to OnMessageReceived.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class HeavyTortanorInterface : HeavyInterface
{
    ResourceRequest currentRequest;
    
	public Hv_horizons_tortanor_AudioLib heavyWrapper;

    // Use this for initialization
    void Start() {
		heavyWrapper = GetComponent<Hv_horizons_tortanor_AudioLib>();

        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;
        Debug.Log("HEAVY SAMPLE RATE : " + AudioSettings.outputSampleRate);
    }

    void extractSampleDataToHeavy( AudioClip src )
    {
        src.LoadAudioData();

        float[] magnitudeBuffer = new float[src.samples * src.channels];
        src.GetData( magnitudeBuffer, 0 );

        string filterName = src.name;

        // A clip with zero samples is logged instead of written.
        if( src.samples > 0 )
        {
            heavyWrapper.FillTableWithFloatBuffer( filterName, magnitudeBuffer );   
        }
        else
        {
            Debug.Log("Just tried calling FillTableWithFloatBuffer with " + src.samples + " samples for " + src.name);   
        }
    }

    public void SendSamplesToHeavy( List< AudioClip > clips )
    {
        for( int i = 0; i < clips.Count; i++ )
        {
            extractSampleDataToHeavy( clips[ i ] );
            // Logged after clip i is written. With 4 clips it logs 0, 0.25, 0.5 and 0.75, so it
            // never reaches 1.
            float p = 1-((float)clips.Count-i)/clips.Count;
            Debug.Log( "Load progress = " + p );
        }
        GC.Collect();
        OnAudioLoaded.Dispatch();
    }


	public void SendFloat (uint receiverHash, float x)
	{

	}

	public void SendBang (uint receiverHash)
	{

	}

	void onHeavyFloatMessage (Hv_horizons_tortanor_AudioLib.FloatMessage message)
	{
		if (message.receiverName == "1-tick") {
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
}
