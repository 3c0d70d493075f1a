/*
 * Runs the stillness prompt and the post-chapter prompt with its own state machine, mirroring each
 * state into the state property and the view. In Active it raycasts along the ray stored by
 * OnRayUpdated and smooths the gyro magnitude while the ray is on the target, turning it into a
 * movement value. Reaching zero leads to SpawnAnim, whose completion raises Complete. Stillness in
 * Chapter1 after a full cycle raises ExitToMenu instead. In PostChapter, a click on the target
 * raises PostChapterComplete. The *_SetComplete methods move the animation states on.
 */
using System.Collections;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using UnityEngine;
using MonsterLove.Data;

public class TortanorStillnessController : MonoBehaviour, IRayListener {

    public enum States { Idle, ActiveAnim, Active, SpawnAnim, Spawn, RespawnAnim, Complete, PostChapter, End }

    public TortanorStillnessVModel view;
    public PropertyStore<States> state = new PropertyStore<States>(States.Idle);

    public TortanorModel model;
    public float smoothAttack;
    public float smoothDecay;
    public float introStartDelay;
    public float introTextDuration;
    public float minThreshold;
    public float maxThreshold;
    public Vector3 textStillness;
    public Vector3 textPyramid;

    public event System.Action Complete;
    public event System.Action PostChapterComplete;
	public event System.Action ExitToMenu;

    /// <summary>
    /// Smoothed gyro magnitude carried between frames of Active_Update.
    /// </summary>
    private float prev;
    private Ray ray;
    private bool useLaserPointer;
    StateMachine<States> fsm;





    void Awake() {
        fsm = StateMachine<States>.Initialize(this);
        fsm.Changed += OnStateChanged;
        fsm.ChangeState(States.Idle);

    }

    void Idle_Enter() {
        view.movement.Value = 1f;
    }

    void OnStateChanged(States newState) {
        state.Value = newState;
        view.SetState(newState);
    }

    public void Play() {
        fsm.ChangeState(States.ActiveAnim);
    }


    public void PlayPostChapter() {
        fsm.ChangeState(States.PostChapter);
    }

    public void ActiveAnim_SetComplete() {
        if (fsm.State != States.ActiveAnim) return;
        fsm.ChangeState(States.Active);
    }


    void Active_Enter() {
        Controller.AddRayListener(this);
        useLaserPointer = true;
        view.visible.Value = true;
        // Starting at maxThreshold makes movement begin at 1.
        prev = maxThreshold;
    }

    void Active_Update() {

        bool hittingTarget = false;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit)) {
            hittingTarget = hit.collider.tag == "TortanorTarget";
        }

        view.glow.Value = false;

        // Off the target, the input is forced to maxThreshold, so movement drifts back toward 1.
        float val = GvrController.Gyro.magnitude;
        if (hittingTarget == false) {
            val = maxThreshold;
        }

        // smoothAttack applies when rising and smoothDecay when falling. For example, prev 1, val
        // 0, smoothDecay 2 and deltaTime 0.02 give a new prev of 0.96.
        float smooth = prev <= val ? smoothAttack : smoothDecay;
        prev = prev + ((val - prev) * smooth * Time.deltaTime);

        // InverseLerp clamps, so prev at or below minThreshold gives 0 and at or above
        // maxThreshold gives 1.
        float movement = Mathf.InverseLerp(minThreshold, maxThreshold, prev);

        if(hittingTarget) {
            if (model.chapter.Value == TortanorModel.Chapters.Chapter1) {
                view.text.Value = "point and be still";
            } else { 
                view.text.Value = string.Empty;
            }
        } else {
            view.textPosition.Value = textStillness;
            if (model.chapter.Value == TortanorModel.Chapters.Chapter1) {
                view.text.Value = "point here";
            }else { 
                view.text.Value = string.Empty;
            }
            view.glow.Value = false;
            view.showTarget.Value = true;
        }

        view.movement.Value = movement;

        // Checked before the Complete case, so at the end of a full cycle in Chapter1 the player
        // returns to the menu instead of starting a chapter.
        if (movement <= .01f && model.chapter.Value == TortanorModel.Chapters.Chapter1 && model.chapterCycleComplete.Value) {
            ExitToMenu.Dispatch();
            fsm.ChangeState(States.End);
            view.showTarget.Value = false;
            view.text.Value = " ";
            return;
        }

        // Movement reaches 0 only when prev has fallen to minThreshold.
        if (movement <= 0) {
            view.text.Value = " ";
            fsm.ChangeState(States.Complete);
            view.showTarget.Value = false;
        }
    }

    void Active_Exit() {
        view.glow.Value = false;
        useLaserPointer = false;
        Controller.RemoveRayListener(this);
    }

    /// <summary>
    /// Hides the view and waits one frame before moving to SpawnAnim.
    /// </summary>
    IEnumerator Complete_Enter() {
        view.visible.Value = false;
        yield return null;
        fsm.ChangeState(States.SpawnAnim);
    }

    /// <summary>
    /// Complete is raised before returning to Idle, so the manager's state change runs first.
    /// </summary>
    public void SpawnAnim_SetComplete() {
        Complete.Dispatch();
        fsm.ChangeState(States.Idle);
    }

    /// <summary>
    /// Respawn is only accepted from Idle.
    /// </summary>
    public void SetRespawn() {
        if (fsm.State != States.Idle) return;
        fsm.ChangeState(States.RespawnAnim);
    }

    public void RespawnAnim_SetComplete() {
        fsm.ChangeState(States.Idle);
    }

    public void PostChapter_Enter() {
        Controller.AddRayListener(this);
        view.visible.Value = true;
        view.text.Value = " ";
        view.textPosition.Value = textPyramid;
    }

    public void PostChapter_Update() {
        // Is hit?
        bool hittingTarget = false;
        // Do Raycast
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit)) {
            hittingTarget = hit.collider.tag == "TortanorTarget";
        }

        // In PostChapter the glow follows whether the ray is on the target.
        view.glow.Value = hittingTarget;


        if (hittingTarget == false) {
			
            if (model.chapter.Value == TortanorModel.Chapters.Chapter3) {
                view.text.Value = "end";
            } else {
                view.text.Value = "next";
            }

            view.textPosition.Value = textPyramid;
        } else {
			
            view.text.Value = "click";
            // ClickButtonDown is true only on the press frame, so each click raises the event
            // once.
            if (GvrController.ClickButtonDown) {
			    PostChapterComplete.Dispatch ();
            }
        }
    }

    public void PostChapter_Exit() {
        Controller.RemoveRayListener(this);
        view.visible.Value = false;
    }

    /// <summary>
    /// Stored for the raycast in the next Update.
    /// </summary>
    public void OnRayUpdated(Ray ray) {
        this.ray = ray;
    }

	public bool ShowLaserPointer {
		get {
            return useLaserPointer;
        }
    }

}
