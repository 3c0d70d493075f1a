/*
 * Holds the observable state of the experience in PropertyStore fields: chapter, transition
 * values, control visibility flags and fifteen float channels. SetChannel writes a channel, raises
 * ChannelValueChanged with the size of the change, and marks one of five activation slots once the
 * value exceeds 0.2. progress is the fraction of slots marked. SetChapter clears the slots, so
 * progress starts again at zero in each chapter. channels and activatedChannels are built in
 * Awake, so SetChannel must not run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.Data;


public class TortanorModel : MonoBehaviour {

    public Action<float> ChannelValueChanged;

    public float acitvatedThreshold;
    public enum Chapters {NoChapter, Chapter1, Chapter2, Chapter3}
    public PropertyStore<float> progress = new PropertyStore<float>(0f);
    public PropertyStore<Chapters> chapter = new PropertyStore<Chapters>(Chapters.NoChapter);
    public PropertyStore<float> chapterTransition = new PropertyStore<float>(0f);
    public PropertyStore<bool> inChapterTransition = new PropertyStore<bool>(false);

    public PropertyStore<bool> controlAVisible = new PropertyStore<bool>(false);
    public PropertyStore<bool> controlBVisible = new PropertyStore<bool>(false);
    public PropertyStore<bool> controlCVisible = new PropertyStore<bool>(false);
    public PropertyStore<bool> controlDVisible = new PropertyStore<bool>(false);
    public PropertyStore<bool> controlEVisible = new PropertyStore<bool>(false);

    public PropertyStore<float> channel0 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel1 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel2 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel3 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel4 = new PropertyStore<float>(0f);

    public PropertyStore<float> channel5 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel6 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel7 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel8 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel9 = new PropertyStore<float>(0f);

    public PropertyStore<float> channel10 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel11 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel12 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel13 = new PropertyStore<float>(0f);
    public PropertyStore<float> channel14 = new PropertyStore<float>(0f);

    public PropertyStore<bool> chapterCycleComplete = new PropertyStore<bool>(false);

    /// <summary>
    /// Channel index n in SetChannel is position n here, 0 to 14.
    /// </summary>
    public List<PropertyStore<float>> channels;
    public List<bool> activatedChannels;

    /// <summary>
    /// Number of activation slots per chapter; progress counts against this.
    /// </summary>
    int channelsInChapter = 5;

    [Range(0, 1)]
    public float DEBUG_CHAPTER_PROGRESS;

    [Range(0, 1)]
    public float DEBUG_C_TRANSITION;


    // Use this for initialization
    void Awake () {

        // Channels 0-4, 5-9 and 10-14 share slots 0-4 through the modulo in SetChannel.
        channels = new List<PropertyStore<float>>() {
                    channel0, channel1, channel2, channel3, channel4,
                    channel5, channel6, channel7, channel8, channel9,
                    channel10, channel11, channel12, channel13, channel14};

        activatedChannels = new List<bool>();

        for (int i = 0; i < channelsInChapter; i++)
        {
            activatedChannels.Add(false);
        }

        //Start at no chapter
        SetChapter(Chapters.NoChapter);
       
	}

    public void Update()
    {
        // Mirrors the transition value into the inspector each frame.
        DEBUG_C_TRANSITION = chapterTransition.Value;
    }

    /// <summary>
    /// Replaces the slot list with five false entries, then recomputes progress, which drops to 0.
    /// </summary>
    public void SetChapter(Chapters chapter) {
        //Create a list of activated channels
        activatedChannels = new List<bool>();

        //Add a list of false booleans based on channels in chapter
        for (int i = 0; i < channelsInChapter; i++)
        {
            activatedChannels.Add(false);
        }

        this.chapter.Value = chapter;

        UpdateProgress();
        Debug.Log("Chapter set to " + chapter);
    }

    public void SetChannel(int channel, float value) {
        // Out-of-range indices are ignored and raise no event.
        if (channel < 0 || channel >= channels.Count) {
            return;
        }

		// The difference is taken before storing. For example, 0.3 → 0.8 dispatches 0.5.
		ChannelValueChanged.Dispatch(Mathf.Abs(channels[channel].Value - value));

        channels[channel].Value = value;

        // Strictly above 0.2. A slot once marked stays marked when the value falls, until
        // SetChapter clears it.
        if (value > 0.2f){
            //Index is between 0-4 instead of 0-14 to account for that only 5 controls need to be activated. Changing the chapter ignores the inactive ones
            activatedChannels[channel%channelsInChapter] = true;
        }

        UpdateProgress();
    }

    /// <summary>
    /// Returns the count of activated controls in this chapter.
    /// </summary>
    /// <returns></returns>
    public int ActivatedChannelCount() {
        int count = 0;
        for (int i = 0; i < activatedChannels.Count; i++)
        {
            if (activatedChannels[i]) {
                count++;
            }
        }
        return count;
    }

    public void UpdateProgress() {
        float activatedCount = ActivatedChannelCount();
        // activatedCount is a float, so the division is not truncated: 3 of 5 slots gives 0.6.
        progress.Value = Mathf.Clamp01(activatedCount / activatedChannels.Count);
        DEBUG_CHAPTER_PROGRESS = progress.Value;
    }

}
