/*
 * Assembles the menu scene in code and then steers the controller ray and click through
 * GvrController and Player steps. It checks the menu's title, panels, buttons, transition, scene
 * loads and audio. BuildMenu wires the view model, views and buttons under an inactive root and
 * wakes them together, while PointAt aims from the origin at one button for a single step. The
 * constructor hooks the log and scene-loaded events into per-test lists that the assertions read,
 * and it resets the static values the menu reads. OpenThrough is shared by the tests that press a
 * button and then wait out the transition.
 */
using System.Collections.Generic;
using CinemaDirector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The menu scene: its view model, views, buttons, transition and audio.
public class MenuTests {
    readonly List<string> loaded = new List<string>();
    readonly List<string> log = new List<string>();

    MenuManager manager;
    MenuTransitionManager transition;
    MenuExperiencesView experiences;
    MenuCreditsView credits;
    MenuExpButton carButton;
    TextMeshProUGUI title;
    AudioSource drone, hover;

    public MenuTests() {
        Player.Reset();
        Main.firstTime = false;
        // A known fade time before each test; the transition test checks how it changes from this
        // value.
        ScreenFader.FADE_TIME = 1f;
        // Analytics events are checked as log messages, so every logged message is kept.
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        SceneManager.sceneLoaded += (scene, mode) => {
            loaded.Add(scene.name);
            // Only the boot scene gets an object here: a Bootloader, built inactive so that its
            // loadingText is set before it wakes. The tests expect the boot scene and then the
            // chosen scene in loaded.
            if (scene.name != Main.BootScene) return;
            var boot = new GameObject("Bootloader");
            boot.SetActive(false);
            boot.AddComponent<Bootloader>().loadingText = new GameObject("LoadingText").AddComponent<TextMeshProUGUI>();
            boot.SetActive(true);
        };
    }

