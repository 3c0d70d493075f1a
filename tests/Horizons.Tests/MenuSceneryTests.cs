/*
 * Builds small menu scenes from bare GameObjects, drives them with Player steps and checks what
 * the menu's scenery components did to renderers, meshes, materials and shared input state. Each
 * test wires its components on an inactive object and activates it last, so they wake with every
 * field already set. The synapse tests share two helpers: BuildSynapses makes a chain of nodes and
 * edges, and FiringOrder watches which edges start firing step by step. Player and
 * Controller.rayActive are static, so the constructor resets them for each test that xUnit runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The menu's background and controller: synapses, ocean, laser ray, controller model, debug layouts.
public class MenuSceneryTests {
    /// <summary>
    /// xUnit makes a new instance for every test, so resetting here keeps one test's Player state,
    /// or a ray left active, from leaking into the next.
    /// </summary>
    public MenuSceneryTests() {
        Player.Reset();
        Controller.rayActive.Value = false;
    }

    static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    // A chain of nodes along z, one edge between each pair, as the menu scene holds them.
    static List<MenuSynapseEdge> BuildSynapses(int count, float intensity) {
        // The root stays inactive while the manager, nodes and edges are wired, so none of them
        // wakes until the final SetActive(true) activates them together.
        var root = new GameObject("Synapses");
        root.SetActive(false);
        var manager = root.AddComponent<MenuSynapseManager>();
        // The tests change only the reset component's defaultIntensity below, 0.5 against 0.9,
        // either side of the 0.8 crossover. They get random flashes or sweeps from it, so that
        // default, not this 1, is the intensity the manager runs with.
        manager.intensity = 1f;
        // A linear curve from (0,0) to (1,1) passes the intensity through unchanged.
        manager.intensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        manager.sweepDuration = 1f;
        manager.sweepPause = 1.5f;
        manager.doRandom = true;
        manager.sweepCrossover = 0.8f;
        root.AddComponent<MenuSynapseIntensityReset>().defaultIntensity = intensity;

        // Inactive template for the edges' line renderers; Line later tells those lines apart by
        // their end point.
        var linePrefab = new GameObject("Line");
        linePrefab.AddComponent<LineRenderer>();
        linePrefab.SetActive(false);
        var nodes = new List<MenuSynapse>();
        // The loop runs count + 1 times: a count of 10 gives nodes at z = 0..10, one more node
        // than there are edges.
        for (int i = 0; i <= count; i++) {
            var node = new GameObject("Node" + i);
            node.transform.SetParent(root.transform);
            node.transform.position = new Vector3(0, 0, i);
            node.AddComponent<MeshRenderer>();
            nodes.Add(node.AddComponent<MenuSynapse>());
            nodes[i].edges = new List<MenuSynapseEdge>();
            // Separate material instances, so a test can tell idle from fired by reference on the
            // node's MeshRenderer.
            nodes[i].materialIdle = new Material((Shader)null);
            nodes[i].materialFired = new Material((Shader)null);
        }
        var edges = new List<MenuSynapseEdge>();
        for (int i = 0; i < count; i++) {
            var edgeGo = new GameObject("Edge" + i);
            edgeGo.transform.SetParent(root.transform);
            var edge = edgeGo.AddComponent<MenuSynapseEdge>();
            edge.linePrefab = linePrefab;
            edge.nodeA = nodes[i];
            edge.nodeB = nodes[i + 1];
            edge.duration = 0.5f;
            edge.startWidth = 0.1f;
            // Each edge is registered on both of its end nodes.
            nodes[i].AddEdge(edge);
            nodes[i + 1].AddEdge(edge);
            edges.Add(edge);
        }
        root.SetActive(true);
        return edges;
    }

    /// <summary>
    /// The nodes sit at distinct z, so only one line can end at an edge's nodeB; Single throws if
    /// no line or more than one does.
    /// </summary>
    static LineRenderer Line(MenuSynapseEdge edge) =>
        Object.FindObjectsOfType<LineRenderer>().Single(l => l.GetPosition(1) == edge.nodeB.transform.position);

    [Fact]
    public void BelowTheCrossoverAShareOfEdgesFlashesAtRandomAndFades() {
        // Ten edges at intensity 0.5, below the 0.8 crossover.
        var edges = BuildSynapses(10, 0.5f);
        Player.Step();

        var fired = edges.Where(e => e.IsFired).ToList();
        // Half of the 10 edges fire on the first step: 0.5 × 10 = 5.
        Assert.Equal(5, fired.Count);
        Assert.Equal(fired[0].nodeA.materialFired, fired[0].nodeA.GetComponent<MeshRenderer>().sharedMaterial);
        LineRenderer line = Line(fired[0]);
        Assert.True(line.gameObject.activeSelf);

        // A quarter second is half of the 0.5 s edge duration, so the width of 0.1 has faded to
        // about 0.05 and the alpha to about 0.5; hence the ranges.
        Player.Run(0.25f);
        Assert.InRange(line.startWidth, 0.04f, 0.06f);
        Assert.InRange(line.startColor.a, 0.4f, 0.6f);

        // At most 60 steps for every flash to end. Afterwards the line is hidden, and the next
        // step fires a fresh set of five.
        for (int i = 0; i < 60 && edges.Any(e => e.IsFired); i++) Player.Step();
        Assert.False(line.gameObject.activeSelf);
        Player.Step();
        Assert.Equal(5, edges.Count(e => e.IsFired));
    }

    // Indices of the edges that start to fire in each of the next frames, nearest first.
    static List<int> FiringOrder(List<MenuSynapseEdge> edges, float seconds) {
        var order = new List<int>();
        // Seeds the previous state from the edges as they are now, so an edge already firing
        // before the first step does not count as a start.
        bool[] was = edges.Select(e => e.IsFired).ToArray();
        // t grows by 1/60 per step, so 1.2 seconds is about 72 steps; an edge that starts twice in
        // that time is listed twice.
        for (float t = 0; t < seconds; t += 1f / 60) {
            Player.Step();
            for (int i = 0; i < edges.Count; i++) {
                if (edges[i].IsFired && !was[i]) order.Add(i);
                was[i] = edges[i].IsFired;
            }
        }
        return order;
    }

    [Fact]
    public void AboveTheCrossoverSweepsFireEveryEdgeOnceInDepthOrder() {
        var edges = BuildSynapses(10, 0.9f);

        // At 0.9, above the crossover, each of the 10 edges starts exactly once within 1.2 s,
        // beginning at edge 6 and wrapping round to edge 5.
        Assert.Equal(new[] { 6, 7, 8, 9, 0, 1, 2, 3, 4, 5 }, FiringOrder(edges, 1.2f));

        var manager = edges[0].GetComponentInParent<MenuSynapseManager>();
        // With random flashes off and the intensity set to 0 on the manager itself, no edge may
        // start within a second.
        manager.doRandom = false;
        manager.intensity = 0f;
        Assert.Empty(FiringOrder(edges, 1f));
    }

    [Fact]
    public void TheOceanBuildsItsGridAndAdvancesItsWaves() {
        var sky = Make<Sky>("Sky");
        sky.width = 8;
        var go = new GameObject("Ocean");
        // The ocean stays inactive until xSteps, zSteps and sky are set.
        go.SetActive(false);
        var ocean = go.AddComponent<MenuOcean>();
        ocean.xSteps = 3;
        ocean.zSteps = 3;
        ocean.sky = sky;
        go.SetActive(true);
        Player.Step();

        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        // 24 vertices, indexed 0..23 in order, make eight triangles that share no vertex; a 3 by 3
        // point grid gives 2 × 2 cells of two triangles each.
        Assert.Equal(24, mesh.vertices.Length);
        Assert.Equal(Enumerable.Range(0, 24), mesh.triangles);
        // Every corner of a triangle carries that triangle's centre x and z as its uv, so all
        // three corners read the same value.
        for (int i = 0; i < 24; i += 3) {
            Vector3 centre = (mesh.vertices[i] + mesh.vertices[i + 1] + mesh.vertices[i + 2]) / 3;
            for (int k = 0; k < 3; k++) Assert.True(new Vector2(centre.x, centre.z) == mesh.uv[i + k]);
        }

        var block = new MaterialPropertyBlock();
        go.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        float[] before = block.GetFloatArray("phase");
        // Over a 0.1 s step each wave's phase must grow by 0.05 to 0.2, which is a speed between
        // 0.5 and 2 per second.
        Player.Step(0.1f);
        go.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        Assert.Equal(MenuOcean.WAVE_COUNT, before.Length);
        for (int i = 0; i < before.Length; i++) Assert.InRange(block.GetFloatArray("phase")[i] - before[i], 0.0499f, 0.2001f);
        // The ocean passes the sky's texture to the renderer as _Sky.
        Assert.Same(sky.skyTexture, block.GetTexture("_Sky"));
    }

    [Fact]
    public void TheControllerRayReachesCurvedUIAndTheLaserEndsAtWhatItHits() {
        var controller = Make<Controller>("Controller");
        var wall = Make<BoxCollider>("Wall");
        // A default unit box centred at x 5 has its near face at x 4.5, which is where the ray
        // should stop.
        wall.transform.position = new Vector3(5, 0, 0);
        var go = new GameObject("Laser");
        go.SetActive(false);
        var laser = go.AddComponent<CurvedUIRayVisualizer>();
        laser.controller = controller;
        LineRenderer line = laser.lineRender = Make<LineRenderer>("Line");
        Transform reticle = laser.reticle = new GameObject("Reticle").transform;
        laser.maxLength = 10f;
        go.SetActive(true);
        // No CurvedUIRaySensor exists yet, so the laser line and the reticle stay off.
        Player.Step();
        Assert.False(line.enabled);
        Assert.False(reticle.gameObject.activeSelf);

        var sensor = Make<CurvedUIRaySensor>("Sensor");
        // A yaw of 90 degrees turns the forward ray to +x, toward the wall.
        GvrController.Orientation = Quaternion.Euler(0, 90, 0);
        GvrController.ClickButton = true;
        Player.Step();
        Assert.True(new Vector3(1, 0, 0) == CurvedUIInputModule.CustomControllerRay.direction);
        Assert.True(CurvedUIInputModule.CustromControllerButtonDown);
        Assert.True(line.enabled);
        Assert.True(new Vector3(4.5f, 0, 0) == line.GetPosition(1));
        Assert.True(reticle.gameObject.activeSelf);
        Assert.True(new Vector3(4.5f, 0, 0) == reticle.position);

        // The click is still held, and ButtonDown is true only on the step the press begins.
        Player.Step();
        Assert.False(CurvedUIInputModule.CustromControllerButtonDown);
        // Space also counts as a press. Pointing along +z hits nothing, so the line runs the full
        // maxLength of 10 and the reticle hides.
        Input.PressKey(KeyCode.Space);
        GvrController.Orientation = Quaternion.identity;
        Player.Step();
        Assert.True(CurvedUIInputModule.CustromControllerButtonDown);
        Assert.True(new Vector3(0, 0, 10) == line.GetPosition(1));
        Assert.False(reticle.gameObject.activeSelf);

        // Disabling the sensor turns the line off again.
        sensor.enabled = false;
        Player.Step();
        Assert.False(line.enabled);
    }

    [Fact]
    public void TheMenuControllerModelFollowsTheControllerUntilHidden() {
        var controller = Make<Controller>("Controller");
        controller.controllerModel = new GameObject("StockModel");
        controller.transform.position = new Vector3(1, 1, 1);
        var sky = Make<Sky>("Sky");
        sky.width = 8;
        var go = new GameObject("MenuController");
        go.SetActive(false);
        var model = go.AddComponent<MenuCustomController>();
        model.controller = controller.gameObject;
        model.sourceSky = sky;
        model.targetMaterial = new Material((Shader)null);
        // The offset moves the model from the controller's (1,1,1) to the expected (1,0.5,1).
        model.offset = new Vector3(0, -0.5f, 0);
        go.SetActive(true);

        GvrController.Orientation = Quaternion.Euler(0, 30, 0);
        Player.Step();
        // Once the menu's own model follows the controller, the stock controller model is hidden.
        Assert.False(controller.controllerModel.activeSelf);
        Assert.True(new Vector3(1, 0.5f, 1) == go.transform.position);
        Assert.Equal(Quaternion.Euler(0, 30, 0), go.transform.rotation);
        // The sky's texture is set as the target material's _MatCap.
        Assert.Same(sky.skyTexture, model.targetMaterial.GetTexture("_MatCap"));

        model.Hide();
        controller.transform.position = Vector3.zero;
        Player.Step();
        // After Hide, x reads -99999 while y and z keep their last followed values, so moving the
        // controller no longer moves the model.
        Assert.True(new Vector3(-99999, 0.5f, 1) == go.transform.position);
    }

    [Fact]
    public void TheAppButtonCyclesTheDebugLayouts() {
        var debug = Make<MenuDebug>("Debug");
        GameObject[] parts = { debug.balls = new GameObject("Balls"), debug.sky = new GameObject("Sky"), debug.menu = new GameObject("Menu") };
        var layouts = new List<string>();
        // Four presses: each time the app button is raised for exactly one step, and the active
        // flags of balls, sky and menu are recorded as one string.
        for (int i = 0; i < 4; i++) {
            GvrController.AppButton = true;
            Player.Step();
            GvrController.AppButton = false;
            layouts.Add(string.Concat(parts.Select(p => p.activeSelf ? "1" : "0")));
        }
        // Each press shows only the next part, and the fourth shows all three.
        Assert.Equal(new[] { "100", "010", "001", "111" }, layouts);
    }
}
