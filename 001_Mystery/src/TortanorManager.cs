/*
 * Steps through Intro, Stillness, three chapters and a PostChapter stage with a MonsterLove state
 * machine, using methods named after each state. Each Enter subscribes to a child controller's
 * completion event and starts that controller, and the matching Exit unsubscribes, so a handler
 * only fires while its state is active. TortanorModel holds the current chapter: leaving Stillness
 * picks the chapter from it, and PostChapter_Complete advances it Chapter1→2→3→1 before returning
 * to stillness. The stillness controller's ExitToMenu event fades out and loads the menu scene.
 */
using MonsterLove.StateMachine;
using TMPro;
using System;
using DG.Tweening.Core;
using DG.Tweening;
using UnityEngine;

public class TortanorManager : MonoBehaviour {


    public enum States { Intro, Stillness, Chapter1, Chapter2, Chapter3, PostChapter };
    public States startState;

    public States currentState;

    public bool debugStillOff;

    TortanorModel model;

    TortanorIntroController intro;
    TortanorStillnessController stillness;
    TortanorChapter1Controller chapter1;
    TortanorChapter2Controller chapter2;
    TortanorChapter3Controller chapter3;

    StateMachine<States> fsm;

    /// <summary>
    /// True only in Chapter1 to Chapter3, and false before Start has created fsm.
    /// </summary>
    public bool IsInChapterMode {
        get {
            if (fsm == null) return false;

            if (fsm.State == States.Chapter1 ||
                fsm.State == States.Chapter2 ||
                fsm.State == States.Chapter3  ) return true;
            return false;
        }
    }

    void Awake() {
        model = GetComponent<TortanorModel>();
        intro = GetComponentInChildren<TortanorIntroController>();
        stillness = GetComponentInChildren<TortanorStillnessController>();
        chapter1 = GetComponentInChildren<TortanorChapter1Controller>();
        chapter2 = GetComponentInChildren<TortanorChapter2Controller>();
        chapter3 = GetComponentInChildren<TortanorChapter3Controller>();
        // Subscribed here rather than in a state, so it stays active in every state until
        // OnExitToMenu removes it.
        stillness.ExitToMenu += OnExitToMenu;
    }

	// Use this for initialization
    void Start() {
        fsm = StateMachine<States>.Initialize(this, startState);

        TortanorTargeter.showLaser = true;

        // For chapter start states, the model's chapter is set and the state entered after one
        // second. These delayed changes run after the Changed subscription below, so
        // OnStateChanged reports them. Intro, Stillness and PostChapter schedule nothing.
        switch (startState) {
            case States.Intro:
                break;
            case States.Chapter1:
                DOVirtual.DelayedCall(1.0f, () => {
                    model.SetChapter(TortanorModel.Chapters.Chapter1);
                    fsm.ChangeState(States.Chapter1);
                });
                break;
            case States.Chapter2:
                DOVirtual.DelayedCall(1.0f, () => {
                    model.SetChapter(TortanorModel.Chapters.Chapter2);
                    fsm.ChangeState(States.Chapter2);
                });
                break;

            case States.Chapter3:
                DOVirtual.DelayedCall(1.0f, () => {
                    model.SetChapter(TortanorModel.Chapters.Chapter3);
                    fsm.ChangeState(States.Chapter3);
                });
                break;
            default:
                break;

        }

        fsm.Changed += OnStateChanged;

	}

    void OnStateChanged(States newState) {
        Debug.Log("**** State changed to " + newState);
        currentState = newState;
			
		HorizonsAnalytics.Ev("tortanorState", newState.ToString());
    }

    #region INTRO

    public void Intro_Enter() {
        intro.Complete += Intro_OnComplete;
        intro.Play();
    }

    /// <summary>
    /// Sets Chapter1 before entering Stillness, so Stillness_OnComplete picks Chapter1 next.
    /// </summary>
    void Intro_OnComplete() {
        model.SetChapter(TortanorModel.Chapters.Chapter1);
        fsm.ChangeState(States.Stillness);
    }

    void Intro_Exit() {
        intro.Complete -= Intro_OnComplete;
    }

    #endregion


    #region STILLNESS

