/*
 * Feeds model values into the Heavy audio patch. Start hands the sample clips to
 * HeavyTortanorInterface and waits for its OnAudioLoaded callback. Only then does the AudioSource
 * start and fade up, and model channels 0 to 14 get bound to handlers that write the matching
 * Control_N parameter. Chapter-transition amounts go to one of four transition parameters, chosen
 * by the current chapter and by whether the chapter cycle is complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MonsterLove.StateMachine;
using DG.Tweening;



public class TortanorHeavyControlShim : MonoBehaviour
{
    public TortanorModel model;

    public List<AudioClip> samples;
    /// <summary>
    /// Both Heavy components are fetched from this same GameObject in Start, so they must sit
    /// beside this one.
    /// </summary>
    private HeavyTortanorInterface hvInterface;

    Hv_horizons_tortanor_AudioLib hv;

    // Start is called before the first frame update
    void Start()
    {
        hv = GetComponent<Hv_horizons_tortanor_AudioLib>(); 
        hvInterface = GetComponent<HeavyTortanorInterface>();

        // The callback is set before the samples are sent, so it is in place when loading
        // finishes.
        hvInterface.OnAudioLoaded = OnAudioLoaded;
        hvInterface.SendSamplesToHeavy(samples);

        model.chapter.Bind(OnChapterChanged);
    }

    void OnAudioLoaded() {
        Debug.Log("audio is loaded");
        GetComponent<AudioSource>().Play();
        //fake audio fading in
        GetComponent<AudioSource>().DOFade(1.0f, 3.0f);
        // Bound only after loading, so no Control or transition parameter is written before this
        // point.
        model.channel0.Bind(OnChannel0Changed);
        model.channel1.Bind(OnChannel1Changed);
        model.channel2.Bind(OnChannel2Changed);
        model.channel3.Bind(OnChannel3Changed);
        model.channel4.Bind(OnChannel4Changed);
        model.channel5.Bind(OnChannel5Changed);
        model.channel6.Bind(OnChannel6Changed);
        model.channel7.Bind(OnChannel7Changed);
        model.channel8.Bind(OnChannel8Changed);
        model.channel9.Bind(OnChannel9Changed);
        model.channel10.Bind(OnChannel10Changed);
        model.channel11.Bind(OnChannel11Changed);
        model.channel12.Bind(OnChannel12Changed);
        model.channel13.Bind(OnChannel13Changed);
        model.channel14.Bind(OnChannel14Changed);
        model.chapterTransition.Bind(OnChapterTransitionChanged);
        StartCoroutine(LateLateStart());
    }

    IEnumerator LateLateStart() {
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Each channel handler passes its value unchanged to the Control parameter with the same
    /// number; for example, channel 7 feeds Control_7.
    /// </summary>
    void OnChannel0Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_0, value);
    }

    void OnChannel1Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_1, value);
    }

    void OnChannel2Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_2, value);
    }

    void OnChannel3Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_3, value);
    }

    void OnChannel4Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_4, value);
    }

    

    void OnChannel5Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_5, value);
    }

    void OnChannel6Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_6, value);
    }

    void OnChannel7Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_7, value);
    }

    void OnChannel8Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_8, value);
    }

    void OnChannel9Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_9, value);
    }

    void OnChannel10Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_10, value);
    }

    void OnChannel11Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_11, value);
    }

    void OnChannel12Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_12, value);
    }

    void OnChannel13Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_13, value);
    }

    void OnChannel14Changed(float value) {
        hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.Control_14, value);
    }

    void OnChapterTransitionChanged(float value) {
        // Transition amounts are dropped unless the model reports a transition in progress.
        if (!model.inChapterTransition.Value) {
            return;
        }

        // Chapter2 and Chapter3 drive To_chapter_2 and To_chapter_3. Chapter1 drives To_end once
        // chapterCycleComplete is true and To_chapter_1 otherwise, and any other chapter value
        // writes nothing.
        switch(model.chapter.Value) {
            case TortanorModel.Chapters.Chapter2:
                hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.To_chapter_2, value);
            break;
            case TortanorModel.Chapters.Chapter3:
                hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.To_chapter_3, value);
            break;
            case TortanorModel.Chapters.Chapter1:
                if (model.chapterCycleComplete.Value) {
                    hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.To_end, value);
                } else {
                    hv.SetFloatParameter(Hv_horizons_tortanor_AudioLib.Parameter.To_chapter_1, value);
                }
            break;
        }
    }

    void OnChapterChanged(TortanorModel.Chapters newChapter) {
    }
}
