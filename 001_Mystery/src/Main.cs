using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens the app's scenes. On first launch the boot scene goes straight to the menu; after that a
/// scene is opened through the boot scene, which shows its loading screen and reports ready
/// before the scene that was asked for loads.
/// </summary>
public static class Main {
    public const string BootScene = "Boot";

    static readonly Dictionary<SceneID, string> sceneNames = new Dictionary<SceneID, string> {
        { SceneID.Menu, "Menu" },
        { SceneID.Tutorial, "Tutorial" },
        { SceneID.Outlier, "Outlier" },
        { SceneID.Car, "Car" },
        { SceneID.Tortanor, "Tortanor" },
        { SceneID.Fly, "Fly" },
    };

    public static bool firstTime = true;

    static SceneID? pendingScene;

    public static string SceneName(SceneID id) {
        return sceneNames[id];
    }

    public static void LoadScene(SceneID id) {
        if (firstTime && SceneManager.GetActiveScene().name == BootScene) {
            SceneManager.LoadScene(SceneName(id));
            return;
        }
        firstTime = false;
        pendingScene = id;
        SceneManager.LoadScene(BootScene);
    }

    public static void ReportBootloaderReady() {
        if (pendingScene == null) return;
        SceneID id = pendingScene.Value;
        pendingScene = null;
        SceneManager.LoadSceneAsync(SceneName(id));
    }
}
