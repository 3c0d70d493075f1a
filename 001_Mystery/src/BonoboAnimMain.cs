/*
 * Holds every listed Animator at one shared time, globalProgress, each frame. Shift+T toggles
 * between setting playbackTime after restarting playback mode and setting it before leaving
 * playback mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonoboAnimMain : MonoBehaviour
{
    public List<Animator> animations;
    public bool ANIMATOR_ACTIVE = true;
    [Range(-1, 7)]
    public float globalProgress = -1;

    void Start()
    {
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.T))
        {
            ANIMATOR_ACTIVE = !ANIMATOR_ACTIVE;
            Debug.Log("animator active = " + ANIMATOR_ACTIVE);
        }

        if (ANIMATOR_ACTIVE)
        {
            for (int i = 0; i < animations.Count; i++)
            {
                // Stopping then starting playback each frame re-enters playback mode before the
                // time is set.
                animations[i].StopPlayback();
                animations[i].StartPlayback();
                animations[i].playbackTime = globalProgress;
            }
        }
        else
        {
            for (int i = 0; i < animations.Count; i++)
            {
                animations[i].playbackTime = globalProgress;
                animations[i].StopPlayback();
            }
        }
    }
}