    static T Make<T>(string name, Transform parent = null) where T : Component {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Buttons start cyan, the colour the hover tests expect back, and each gets a BoxCollider so
    /// the controller ray can hit it.
    /// </summary>
    static T Button<T>(string name, Transform parent, Vector3 position) where T : Component {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = position;
        go.AddComponent<Image>().color = Color.cyan;
        go.AddComponent<BoxCollider>();
        return go.AddComponent<T>();
    }

    // Points the controller at a button (null: away from them all) for a frame, clicking if asked.
    static void PointAt(Component button, bool click = false) {
        // The controller sits at the origin, so LookRotation toward the button's position aims
        // straight at it. Null looks along -z, behind every button, since all of them sit at z 5.
        GvrController.Orientation = Quaternion.LookRotation(button != null ? button.transform.position : -Vector3.forward);
        // The click lasts for this one step only.
        GvrController.ClickButton = click;
        Player.Step();
        GvrController.ClickButton = false;
    }

    // The menu scene as the engine loads it.
    void BuildMenu() {
        Make<Controller>("Controller");
        Make<CurvedUIRaySensor>("RaySensor");
        var eventSystem = Make<EventSystem>("EventSystem");
        eventSystem.gameObject.AddComponent<CurvedUIInputModule>();

        var audioGo = new GameObject("MenuAudio");
        // The audio object is wired while inactive, so drone, click and hover are set before
        // MenuAudio wakes.
        audioGo.SetActive(false);
        var audio = audioGo.AddComponent<MenuAudio>();
        drone = audio.drone = Make<AudioSource>("Drone", audioGo.transform);
        audio.click = Make<AudioSource>("Click", audioGo.transform);
        hover = audio.hover = Make<AudioSource>("Hover", audioGo.transform);
        audioGo.SetActive(true);

        var root = new GameObject("Menu");
        root.SetActive(false);
        transition = root.AddComponent<MenuTransitionManager>();
        transition.menu = root.transform;
        transition.transitionCutscene = Make<Cutscene>("Transition");
        // OpenThrough waits out this 4 s transition cutscene; the 0 s show cutscene makes the
        // reveal immediate once it starts.
        transition.transitionCutscene.duration = 4f;
        transition.showMenuCutscene = Make<Cutscene>("ShowMenu");
        transition.showMenuCutscene.duration = 0f;

        manager = root.AddComponent<MenuManager>();
        manager.transitionManager = transition;
        var view = root.AddComponent<MenuView>();
        view.viewModel = manager;
        title = view.title = Make<TextMeshProUGUI>("Title", root.transform);

        experiences = Make<MenuExperiencesView>("Experiences", root.transform);
        experiences.viewModel = manager;
        // Buttons sit 5 units ahead, spread along x (car in the centre, tutorial to the right,
        // credits to the left), so PointAt can single one out; Back sits above them in the credits
        // panel.
        carButton = Button<MenuExpButton>("Car", experiences.transform, new Vector3(0, 0, 5));
        carButton.sceneID = SceneID.Car;
        carButton.scaleFactor = 1.2f;
        carButton.description = Make<TextMeshProUGUI>("Description", carButton.transform);
        carButton.description.color = new Color(1f, 0.5f, 0f, 1f);
        experiences.btnTutorial = Button<MenuOptionBtn>("Tutorial", experiences.transform, new Vector3(2, 0, 5));
        experiences.btnCredits = Button<MenuOptionBtn>("Credits", experiences.transform, new Vector3(-2, 0, 5));

        credits = Make<MenuCreditsView>("Credits", root.transform);
        credits.viewModel = manager;
        credits.backButton = Button<MenuOptionBtn>("Back", credits.transform, new Vector3(0, 2, 5));
        root.SetActive(true);
    }

    [Fact]
    public void TheTitleAndVisibilityMirrorTheMenuState() {
        BuildMenu();
        Player.Step();
        Assert.Equal("Musical Journeys", title.text);

        // Setting visible toggles the manager's GameObject at once, without a step.
        manager.visible.Value = false;
        Assert.False(manager.gameObject.activeSelf);
        manager.visible.Value = true;
        Assert.True(manager.gameObject.activeSelf);
    }

    // Presses a button after the reveal; returns the fade time while the transition plays.
    float OpenThrough(System.Func<Component> button) {
        BuildMenu();
        // 1.5 s is past the 1 s reveal, so the button can be hit.
        Player.Run(1.5f);
        PointAt(button(), click: true);
        // One more step after the click before the fade time is read, so that the transition has
        // begun.
        Player.Step();
        float fadeDuring = ScreenFader.FADE_TIME;
        // The click plus 3.5 s is still inside the 4 s transition, so nothing has loaded yet; one
        // more second passes its end.
        Player.Run(3.5f);
        Assert.Empty(loaded);
        Player.Run(1f);
        return fadeDuring;
    }

    [Fact]
    public void PressingAnExperienceOpensItsSceneAfterTheTransition() {
        float fadeDuring = OpenThrough(() => carButton);

        // The fade time is 2 during the transition and 4 after it, changed from the 1 set in the
        // constructor. By then the drone is silent and the boot scene has loaded before Car.
        Assert.Equal(2f, fadeDuring);
        Assert.Equal(4f, ScreenFader.FADE_TIME);
        Assert.Equal(0f, drone.volume);
        Assert.Equal(new[] { "Boot", "Car" }, loaded);
        Assert.Contains("Analytics event openScene {param=Car}", log);
    }

    [Fact]
    public void TheTutorialButtonOpensTheTutorial() {
        OpenThrough(() => experiences.btnTutorial);

        Assert.Equal(new[] { "Boot", "Tutorial" }, loaded);
        Assert.Contains("Analytics event openScene {param=Tutorial}", log);
    }

    [Fact]
    public void CreditsSwitchPanelsAndTitleAndBackRestoresThem() {
        BuildMenu();
        Player.Step();
        Assert.False(credits.gameObject.activeSelf);

        // The click switches the panels and the title within its own step.
        PointAt(experiences.btnCredits, click: true);
        Assert.True(credits.gameObject.activeSelf);
        Assert.False(experiences.gameObject.activeSelf);
        Assert.Equal("Credits", title.text);
        Assert.Contains("Analytics event openCredits {param=credits}", log);

        PointAt(credits.backButton, click: true);
        Assert.False(credits.gameObject.activeSelf);
        Assert.True(experiences.gameObject.activeSelf);
        Assert.Equal("Musical Journeys", title.text);
    }

    [Fact]
    public void HoveringButtonsScalesTintsAndFadesTheDescription() {
        BuildMenu();
        Player.Run(1.5f);
        var image = carButton.GetComponent<Image>();
        var description = carButton.description;
        // The description starts fully transparent.
        Assert.Equal(0, description.faceColor.a);

        PointAt(carButton);
        // Hovering applies the scaleFactor of 1.2 and tints the image white at once, and the hover
        // sound plays.
        Assert.Equal(Vector3.one * 1.2f, carButton.transform.localScale);
        Assert.Equal(Color.white, image.color);
        Assert.True(hover.isPlaying);
        Player.Run(0.3f);
        // After 0.3 s the description's face colour has reached its full colour.
        Assert.Equal((Color32)description.color, description.faceColor);

        // Moving away restores the scale and colour at once, but the description fades over time:
        // still partly visible at 0.6 s and gone by 1.3 s.
        PointAt(null);
        Assert.Equal(Vector3.one, carButton.transform.localScale);
        Assert.Equal(Color.cyan, image.color);
        Player.Run(0.6f);
        Assert.InRange(description.faceColor.a, 1, 254);
        Player.Run(0.7f);
        Assert.Equal(0, description.faceColor.a);

        var option = experiences.btnCredits;
        // Option buttons use their own scaleFactor and overColor.
        option.scaleFactor = 1.1f;
        option.overColor = Color.red;
        PointAt(option);
        Assert.Equal(Vector3.one * 1.1f, option.transform.localScale);
        Assert.Equal(Color.red, option.GetComponent<Image>().color);
        PointAt(null);
        Assert.Equal(Vector3.one, option.transform.localScale);
        Assert.Equal(Color.cyan, option.GetComponent<Image>().color);
    }

    [Fact]
    public void TheMenuIsParkedAndRevealedOneSecondAfterStart() {
        BuildMenu();
        bool shown = false;
        transition.showMenuCutscene.CutsceneFinished += (sender, e) => shown = true;

        // Until about 1 s the menu sits at (0, 100000, 0) and the show cutscene has not finished;
        // by 1.05 s it has.
        Player.Run(0.95f);
        Assert.Equal(new Vector3(0, 100000, 0), transition.menu.localPosition);
        Assert.False(shown);
        Player.Run(0.1f);
        Assert.True(shown);
    }

    [Fact]
    public void MenuAudioKeepsItsFirstInstanceAndLogsWithoutOne() {
        // With no MenuAudio alive, Hover logs a message beginning "Tried to".
        MenuAudio.Hover();
        Assert.Contains(log, m => m.StartsWith("Tried to"));

        BuildMenu();
        var second = Make<MenuAudio>("MenuAudio2");
        Player.Step();
        // The second MenuAudio has been destroyed, which Unity's object comparison reports as
        // false; sounds still play through the first one.
        Assert.False(second);
        MenuAudio.Hover();
        Assert.True(hover.isPlaying);

        SceneManager.LoadScene("Car");
        Player.Step();
        // The drone survives loading another scene.
        Assert.True(drone);
    }
}
