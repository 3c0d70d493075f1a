/// <summary>
/// The app's scenes. Menu buttons store the value as a number, so new values go at the end.
/// </summary>
public enum SceneID {
    Menu,
    Tutorial,
    Outlier,
    Car,
    Tortanor,
    Fly
}
