/*
 * Drives CarEffectSelector and CarControllerButtonUI through touch and click values set on
 * GvrController's static fields, stepping frames with Player. Every object is a child of one
 * inactive root, so all the components start together when the root is switched on after wiring.
 * Effect changes from both inputs are gathered in fx as pairs of index and on/off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static CarScene;

// The input UIs that came before the effect ring, as a scene that still holds them would run.
public class CarOlderInputTests {
    readonly GameObject root;
    readonly List<(int, bool)> fx = new List<(int, bool)>();

    public CarOlderInputTests() {
        Player.Reset();
        root = new GameObject("Controls");
        root.SetActive(false);
    }

    GameObject Rendered(string name) {
        GameObject go = Child(root, name);
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit"));
        return go;
    }

    CarEffectSelector Selector(GameObject controller) {
        GameObject cube = Child(root, "Cube");
        // Stays inactive when the root is switched on, so this source object runs no CarEffectCube
        // code of its own.
        cube.SetActive(false);
        cube.AddComponent<BoxCollider>();
        cube.AddComponent<CarEffectCube>();
        GameObject pointer = Child(root, "ControllerCollider");
        pointer.AddComponent<SphereCollider>().isTrigger = true;
        // The Rigidbody lets the trigger sphere raise trigger events against the cubes' colliders,
        // since Unity needs one on at least one side.
        pointer.AddComponent<Rigidbody>();
        var selector = Child(root, "Selector").AddComponent<CarEffectSelector>();
        selector.source = cube;
        selector.controller = controller;
        selector.controllerCollider = pointer;
        selector.colliderIndicator = Child(root, "Indicator");
        selector.progressRing = Rendered("Progress");
        selector.fxChange += (i, on) => fx.Add((i, on));
        root.SetActive(true);
        Player.Step();
        return selector;
    }

    [Fact]
    public void CarEffectSelectorLocksTheCubesTouchedOnClickAndDropsThemOnRelease() {
        GameObject controller = Child(root, "Controller");
        controller.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        CarEffectSelector selector = Selector(controller);

        GvrController.IsTouching = true;
        // A touch at the pad's centre makes the selector list four cubes.
        GvrController.TouchPos = new Vector2(0.5f, 0.5f);
        Player.Step();
        Assert.Equal(4, selector.sels.Count);
        List<GameObject> cubes = new List<GameObject>(selector.sels);
        // Moving the controller onto cube 0 makes it the touched one, index 0.
        controller.transform.position = cubes[0].transform.position;
        Player.Step();
        Assert.Equal(new[] { 0 }, selector.fx);
        // The touched cube spins about its own axis without a jump, whatever the controller's yaw.
        for (int i = 0; i < 90; i++) {
            float last = cubes[0].transform.localEulerAngles.y;
            Player.Step();
            // Adding 540, taking the remainder and subtracting 180 brings the frame's change into
            // [-180, 180): going from 355 to 3 gives (3 - 355 + 540) % 360 - 180 = 8, which lies
            // inside 0 to 10.
            Assert.InRange((cubes[0].transform.localEulerAngles.y - last + 540f) % 360f - 180f, 0f, 10f);
        }

        GvrController.ClickButton = true;
        // A 0.6 second hold selects cube 0's effect and destroys the other cubes, which then test
        // false through Unity's object check.
        Player.Run(0.6f);
        Assert.Equal(new[] { (0, true) }, fx);
        Assert.True(cubes[0]);
        Assert.False(cubes[1]);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        // Releasing turns the effect off and clears every cube, cube 0 included.
        Player.Run(0.6f);
        Assert.Equal(new[] { (0, true), (0, false) }, fx);
        Assert.Empty(selector.sels);
        Assert.False(cubes[0]);
    }

    [Fact]
    public void CarEffectSelectorSidePressAdvancesTheSectionOnceItsProgressIsFull() {
        CarEffectSelector selector = Selector(Child(root, "Controller"));
        var side = new List<bool>();
        int advances = 0;
        selector.sideButtonState += side.Add;
        selector.sectionAdvance += () => advances++;

        GvrController.IsTouching = true;
        // A touch at x 0.9 counts as the side press; the progress ring shows, but nothing advances
        // until the progress is full.
        GvrController.TouchPos = new Vector2(0.9f, 0.5f);
        Player.Step();
        Player.Step();
        Assert.True(selector.progressRing.activeSelf);
        Assert.Equal(0, advances);
        // Once the progress is set to 1, two frames give exactly one advance and one true side
        // state.
        selector.SetSectionProgress(1f);
        Player.Step();
        Player.Step();
        Assert.Equal(1, advances);
        Assert.Equal(new[] { true }, side);
    }

    [Fact]
    public void CarButtonUISideClicksAndHoldsThePointedHotspotsEffect() {
        Child(root, "Controller").AddComponent<Controller>();
        var ui = Child(root, "ButtonUI").AddComponent<CarControllerButtonUI>();
        ui.pitchGuide = Rendered("PitchGuide");
        ui.rollGuide = Rendered("RollGuide");
        ui.paddle = Rendered("Paddle");
        for (int i = 0; i < 2; i++) {
            ui.effectHotspots.Add(Child(root, "Hotspot" + i).AddComponent<CarEffectHotspot>());
            ui.effectIndicators.Add(Rendered("Indicator" + i).AddComponent<CarEffectIndicator>());
        }
        var sides = new List<int>();
        ui.fxChange += (i, on) => fx.Add((i, on));
        ui.sideClick += sides.Add;
        root.SetActive(true);
        Player.Step();

        GvrController.IsTouching = true;
        // Touching at 0.9 while clicking reports a side click for 1.
        GvrController.TouchPos = new Vector2(0.9f, 0.5f);
        GvrController.ClickButton = true;
        Player.Step();
        Assert.Equal(new[] { 1 }, sides);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        // Pointing at hotspot 1 without touching turns the controller's ray on.
        ui.effectHotspots[1].pointed = 1f;
        Player.Step();
        Assert.True(Controller.rayActive.Value);

        GvrController.ClickButton = true;
        // Holding the click for 0.5 seconds selects effect 1, turns the ray off and scales
        // indicator 1 to 1.2 in x, checked to two decimal places.
        Player.Run(0.5f);
        Assert.Equal(new[] { (1, true) }, fx);
        Assert.False(Controller.rayActive.Value);
        Assert.Equal(1.2f, ui.effectIndicators[1].transform.localScale.x, 2);
        GvrController.ClickButton = false;
        Player.Step();
        Assert.Equal(new[] { (1, true), (1, false) }, fx);
    }
}
