/*
 * Checks the start-up flow. The Boot scene, which the constructor's sceneLoaded handler fills with
 * a Bootloader and its loading text, moves on to Menu directly on the first launch and goes
 * through Boot with a LOADING text on later ones. It also checks HideOnFirstLaunch's show rules
 * and how PropertyStore reports binding and assignment. The name of every loaded scene is recorded
 * in order in loaded.
 */
using System.Collections.Generic;
using MonsterLove.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class BootTests {
    readonly List<string> loaded = new List<string>();
    TextMeshProUGUI loadingText;

    public BootTests() {
        Player.Reset();
        // firstTime is static, so it is set back to true and each test starts as a first launch.
        Main.firstTime = true;
        SceneManager.sceneLoaded += (scene, mode) => {
            loaded.Add(scene.name);
            // A new Bootloader is built on every load of Boot, so loadingText always points at the
            // newest one.
            if (scene.name == Main.BootScene) BuildBootScene();
        };
    }

    // The boot scene as the engine loads it: the Bootloader with its loading text.
    void BuildBootScene() {
        var boot = new GameObject("Bootloader");
        boot.SetActive(false);
        var bootloader = boot.AddComponent<Bootloader>();
        loadingText = bootloader.loadingText = new GameObject("LoadingText").AddComponent<TextMeshProUGUI>();
        boot.SetActive(true);
    }

    void StepUntilLoaded(string scene) {
        // At most ten frames are stepped; if the scene never loads, the loop just ends and the
        // asserts that follow fail.
        for (int i = 0; i < 10 && !loaded.Contains(scene); i++) Player.Step();
    }

    [Fact]
    public void FirstLaunchGoesStraightToTheMenu() {
        SceneManager.LoadScene(Main.BootScene);
        StepUntilLoaded("Menu");

        Assert.Equal(new[] { "Boot", "Menu" }, loaded);
        Assert.Equal("", loadingText.text);
    }

    [Fact]
    public void AfterFirstLaunchAScenesOpensThroughTheLoadingScreen() {
        SceneManager.LoadScene(Main.BootScene);
        StepUntilLoaded("Menu");
        loaded.Clear();

        Main.LoadScene(SceneID.Car);
        // The first frame loads only Boot and clears firstTime; Car follows two frames later, once
        // the text has turned to LOADING.
        Player.Step();
        Assert.Equal(new[] { "Boot" }, loaded);
        Assert.False(Main.firstTime);

        Player.Step();
        Assert.Equal("", loadingText.text);
        Player.Step();
        Assert.Equal("LOADING", loadingText.text);
        Assert.Equal(new[] { "Boot", "Car" }, loaded);
        Assert.Equal("Car", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(true, true, false, true)]
    [InlineData(true, false, true, false)]
    [InlineData(false, true, false, false)]
    [InlineData(false, false, true, true)]
    public void HideOnFirstLaunchShowsByLaunchAndFlags(bool firstTime, bool showOnFirstLaunch, bool showNormally, bool shown) {
        Main.firstTime = firstTime;
        var go = new GameObject("Hint");
        go.SetActive(false);
        var hide = go.AddComponent<HideOnFirstLaunch>();
        hide.showOnFirstLaunch = showOnFirstLaunch;
        hide.showNormally = showNormally;
        go.SetActive(true);

        Player.Step();

        Assert.Equal(shown, go.activeSelf);
    }

    [Fact]
    public void PropertyStoreBindsWithTheCurrentValueAndReportsEveryAssignment() {
        var store = new PropertyStore<string>("a");
        var seen = new List<string>();
        System.Action<string> handler = seen.Add;

        // Bind reports the current "a" at once, assigning "a" again is still reported, and nothing
        // reaches the handler after Unbind.
        store.Bind(handler);
        store.Value = "a";
        store.Value = "b";
        store.Unbind(handler);
        store.Value = "c";

        Assert.Equal(new[] { "a", "a", "b" }, seen);
    }
}
