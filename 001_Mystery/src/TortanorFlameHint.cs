/*
 * Animates a looping hint in which a glowing marker appears at a flame, travels to a target with a
 * trail, shrinks, and restarts until StopHint is called. Each Hint call kills any running sequence
 * and its tweens before building a new one.
 */
using UnityEngine;
using DG.Tweening;

public class TortanorFlameHint : MonoBehaviour {
  public TrailRenderer trail;
  public SpriteRenderer glow;
  public float hintDuration;

  private Sequence hintSequence;
  public bool isHinting;

  public Vector3 debugEndLocation;
  public Vector3 debugStartLocation;

  [InspectorButton("DebugHint")]
  public bool debugHint;

  [InspectorButton("DebugStopHint")]
  public bool debugStopHint;

  public float glowGrey = 0.5f;
  private float glowScale = 0.2f;

  private void Start() {
    glow.enabled = false;
    // Read from the scene so that the grow tween returns the glow to its authored scale.
    glowScale = glow.transform.localScale.x;
  }

  public void Hint(Transform flame, Vector3 target) {
    isHinting = true;
    if (hintSequence != null) {
      hintSequence.Kill();
      this.transform.DOKill();
      this.glow.DOKill();
    }
    glow.enabled = true;
    debugEndLocation = target;
    hintSequence = DOTween.Sequence();
    // With hintDuration 2, the marker moves from 0.1 to 2.1 seconds, starts shrinking at 2, clears
    // its trail at 2.1 and restarts at 3.
    hintSequence.Insert(0, glow.transform.DOScale(Vector3.one * glowScale, 0.5f));
    hintSequence.InsertCallback (0, () => {
      // Placed half a unit along +Z from the flame's current position.
      transform.position = flame.position-Vector3.forward*0.5f*-1f;
    });
    hintSequence.Insert(0.1f, this.transform.DOMove(target, hintDuration).SetEase(Ease.InQuad));
    hintSequence.InsertCallback (0.11f, () => {
      trail.time = hintDuration*0.8f;
    });

    hintSequence.Insert(hintDuration, glow.transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InOutSine));
    hintSequence.InsertCallback (hintDuration+0.1f, () => {
      trail.time = 0;
    });

    hintSequence.InsertCallback (hintDuration+1f, () => {
      Hint(flame, target);
    });


  }

  public void StopHint() {
    isHinting = false;
    hintSequence.Kill();
    this.transform.DOKill();
    this.glow.DOKill();
    glow.transform.DOScale(Vector3.zero, 0.5f).OnComplete(() => {
      glow.enabled = false;
      trail.time = 0;
    });
  }

  public void DebugHint() {
    RectTransform rt = new GameObject("DebugHintStart").AddComponent<RectTransform>();
    rt.position = debugStartLocation;
    Hint(rt, debugEndLocation);
  }

  public void DebugStopHint() {
    StopHint();
  }

  // Update is called once per frame
  void Update () {
    
  }
}
