/*
 * Enumerations and interfaces for the controller and input layer. The enums cover connection
 * state, error codes, events, keyboard errors and modes, recentering and safety regions. The
 * interfaces cover an arm model holder, an input module controller, a pointer hover handler and
 * scroll setting overrides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public enum GvrConnectionState
{
    /// <summary>
    /// Error is -1, so it sorts below Disconnected and is the only negative connection state.
    /// </summary>
    Error = -1,
    Disconnected = 0,
    Scanning = 1,
    Connecting = 2,
    Connected = 3,
}

public enum GvrErrorType
{
    None = 0,
    ControllerCreateFailed = 2,
    NoFrameAavilable = 3,
    /// <summary>
    /// Values jump from 3 to 1000000, so these codes are not a contiguous range and cannot be
    /// treated as an index.
    /// </summary>
    NoEventAvailable = 1000000,
    NoPropertyAvailable = 1000001,
}

public enum GvrEventType
{
    Invalid = -1,
    Recenter = 1,
    SafetyRegionExit = 2,
    SafetyRegionEnter = 3,
}

public enum GvrKeyboardError
{
    UNKNOWN = 0,
    SERVICE_NOT_CONNECTED = 1,
    NO_LOCALES_FOUND = 2,
    SDK_LOAD_FAILED = 3,
}

public enum GvrKeyboardInputMode
{
    DEFAULT = 0,
    NUMERIC = 1,
}

public enum GvrRecenterEventType
{
    Invalid = -1,
    RecenterEventRestart = 1,
    RecenterEventAligned = 2,
}

public enum GvrRecenterFlags
{
    None = 0,
}

public enum GvrSafetyRegionType
{
    None = 0,
    Cylinder = 1,
}

public interface IGvrArmModelReceiver
{
    GvrBaseArmModel ArmModel { get; set; }
}

public interface IGvrInputModuleController
{
    /// <summary>
    /// Exposes the event system and a shared raycast result list, plus helpers to find a common
    /// root object and the first raycast hit.
    /// </summary>
    EventSystem eventSystem { get; }
    List<RaycastResult> RaycastResultCache { get; }
    bool ShouldActivate();
    void Deactivate();
    GameObject FindCommonRoot(GameObject g1, GameObject g2);
    BaseEventData GetBaseEventData();
    RaycastResult FindFirstRaycast(List<RaycastResult> candidates);
}

/// <summary>
/// Extending IEventSystemHandler lets Unity's ExecuteEvents send hover calls to components that
/// implement it.
/// </summary>
public interface IGvrPointerHoverHandler : IEventSystemHandler
{
    void OnGvrPointerHover(PointerEventData eventData);
}

public interface IGvrScrollSettings
{
    bool InertiaOverride { get; }
    float DecelerationRateOverride { get; }
}
