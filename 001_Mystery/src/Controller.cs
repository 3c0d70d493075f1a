using System.Collections.Generic;
using MonsterLove.Data;
using UnityEngine;

/// <summary>
/// The app's VR controller: follows the Daydream controller's orientation, hands the pointer ray
/// to every ray listener each frame and shows the laser while one of them asks for it. Its
/// statics are the app's view of the controller; adding a listener needs a Controller in the
/// scene.
/// </summary>
public class Controller : MonoBehaviour {
    static Controller instance;

    public static PropertyStore<bool> rayActive = new PropertyStore<bool>(false);
    public static PropertyStore<bool> popupButtonMenuActive = new PropertyStore<bool>(false);

    public GameObject controllerModel;

    readonly List<IRayListener> rayListeners = new List<IRayListener>();

    public Ray Ray {
        get { return new Ray(transform.position, transform.forward); }
    }

    /// <summary>
    /// The touch position with (0, 0) at the bottom left of the pad and (1, 1) at the top right.
    /// </summary>
    public static Vector2 PadXY {
        get { return new Vector2(GvrController.TouchPos.x, 1f - GvrController.TouchPos.y); }
    }

    /// <summary>
    /// The touch position from (-1, -1) to (1, 1), centred on the pad.
    /// </summary>
    public static Vector2 PadUnitCircle {
        get { return PadXY * 2f - Vector2.one; }
    }

    public static bool Connected {
        get { return GvrController.State == GvrConnectionState.Connected; }
    }

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this) instance = null;
    }

    void Update() {
        transform.localRotation = GvrController.Orientation;

        Ray ray = Ray;
        bool showLaser = false;
        foreach (IRayListener listener in rayListeners.ToArray()) {
            listener.OnRayUpdated(ray);
            showLaser |= listener.ShowLaserPointer;
        }
        rayActive.Value = showLaser;
    }

    public static void AddRayListener(IRayListener listener) {
        instance.rayListeners.Add(listener);
    }

    public static void RemoveRayListener(IRayListener listener) {
        if (instance != null) instance.rayListeners.Remove(listener);
    }

    /// <summary>
    /// Hides the stock controller model, for scenes that show their own.
    /// </summary>
    public static void HideControllerModel() {
        if (instance != null && instance.controllerModel != null) instance.controllerModel.SetActive(false);
    }

    public static void SetVisible(bool visible) {
        if (instance != null) instance.gameObject.SetActive(visible);
    }
}
