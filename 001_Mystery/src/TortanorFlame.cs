/*
 * Runs a collectible flame through a state machine driven by pointer and click input. The flame
 * appears, can be hovered, is dragged along the controller ray, and is then either caught by a
 * trigger and consumed or times out after being left alone. Each state's enter and exit methods
 * switch the colliders, trail, follow components and visuals. Every state change is copied into
 * the public state store so other components can observe it. A flame ends by asking the flame
 * manager singleton to remove and destroy it, either 6 seconds after being consumed or 2 seconds
 * after timing out.
 */
using UnityEngine;
using MonsterLove.StateMachine;
using MonsterLove.Data;
using DG.Tweening;

public class TortanorFlame : MonoBehaviour, ITortanorRingVisible {
  public enum States {
    Init,
    Out,
    Over,
    Selected,
    Caught,
    Consumed,
    TimedOut
  }
  public Collider rayCollider;
  public Collider triggerCollider;
  public ParticleSystem pxSpit;
  public SpriteRenderer glow;
  public float thresDistToTarget;
  public float idleTimeout;

  private Rigidbody rigidbody3D;
  private TortanorFollowController follower;
  private TortanorRayFollower rayFollower;
  private TrailRenderer trail;
  private StateMachine<States> fsm;
  private TortanorTrigger consumedTarget;
  private float thresSqrDistToTarget;
  private bool hasInteracted;
  private float outStartTime;

  public event System.Action InConsumedPosition;

  public PropertyStore<bool> ringBigVisible = new PropertyStore<bool>(false);
  public PropertyStore<States> state = new PropertyStore<States>(States.Init);

  public PropertyStore<bool> RingVisible {
    get { return ringBigVisible; }
  }

  void Awake() {
    rigidbody3D = GetComponent<Rigidbody>();
    follower = GetComponent<TortanorFollowController>();
    rayFollower = GetComponent<TortanorRayFollower>();
    trail = GetComponentInChildren<TrailRenderer>();
    // Squared once here so Caught_Update can compare it with the follower's squared distance; a
    // threshold of 0.5 gives 0.25. Changes to thresDistToTarget after Awake have no effect.
    thresSqrDistToTarget = thresDistToTarget * thresDistToTarget;
    fsm = StateMachine<States>.Initialize(this);
    fsm.Changed += OnStateChanged;
  }

  void OnEnable() {
    // Each enable restarts the flame at Init, so a re-enabled flame never resumes its earlier
    // state.
    fsm.ChangeState(States.Init);
  }

  private void OnStateChanged(States newState) {
    state.Value = newState;
  }

  void OnTriggerEnter(Collider collider) {
    if (fsm.State == States.Selected) {
      Selected_OnTrigggerEnter(collider);
    }
  }

  // Init
  void Init_Enter() {
    trail.gameObject.SetActive(false);
    follower.enabled = false;
    rayFollower.enabled = false;
    rayCollider.enabled = false;
    triggerCollider.enabled = true;
    pxSpit.loop = true;
    pxSpit.gameObject.SetActive(true);
    glow.gameObject.SetActive(true);
    hasInteracted = false;
  }

  /// <summary>
  /// Nothing inside this class leaves Init; this public call is the way on to Out.
  /// </summary>
  public void Init_SetAnimComplete() {
    fsm.ChangeState(States.Out);
  }

  public void Init_Exit() {
    follower.enabled = true;
  }

  // Out
  void Out_Enter() {
    trail.gameObject.SetActive(true);
    outStartTime = Time.time;
    rayCollider.enabled = true;
    TortanorTargeter.Instance.PointerOver += Out_PointerOver;
  }

  void Out_PointerOver(Collider collider) {
    if (collider != null && collider.attachedRigidbody == this.rigidbody3D) {
      fsm.ChangeState(States.Over);
    }
  }

  void Out_Update() {
    // The timeout applies only after the flame has been selected once. Its clock restarts on every
    // entry to Out, so hovering again resets it. With idleTimeout 10, a flame left alone in Out
    // for more than 10 seconds times out.
    if (hasInteracted && Time.time - outStartTime > idleTimeout) {
      fsm.ChangeState(States.TimedOut);
    }
  }

  void Out_Exit() {
    TortanorTargeter.Instance.PointerOver -= Out_PointerOver;
  }

  // Over
  void Over_Enter() {
    TortanorTargeter.Instance.PointerOver += Over_PointerOver;
    this.ringBigVisible.Value = true;
  }

