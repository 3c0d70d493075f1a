// Stand-in for the Google VR SDK: GvrController is the Daydream controller, a device whose state
// the host (a test, the example) sets. Down and Up flags follow the held buttons and the touch,
// or are set directly, and last one frame.
using UnityEngine;
using UnityEngine.StandIn;

public static class GvrController {
    static bool clickButton, appButton, isTouching;

    static GvrController() {
        World.FrameEnded += EndFrame;
        World.ResetStatics += Clear;
        Clear();
    }

    public static GvrConnectionState State { get; set; }
    public static Quaternion Orientation { get; set; }
    public static Vector3 Gyro { get; set; }
    public static Vector3 Accel { get; set; }
    public static Vector2 TouchPos { get; set; }

    public static bool ClickButton {
        get => clickButton;
        set { if (value != clickButton) { if (value) ClickButtonDown = true; else ClickButtonUp = true; } clickButton = value; }
    }
    public static bool ClickButtonDown { get; set; }
    public static bool ClickButtonUp { get; set; }

    public static bool AppButton {
        get => appButton;
        set { if (value != appButton) { if (value) AppButtonDown = true; else AppButtonUp = true; } appButton = value; }
    }
    public static bool AppButtonDown { get; set; }
    public static bool AppButtonUp { get; set; }

    public static bool IsTouching {
        get => isTouching;
        set { if (value != isTouching) { if (value) TouchDown = true; else TouchUp = true; } isTouching = value; }
    }
    public static bool TouchDown { get; set; }
    public static bool TouchUp { get; set; }

    static void EndFrame() {
        ClickButtonDown = ClickButtonUp = AppButtonDown = AppButtonUp = TouchDown = TouchUp = false;
    }

    static void Clear() {
        EndFrame();
        clickButton = appButton = isTouching = false;
        State = GvrConnectionState.Disconnected;
        Orientation = Quaternion.identity;
        Gyro = Accel = Vector3.zero;
        TouchPos = Vector2.zero;
    }
}
