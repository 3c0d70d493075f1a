using UnityEngine;

/// <summary>
/// Vertical slider: while its trigger is selected, the pointer ray is projected onto a plane facing
/// the camera and moves the trigger up and down within the limits.
/// </summary>
public class TortanorVertSlider : MonoBehaviour, IRayListener {

  public float minY;
  public float maxY;
  private TortanorTrigger trigger;
  private SmoothFollow follower;
  private Plane plane;
  private Vector3 startPos;

  public event System.Action<float> Changed;

  private Vector3 origin;

  private float t;

  private void Awake() {
    startPos = this.transform.position;
    trigger = GetComponentInChildren<TortanorTrigger>();
    follower = trigger.GetComponent<SmoothFollow>();
    origin = this.transform.position;
    // The limits are measured from the trigger's start height, which overwrites the value stored
    // above.
    startPos = trigger.transform.position;
    Vector3 normal = Camera.main.transform.position - this.transform.position;
    normal.Normalize();
    this.plane = new Plane(normal, origin);
    this.transform.forward = normal*-1;
    trigger.state.Bind((state) => {
      // Selecting the trigger enables the slider, which also adds the ray listener through
      // OnEnable. Update disables it, and OnDisable removes the listener, once the trigger is no
      // longer Selected and the follower has come to rest.
      if (state == TortanorTrigger.States.Selected) enabled = true;
    });
    enabled = trigger.state.Value == TortanorTrigger.States.Selected;
  }

  void OnEnable() {
    Controller.AddRayListener(this);
  }

  void OnDisable() {
    Controller.RemoveRayListener(this);
  }

  public void OnRayUpdated(Ray ray) {
    float distance;
    if (trigger.state.Value == TortanorTrigger.States.Selected && plane.Raycast(ray, out distance)) {
      Vector3 point = ray.GetPoint(distance);
      Vector3 target = this.transform.position;
      target.y = Mathf.Clamp(point.y, startPos.y+minY, startPos.y+maxY);
        follower.SetTargetPos(target);
    }
  }

  public void Update() {
    // Reports 0..1 from where the smoothed follower actually is, so Changed keeps firing while it
    // eases to its target, after a release too.
    float value = Mathf.InverseLerp(startPos.y+minY, startPos.y+maxY, follower.transform.position.y);
    if (value != t) {
      t = value;
      this.Changed.Dispatch(t);
    } else if (trigger.state.Value != TortanorTrigger.States.Selected) {
      enabled = false;
    }
  }

  public bool ShowLaserPointer {
    get { return false; }
  }
}
