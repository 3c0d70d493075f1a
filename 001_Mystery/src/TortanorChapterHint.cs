/*
 * Drives step-by-step tutorial text and a flame-path hint for the first chapter, reacting to the
 * model's observable stores. When control-A visibility turns on in Chapter1, the object shows
 * itself. Unless the chapter cycle is already complete, it then runs a coroutine that waits on the
 * first managed flame's state and on accumulated channel activity before each new prompt. Hiding
 * deactivates the object, which ends the coroutine. The channel handler is subscribed only during
 * the drag step, and flame respawning is paused from the flame's consumption until that step ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class TortanorChapterHint : MonoBehaviour {
  public TortanorModel model;
  public SmoothTextChanger title;
  public TortanorFlameHint flameHint;
  public TortanorFlameManager flameManager;
  public Transform firstTrigger;

  public float channelActivity;
  public float channelActivityThreshold = 5;

  public bool ballPickedUp;

  private Vector3 textOrigin;
  private float duration = 3;

  private void Awake() {
    model.controlAVisible.Bind(OnControlAVisibleChanged);
    model.progress.Bind(this.OnProgressChanged);
  }

  void OnControlAVisibleChanged(bool value) {
    if (model.chapter.Value == TortanorModel.Chapters.Chapter1) {
      if (value) {
        gameObject.SetActive(true);
        if (!model.chapterCycleComplete.Value) {
          StartCoroutine(TutorialAnimation());  
        }  
      }
      else {
        gameObject.SetActive(false);
      }
    }
  }

  void OnProgressChanged(float progress) {
    // Any progress past 1 ends a running flame hint, whichever tutorial step is active.
    if (progress > 1.0f && flameHint.isHinting) {
      flameHint.StopHint();
    }
  }

  void OnChannelValueChanged(float value) {
    this.channelActivity += value;
  }

  void OnEnable() {
  }

  void OnDisable() {
    // Hiding the tutorial stops its coroutine, so the drag step's handler is removed here too.
    model.ChannelValueChanged -= OnChannelValueChanged;
  }

  IEnumerator TutorialAnimation() {
    // Saved so the title can return here after it has been moved next to the trigger.
    this.textOrigin = title.transform.position;

    title.SetText("pick up");
    // Waits until the manager holds a flame before flames[0] is read.
    while (flameManager.flames.Count < 1) {
      yield return null; 
    }
    while (flameManager.flames[0].state.Value != TortanorFlame.States.Selected) {
      yield return null;
    }
    title.SetText(string.Empty);

    // With duration 3, each half-step pause lasts 1.5 seconds.
    yield return new WaitForSeconds(this.duration/2);

    title.gameObject.transform.position = firstTrigger.transform.position + Vector3.up*1.5f;
    title.SetText("drop here");

    yield return new WaitForSeconds(this.duration/2);

    flameHint.Hint(flameManager.flames[0].transform, firstTrigger.transform.position);

    while (flameManager.flames[0].state.Value != TortanorFlame.States.Consumed) {
      yield return null;
    }

    title.SetText(string.Empty);
    flameHint.StopHint();
    
    flameManager.allowRespawn = false;
    yield return new WaitForSeconds(this.duration);
    flameHint.gameObject.SetActive(false);
    title.SetText("drag and listen");
    model.ChannelValueChanged += OnChannelValueChanged;
    // Activity is the running sum of ChannelValueChanged values. The prompt clears once it reaches
    // 0.2, but the next loop keeps the title placed until the threshold, 5 by default, is reached.
    while (this.channelActivity < 0.2f) {
      title.gameObject.transform.position = firstTrigger.transform.position - Vector3.up*1; 
      yield return null; 
    }
    title.SetText(string.Empty);
    
    while (this.channelActivity < this.channelActivityThreshold) {
      title.gameObject.transform.position = firstTrigger.transform.position - Vector3.up*1; 
      yield return null;
    }
    model.ChannelValueChanged -= OnChannelValueChanged;
    title.SetText(string.Empty);
    flameManager.allowRespawn = true;

    yield return new WaitForSeconds(this.duration);
    title.gameObject.transform.position = textOrigin; 
    title.SetText("repeat");
    yield return new WaitForSeconds(this.duration);
    title.SetText(string.Empty);
    yield return new WaitForSeconds(this.duration*2);
  }
}