  void Over_Update() {
    if (GvrController.ClickButtonDown) {
      fsm.ChangeState(States.Selected);
    }
  }

  void Over_PointerOver(Collider collider) {
    if (collider == null || collider.attachedRigidbody != this.rigidbody3D) {
      fsm.ChangeState(States.Out);
    }
  }

  void Over_Exit() {
    TortanorTargeter.Instance.PointerOver -= Over_PointerOver;
    this.ringBigVisible.Value = false;
  }

  // Selected

  void Selected_Enter() {
    rayFollower.enabled = true;
    this.hasInteracted = true;
  }

  void Selected_Update() {
    if (GvrController.ClickButtonUp) {
      // With its own colliders off, the release ray cannot stop on the flame itself; Selected_Exit
      // turns both colliders back on.
      triggerCollider.enabled = false;
      rayCollider.enabled = false;
      RaycastHit hitInfo;
      // The inverted mask lets the ray hit every layer except TortanorCaveCollider, out to 1000
      // units.
      int layerMask = LayerMask.GetMask("TortanorCaveCollider");
      layerMask = ~layerMask;
      if (Physics.Raycast(rayFollower.Ray, out hitInfo, 1000f, layerMask)) {
        TortanorTrigger controller = null;
        if (hitInfo.collider.CompareTag("TortanorTrigger")) {
          controller = hitInfo.collider.attachedRigidbody.GetComponent<TortanorTrigger>();
        }
              
        // Ignite decides whether the trigger takes this flame. A refusal or a miss sends the flame
        // back to Over.
        if (controller != null && controller.Ignite(this)) {
          consumedTarget = controller;
          fsm.ChangeState(States.Caught);
        }
        else {
          fsm.ChangeState(States.Over);
        }
      } else {
        fsm.ChangeState(States.Over);
      }
    }
    else if (GvrController.ClickButton){
      RaycastHit hitInfo;
      int layerMask = LayerMask.GetMask("TortanorCaveCollider");
      layerMask = ~layerMask;
      if (Physics.Raycast(rayFollower.Ray, out hitInfo, 1000f, layerMask)) {
        TortanorTrigger controller = null;
        if (hitInfo.collider.CompareTag("TortanorTrigger")) {
          controller = hitInfo.collider.attachedRigidbody.GetComponent<TortanorTrigger>();
        }
              
        if (controller != null) {
          controller.FlameOver();
        }
      }
    }
  }

  void Selected_OnTrigggerEnter(Collider collider) {
    if (!collider.CompareTag("TortanorTrigger")) {
      return;
    }
    // Expects any collider tagged TortanorTrigger to have an attached rigidbody carrying a
    // TortanorTrigger.
    TortanorTrigger controller = collider.attachedRigidbody.GetComponent<TortanorTrigger>();
    if (controller.Ignite(this)) {
      consumedTarget = controller;
      fsm.ChangeState(States.Caught);
    }
  }

  void Selected_Exit() {
    triggerCollider.enabled = true;
    rayCollider.enabled = true;
    rayFollower.enabled = false;
  }

  // Caught

  void Caught_Enter() {
    // Both colliders are switched off again here after Selected_Exit turned them on.
    rayCollider.enabled = false;
    triggerCollider.enabled = false;
    follower.SetTarget(consumedTarget.transform.position);
  }

  void Caught_Update() {
    if (follower.SqrDistToTarget < thresSqrDistToTarget) {
      fsm.ChangeState(States.Consumed);
    }
  }

  void Consumed_Enter() {
    this.InConsumedPosition.Dispatch();
    glow.gameObject.SetActive(false);
    pxSpit.gameObject.SetActive(false);
    // Consumed flames are disposed through the same completion method as timed-out ones.
    DOVirtual.DelayedCall(6f, this.TimedOut_Complete);  
  }

  void Consumed_Update() {
    // The follow target is refreshed every frame, so the flame stays with the trigger if the
    // trigger moves.
    follower.SetTarget(consumedTarget.transform.position);
  }

  void TimedOut_Enter() {
    rayCollider.enabled = false;
    triggerCollider.enabled = false;
    glow.gameObject.SetActive(false);
    // Stops the spit particles looping for the 2 seconds before disposal.
    pxSpit.loop = false;
    DOVirtual.DelayedCall(2f, this.TimedOut_Complete);  
  }

  void TimedOut_Complete() {
    TortanorFlameManager.Instance.DisposeFlame(this);
  }
}