    void Stillness_Enter() {

        TortanorTargeter.showLaser = true;

        // While still, chapterTransition follows 1 - movement: full movement gives 0 and complete
        // stillness gives 1.
        model.inChapterTransition.Value = true;
        model.chapterTransition.Value = 0.0f;
        stillness.Complete += Stillness_OnComplete;
        stillness.Play();
        stillness.view.movement.Bind(OnStillnessChanged);
    }

    void OnStillnessChanged(float value) {
        model.chapterTransition.Value = 1.0f - value;
    }

    void Stillness_OnComplete() {
        stillness.view.movement.Unbind(OnStillnessChanged);
        model.inChapterTransition.Value = false;

        // With NoChapter no state change happens, although the listener is still unbound and the
        // transition reset.
        switch (model.chapter.Value) {
            case TortanorModel.Chapters.Chapter1:
                fsm.ChangeState(States.Chapter1);
                break;
            case TortanorModel.Chapters.Chapter2:
                fsm.ChangeState(States.Chapter2);
                break;
            case TortanorModel.Chapters.Chapter3:
                fsm.ChangeState(States.Chapter3);
                break;
            default:
                //otherwise don't change chapters
                break;
        }
        // Runs after the new chapter state's Enter, so the reset to 0 comes last.
        model.chapterTransition.Value = 0.0f;
    }

    void Stillness_Exit() {
        stillness.Complete -= Stillness_OnComplete;
    }

    #endregion

    #region CHAPTER 1

    void Chapter1_Enter()
    {
        chapter1.Complete += OnChapterComplete;
        chapter1.Play();
    }

    void Chapter1_Exit()
    {
        chapter1.Complete -= OnChapterComplete;
    }

     #endregion


    #region CHAPTER 2

    void Chapter2_Enter() {
        chapter2.Complete += OnChapterComplete;
        chapter2.Play();
    }

    void Chapter2_Exit() {
        chapter2.Complete -= OnChapterComplete;
    }

    #endregion


    #region CHAPTER 3

    void Chapter3_Enter() {
        chapter3.Complete += OnChapterComplete;
        chapter3.Play();
    }

    void Chapter3_Exit() {
        chapter3.Complete -= OnChapterComplete;
    }

    #endregion

    /// <summary>
    /// Shared by all three chapters; Chapter1 to Chapter3 each hold it only while active.
    /// </summary>
    void OnChapterComplete() {
        fsm.ChangeState(States.PostChapter);
    }

    void PostChapter_Enter() {

        model.chapterTransition.Value = 0f;
        stillness.PostChapterComplete += PostChapter_Complete;
        stillness.PlayPostChapter();
    }

    void PostChapter_Update() {

    }


    /// <summary>
    /// Ends the finished chapter and stores the next one. Finishing Chapter3 sets
    /// chapterCycleComplete, which lets the stillness controller exit to the menu once the player
    /// is still in Chapter1 again.
    /// </summary>
    void PostChapter_Complete() {
        switch (model.chapter.Value) {
            case TortanorModel.Chapters.Chapter1:
                chapter1.PlayEnd();
                model.SetChapter(TortanorModel.Chapters.Chapter2);
                break;
            case TortanorModel.Chapters.Chapter2:
                chapter2.PlayEnd();
                model.SetChapter(TortanorModel.Chapters.Chapter3);
                break;
            case TortanorModel.Chapters.Chapter3:
                chapter3.PlayEnd();
                model.chapterCycleComplete.Value = true;
                model.SetChapter(TortanorModel.Chapters.Chapter1);
                break;
            default:
                break;
        }
        fsm.ChangeState(NextStillness());

    }

    void PostChapter_Exit()
    {
        stillness.PostChapterComplete -= PostChapter_Complete;
    }

    /// <summary>
    /// In the editor, debugStillOff skips stillness and always returns Chapter1, whatever chapter
    /// the model holds.
    /// </summary>
    States NextStillness() {
        if (debugStillOff && Application.isEditor) {
            return States.Chapter1;
        }
        return States.Stillness;
    }

    void OnExitToMenu() {
        //Remove listener so this doesn't get called twice while fading out
        stillness.ExitToMenu -= OnExitToMenu;

        // If fading throws, the menu is loaded at once without the fade.
        try{
            TortanorBackgroundAudio.FadeOut();
            ScreenFader.FadeOut(() => {
                Main.LoadScene(SceneID.Menu);
            });
        }catch(Exception){
            Main.LoadScene(SceneID.Menu);
        }
        
    }



}
