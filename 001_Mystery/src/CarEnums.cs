/// <summary>
/// Enumerations for car input effects, LFO wave shapes and tutorial steps.
/// </summary>
[System.Serializable]
public enum CarInputEffect
{
    build_on,
    drum_break_on,
    delay_on,
    organ_filter_on,
    solo_synth_on,
    glitcher_on,
    synth_filter_on,
}

public enum CarLFOType { triangle, saw, square, sine }

/// <summary>
/// TUT_NOT_STARTED at -1 and TUT_TRANSITION at 99 sit outside the run 0 to 8 that starts at
/// TUT_CLICK.
/// </summary>
public enum CarTutorialState
{
    TUT_NOT_STARTED = -1,
    TUT_CLICK = 0,
    TUT_HOLD,
    TUT_RELEASE,
    TUT_MOVE_THUMB,
    TUT_HOLD_ROTATE,
    TUT_END,
    TUT_LAP_COMPLETE,
    TUT_LOOK_AT_CONTROLLER,
    TUT_BLANK,
    TUT_TRANSITION = 99
}
