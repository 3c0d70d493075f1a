/*
 * Base component holding the events and load-state flags that the patch wrapper subclasses raise
 * and set: load finished, load progress, named float messages and beat ticks. loadSampleList and
 * the two send methods do nothing here and are meant to be overridden.
 */
using System.Collections;
using UnityEngine;

public class HeavyInterface : MonoBehaviour
{ 
    public System.Action OnAudioLoaded;
    public System.Action<float> OnAudioLoadProgress;
    public System.Action<string, float> OnMessageReceived;
    public System.Action OnTick;

    public bool isLoading = false;
    public bool loadComplete = true;
    public bool debugMode = true;

    void Awake()
    {
    }

    void Start()
    {
    }

    public virtual void loadSampleList(ArrayList newSampleList)
    {
    }

	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Receives an int hash; subclasses cast it to uint before forwarding.
    /// </summary>
    public virtual void SendFloat (int receiverHash, float x)
    {
        
    }

    public virtual void SendBang (int receiverHash)
    {
        
    }

}
