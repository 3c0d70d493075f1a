/*
 * Republishes TortanorModel values as float properties for audio-side listeners. Start binds the
 * local channel stores to model channels, and each chapter change is converted to a float in
 * chapter.
 */
using UnityEngine;
using MonsterLove.Data;
using MonsterLove.StateMachine;

public class TortanorAudioViewModel : MonoBehaviour
{
    public TortanorModel model;

    public PropertyStore<float> chapter = new PropertyStore<float>(0);
    public PropertyStore<float> channel1 = new PropertyStore<float>(0);
    public PropertyStore<float> channel2 = new PropertyStore<float>(0);
    public PropertyStore<float> channel3 = new PropertyStore<float>(0);
    public PropertyStore<float> channel4 = new PropertyStore<float>(0);
    public PropertyStore<float> channel5 = new PropertyStore<float>(0);

    // Start is called before the first frame update
    void Start()
    {
        model.channel1.Bind(channel1);
        model.channel2.Bind(channel2);
        model.channel3.Bind(channel3);
        model.channel4.Bind(channel4);
        model.channel6.Bind(channel5);

        model.chapter.Bind(OnChapterChanged);
    }

    void OnChapterChanged(TortanorModel.Chapters chapter) {
        var chapterInt = (int)chapter;
        // A chapter whose int value is 1 is published as 3. Any other value passes through
        // unchanged, so 2 becomes 2.0f.
        if (chapterInt == 1) {
            chapterInt = 3;
        }
        this.chapter.Value = chapterInt;
    }
}
