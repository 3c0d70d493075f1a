/*
 * Builds a looping conveyor from copies of a rail. Start places numberTracks instances trackLength
 * apart along -z from startPosition. Each instance tweens back by one trackLength over (60 /
 * TEMPO) × beats seconds, then restarts.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CarRailController : MonoBehaviour
{
    public GameObject railInstance;
    public float trackLength = 8f;
    public Vector3 startPosition;
    public int numberTracks;

    Vector3 endPosition;

    List<GameObject> tracks;

    public float TEMPO = 116f;
    public float beats = 8f;

    // Start is called before the first frame update
    void Start()
    {
        tracks = new List<GameObject>();
        Vector3 moveVector = startPosition;
        Vector3 tweenTo = new Vector3(0f, 0f, trackLength);

        // At 116 BPM and 8 beats, one loop takes about 4.14 s.
        float tweenDuration = (60f / TEMPO) * beats;

        for (int i = 0; i < numberTracks; i++)
        {
            GameObject thisTrack = GameObject.Instantiate(railInstance, this.transform, false);
            thisTrack.transform.localPosition = moveVector;
            moveVector -= new Vector3(0f, 0f, trackLength);
            thisTrack.SetActive(true);
            tracks.Add(thisTrack);
            // Every copy moves exactly one spacing and all restart together, so after each jump
            // back the row of rails looks unbroken.
            thisTrack.transform.DOLocalMove(thisTrack.transform.localPosition - tweenTo, tweenDuration).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);

        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
