using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BonoboLightDebug : MonoBehaviour {
    public BonoboPoles poles;

    // Use this for initialization
    void Start()
    {

        StartCoroutine(triggerPole());
    }

    /// <summary>
    /// Each run starts a fresh copy after waiting, repeating every 5 seconds.
    /// </summary>
    public IEnumerator triggerPole()
    {
        poles.PulseAllLights();
        yield return new WaitForSeconds(5f);
        StartCoroutine(triggerPole());
    }

    // Update is called once per frame
    void Update()
    {

    }
}
