/*
 * Shrinks the flame's trail time to zero over animOutDuration once the flame is Caught. Whenever
 * the flame re-enters Init, it kills any running shrink tween and restores the inspector trail
 * time. Other states leave the trail unchanged.
 */
using UnityEngine;
using MonsterLove.StateMachine;
using DG.Tweening;

public class TortanorFlameTrail : MonoBehaviour {
  public float animOutDuration;
  public TortanorFlame flame;
  public TrailRenderer trail;

  private float startTime;
  private Tweener tween;
  // Use this for initialization
  void Awake () {
    // Captured before any tween changes it, so Init can restore it.
    startTime = trail.time;
    flame.state.Bind(this.OnStateChanged);
  }

  void OnStateChanged(TortanorFlame.States state) {
    switch (state) {
      case TortanorFlame.States.Init:
        if (tween != null) {
          tween.Kill();
        }
        trail.time = startTime;
        break;
      case TortanorFlame.States.Out:
        break;
      case TortanorFlame.States.Over:
        break;
      case TortanorFlame.States.Selected:
        break;
      case TortanorFlame.States.Caught:
        tween = DOVirtual.Float(startTime, 0, animOutDuration, OnAnimUpdate);
        break;
      case TortanorFlame.States.Consumed:
        break;
    }
  }

  void OnAnimUpdate(float value) {
    trail.time = value;
  }
}
