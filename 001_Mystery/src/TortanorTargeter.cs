using System;
using UnityEngine;

/// <summary>
/// Scene singleton that casts the controller ray each frame and reports the collider it points at
/// through PointerOver, null when it points at nothing. showLaser asks for the laser pointer.
/// </summary>
public class TortanorTargeter : MonoBehaviour, IRayListener {
    public static bool showLaser;
    public static TortanorTargeter Instance { get; private set; }

    public float maxDistance = 1000f;

    public event Action<Collider> PointerOver;

    void Awake() {
        Instance = this;
    }

    void OnDestroy() {
        if (Instance == this) Instance = null;
    }

    void OnEnable() {
        Controller.AddRayListener(this);
    }

    void OnDisable() {
        Controller.RemoveRayListener(this);
    }

    public void OnRayUpdated(Ray ray) {
        RaycastHit hit;
        PointerOver.Dispatch(Physics.Raycast(ray, out hit, maxDistance) ? hit.collider : null);
    }

    public bool ShowLaserPointer {
        get { return showLaser; }
    }
}
