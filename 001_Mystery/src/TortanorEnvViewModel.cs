/*
 * Drives the environment's element properties from the model through a chapter state machine. The
 * MonsterLove StateMachine calls the ChapterN_Enter, ChapterN_Update and ChapterN_Exit methods as
 * the matching Chapters state is entered, updated or left. Each enter method binds model channels
 * to that chapter's element stores, and its exit method unbinds the same pairs. On a chapter
 * change, progress is captured, the state switched, progress reset and ChapterChanged raised,
 * while Update eases chapterPlayProgress toward the latest model progress.
 */
using UnityEngine;
using MonsterLove.Data;
using MonsterLove.StateMachine;

public class TortanorEnvViewModel : MonoBehaviour
{
    public TortanorModel model;
    public HeavyTortanorInterface hvInterface;

    public event System.Action<TortanorChapterChangeData> ChapterChanged;

    public PropertyStore<float> chapterPlayProgress = new PropertyStore<float>(0.0f);
    /// <summary>
    /// Rate factor for the easing in Update; at the default 0, chapterPlayProgress never moves.
    /// </summary>
    public float progressSmooth = 0.0f;

    //properties driven through model and controller
    public PropertyStore<float> mushrooms = new PropertyStore<float>(0);
    public PropertyStore<float> fungus = new PropertyStore<float>(0);
    public PropertyStore<float> willows = new PropertyStore<float>(0);
    public PropertyStore<float> spores = new PropertyStore<float>(0);
    public PropertyStore<float> hangClusters = new PropertyStore<float>(0);
    public PropertyStore<float> coral = new PropertyStore<float>(0);
    public PropertyStore<float> coralCuts = new PropertyStore<float>(0);
    public PropertyStore<float> pod = new PropertyStore<float>(0);
    public PropertyStore<float> tentacles = new PropertyStore<float>(0);
    public PropertyStore<float> hangVine = new PropertyStore<float>(0);

    //for fake land  
    float mushroomTime;
    float willowTime;
    public float updateSpeed = 1.0f;

    StateMachine<TortanorModel.Chapters> fsm;

    private float targetPlayProgress;

    private string msg;

    private void Awake() {
        fsm = StateMachine<TortanorModel.Chapters>.Initialize(this);
        model.chapter.Bind(OnChapterChanged);
        model.progress.Bind(OnProgressChanged);
    }


    void OnChapterChanged(TortanorModel.Chapters chapter) {
        var chapterChangeData = new TortanorChapterChangeData() {
            chapter = chapter,
            progressAtChange = chapterPlayProgress.Value,
        };
        
        fsm.ChangeState(chapter);

        // The reset comes after ChangeState, so the old chapter's exit and the new chapter's enter
        // run first. Listeners then hear of the change with progress already at zero.
        chapterPlayProgress.Value = 0.0f;

        ChapterChanged.Dispatch(chapterChangeData);
    }

    private void OnProgressChanged(float targetProgress) {
        targetPlayProgress = targetProgress;
    }

    void Update() {
        // Each frame closes the fraction progressSmooth * deltaTime of the remaining gap. With
        // target 1, value 0.5, progressSmooth 2 and deltaTime 0.016, value rises by 0.5 * 2 *
        // 0.016 = 0.016 to 0.516.
        chapterPlayProgress.Value += ((targetPlayProgress - chapterPlayProgress.Value) *progressSmooth) * Time.deltaTime;
    }

    void Chapter1_Enter() {
        model.channel1.Bind(mushrooms);
        model.channel2.Bind(willows);
        model.channel3.Bind(coralCuts);
        model.channel4.Bind(spores);
        model.channel6.Bind(hangClusters);
    }

    void Chapter1_Update() {


    }

    void Chapter1_Exit() {
        model.channel1.Unbind(mushrooms);
        model.channel2.Unbind(willows);
        model.channel3.Unbind(coralCuts);
        model.channel4.Unbind(spores);
        model.channel6.Unbind(hangClusters);
    }

    //HANG CLUSTERS
    float hangClustersReference = 0.0f;

    float hangClustersFFTScaleHigh = 0.0f;
    float hangClustersFFTScaleMid = 0.0f;
    float hangClustersFFTScaleLow = 0.0f;

    //heavy message
    //e-high (e-mid)
    //e-low
    void Chapter2_Enter() {
        model.channel1.Bind(spores);
        model.channel2.Bind(tentacles);
        model.channel3.Bind(hangVine);
        model.channel4.Bind(fungus);
        // In this chapter channel6 goes to a callback rather than straight to hangClusters, so
        // Chapter2_Update can modulate it every frame.
        model.channel6.Bind(OnHangClustersChanged);
        // Removed again in Chapter2_Exit.
        hvInterface.OnMessageReceived += Chapter2_OnHeavyMsg;
    }

    void Chapter2_Update() {
        // With reference 0.8 and a mid factor of 0.5, hangClusters becomes 0.4; the factor is
        // clamped into 0–1 here.
        hangClusters.Value = hangClustersReference * Mathf.Clamp01(hangClustersFFTScaleMid);
    }

    void Chapter2_OnHeavyMsg(string type, float value) {
        switch(type) {
            case "e-high":
                hangClustersFFTScaleHigh = value / 100.0f;
                break;
            case "e-mid":
                // InverseLerp maps 50..75 onto 0..1 with clamping. A value of 62.5 gives 0.5, and
                // anything at or below 50 gives 0; message types other than these three are
                // ignored.
                hangClustersFFTScaleMid = Mathf.InverseLerp(50.0f, 75.0f, value);
                break;
            case "e-low":
                hangClustersFFTScaleLow = Mathf.InverseLerp(30.0f, 60.0f, value);
                break;
            default:
            break;
        }
    }

    void Chapter2_Exit() {
        model.channel1.Unbind(spores);
        model.channel2.Unbind(tentacles);
        model.channel3.Unbind(hangVine);
        model.channel4.Unbind(fungus);
        model.channel6.Unbind(OnHangClustersChanged);
        hvInterface.OnMessageReceived -= Chapter2_OnHeavyMsg;
    }

    void Chapter3_Enter() {
        model.channel1.Bind(spores);
        model.channel2.Bind(hangClusters);
        model.channel3.Bind(coral);
        model.channel4.Bind(mushrooms);
        model.channel6.Bind(fungus);
    }

    void Chapter3_Exit() {
        model.channel1.Unbind(spores);
        model.channel2.Unbind(hangClusters);
        model.channel3.Unbind(coral);
        model.channel4.Unbind(mushrooms);
        model.channel6.Unbind(fungus);
        
    }

    void OnHangClustersChanged(float value) {
        hangClustersReference = value;
    }
    //FAKE LAND

    public void UpdateMushrooms() {
        mushroomTime += Time.deltaTime * updateSpeed;
        var value = (Mathf.Sin(mushroomTime) + 1.0f) / 2.0f;
        mushrooms.Value = value;
    }

    public void UpdateWillows() {
        willowTime += Time.deltaTime * updateSpeed;
        var value = (Mathf.Sin(willowTime) + 1.0f) / 2.0f;
        willows.Value = value;
    }
}

/// <summary>
/// Payload of ChapterChanged: the new chapter and the chapterPlayProgress value reached before the
/// reset.
/// </summary>
public class TortanorChapterChangeData {
    public TortanorModel.Chapters chapter;
    public float progressAtChange;
}
