// The start: plays the engine's part as a build of the app starts. It loads the boot scene,
// builds what that scene holds (the Bootloader and its loading text), prints each scene as it
// loads, and steps frames until the menu has loaded.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

static class Program {
    static int Main() {
        bool menuLoaded = false;
        SceneManager.sceneLoaded += (scene, mode) => {
            Console.WriteLine($"Scene loaded: {scene.name}");
            if (scene.name == global::Main.BootScene) BuildBootScene();
            if (scene.name == global::Main.SceneName(SceneID.Menu)) menuLoaded = true;
        };

        SceneManager.LoadScene(global::Main.BootScene);
        for (int frame = 0; frame < 600 && !menuLoaded; frame++) Player.Step();

        if (!menuLoaded) {
            Console.WriteLine("The menu did not load.");
            return 1;
        }
        Console.WriteLine($"Started in {Time.frameCount} frames.");
        return 0;
    }

    static void BuildBootScene() {
        var boot = new GameObject("Bootloader");
        boot.SetActive(false);
        var text = new GameObject("LoadingText");
        text.transform.SetParent(boot.transform);
        var bootloader = boot.AddComponent<Bootloader>();
        bootloader.loadingText = text.AddComponent<TextMeshProUGUI>();
        boot.SetActive(true);
    }
}
