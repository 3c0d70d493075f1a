/*
 * Builds the fly scene by hand around one patch wrapper and checks how values sent into the patch
 * change the background, landscape, tree and crushers. The ocean and the waypoint track are also
 * tested, each on its own. The constructor resets the shared Player before each test. Build sets
 * up each component on an inactive object, so its fields are in place when the object is
 * activated. Send pushes a value into the patch and steps one frame, so the listeners have reacted
 * before any assertion.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class FlyTests {
    Hv_horizons_fly_LibWrapper heavy;
    RalsalixBinaryBackground background;
    RalsalixLandscape landscape;
    RalsalixCarCrushers crushers;
    ChangeTreeColors tree;

    public FlyTests() { Player.Reset(); }

    // A scene object: built inactive, set up as the scene holds it, then activated.
    static T Build<T>(string name, Action<T> setup) where T : Component {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    static Material Mat(Component c) => c.GetComponent<Renderer>().material;

    // The fly scene's patch and the visuals that follow it.
    void BuildFlyScene() {
        heavy = Build<Hv_horizons_fly_LibWrapper>("Heavy", h => { });
        background = Build<RalsalixBinaryBackground>("Background", b => {
            b.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            b.colorA = Color.black; b.colorB = Color.white; b.heavyWrapper = heavy;
        });
        landscape = Build<RalsalixLandscape>("Landscape", l => {
            l.xSteps = 4; l.zSteps = 4; l.material = new Material((Shader)null); l.heavyWrapper = heavy; l.background = background;
        });
        // The piston is left inactive as a template. With size 1 the crushers hold four pairs
        // built from it.
        var piston = new GameObject("Piston");
        piston.SetActive(false);
        crushers = Build<RalsalixCarCrushers>("Crushers", c => { c.heavyWrapper = heavy; c.pistonSource = piston; c.size = 1; });
        tree = Build<ChangeTreeColors>("Tree", t => {
            t.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            t.colorA = Color.black; t.colorB = Color.red; t.heavyWrapper = heavy;
        });
        Player.Step();
    }

    void Send(string name, float value) {
        // Patch.Of finds the wrapper's patch so that the value reaches every component listening
        // to that wrapper.
        Patch.hv_standin_send(Patch.Of(heavy), name, value);
        Player.Step();
    }

    [Fact]
    public void FlySceneMorphsFlashesAndCrushesOnItsPatchAndTheOceanMoves() {
        BuildFlyScene();
        var ocean = Build<RalsalixOcean>("Ocean", o => { o.xSteps = 4; o.zSteps = 4; o.material = new Material((Shader)null); o.speedScale = 1; });
        Player.Step();
        var waves = new MaterialPropertyBlock();
        ocean.GetComponent<Renderer>().GetPropertyBlock(waves);
        float phase = waves.GetFloatArray("phase")[0];

        Send("chord_play", 0f);
        Send("drum_play", 1f);
        // A drum hit turns the tree red at once.
        Assert.Equal(Color.red, Mat(tree).GetColor("_Color"));
        Player.Run(0.07f);
        Assert.Equal(4, crushers.crushers.Count);
        // 0.07 seconds after the hit, each piston pair is closed to within one unit.
        Assert.All(crushers.crushers, c => Assert.InRange(c.pistonA.transform.position.y - c.pistonB.transform.position.y, -1f, 1f));

        // A 90° roll sets the ocean's glitch direction x to -1.
        GvrController.Orientation = Quaternion.Euler(0, 0, 90);
        Player.Run(1.2f);
        Assert.Equal(Color.white, Mat(background).GetColor("_Color"));
        Assert.Equal(1f, Mat(landscape).GetFloat("_Morph"), 3);
        Assert.Equal(Color.white, Mat(landscape).GetColor("_BackgroundColor"));
        Assert.Equal(54, landscape.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Equal(Color.black, Mat(tree).GetColor("_Color"));
        // After 1.2 seconds the pistons are fully open again, at +100 and -100, and the tree is
        // back to black.
        Assert.Equal(100f, crushers.crushers[0].pistonA.transform.position.y, 2);
        Assert.Equal(-100f, crushers.crushers[0].pistonB.transform.position.y, 2);

        ocean.GetComponent<Renderer>().GetPropertyBlock(waves);
        // The ocean phase keeps moving forward every frame, more than 0.5 over this run.
        Assert.True(waves.GetFloatArray("phase")[0] > phase + 0.5f);
        Vector4 glitch = waves.GetVector("glitchDirection");
        Assert.Equal(-1f, glitch.x, 3);
    }

    [Fact]
    public void ADropSpeedsTheOceanUpOnce() {
        var ocean = Build<RalsalixOcean>("Ocean", o => { o.xSteps = 4; o.zSteps = 4; o.material = new Material((Shader)null); o.speedScale = 1; });
        Player.Step();
        ocean.OnDrop();
        Player.Run(3f);
        // One drop raises speedScale from 1 to 3 and no further within three seconds, and the
        // phase stays finite.
        Assert.Equal(3f, ocean.speedScale);
        var waves = new MaterialPropertyBlock();
        ocean.GetComponent<Renderer>().GetPropertyBlock(waves);
        Assert.True(float.IsFinite(waves.GetFloatArray("phase")[0]));
    }

    [Fact]
    public void ChordsOneToThreeTurnTheBackgroundBackAndEveryChordAddsToTheMorph() {
        BuildFlyScene();
        Send("chord_play", 0f);
        Player.Run(1.1f);
        Send("chord_play", 4f);
        Player.Run(1.1f);
        // Chord 4 leaves the background white, and chord 2, in the one-to-three range, turns it
        // back to black.
        Assert.Equal(Color.white, Mat(background).GetColor("_Color"));
        Send("chord_play", 2f);
        Player.Run(1.1f);
        Assert.Equal(Color.black, Mat(background).GetColor("_Color"));
        // Each of the three chords adds 1 to the morph, for a total of 3.
        Assert.Equal(3f, Mat(landscape).GetFloat("_Morph"), 3);
    }

    [Fact]
    public void DrumHitsAlternateAllCrushersAndTheEvenOnesAndAKickLeavesTheTree() {
        BuildFlyScene();
        Send("drum_play", 1f);
        Player.Run(1.2f);
        Send("drum_play", 0f);
        // A drum value of 0 leaves the tree black.
        Assert.Equal(Color.black, Mat(tree).GetColor("_Color"));
        Send("drum_play", 1f);
        Player.Run(0.07f);
        for (int i = 0; i < 4; i++)
            Assert.Equal(i % 2 == 0, crushers.crushers[i].pistonA.transform.position.y < 1f);
    }

    // A path of two waypoints under the section template, in the section's own space.
    static void Path(GameObject paths, string name, Vector3 from, Vector3 to) {
        var path = new GameObject(name);
        // false keeps local coordinates, so the waypoints stay in the section's own space.
        path.transform.SetParent(paths.transform, false);
        foreach (Vector3 p in new[] { from, to }) {
            var point = new GameObject("point");
            point.transform.SetParent(path.transform, false);
            point.transform.localPosition = p;
        }
    }

    [Fact]
    public void TrackCarriesTheCameraAlongEachSectionAndTakesTheSteeredExitAtAJunction() {
        // The seed makes the first step after the start a junction, which the assertions below
        // depend on.
        UnityEngine.Random.InitState(JunctionFirstSeed);
        var sky = Build<Sky>("Sky", s => s.width = 8);
        var paths = new GameObject("PATHS");
        Path(paths, "STRAIGHT_LONG", new Vector3(0, 0, -30), new Vector3(0, 0, 30));
        Path(paths, "STRAIGHT_JUNCTION", new Vector3(0, 0, -25), new Vector3(0, 0, 25));
        Path(paths, "LEFT", new Vector3(0, 0, -25), new Vector3(-20, 0, 20));
        Path(paths, "RIGHT", new Vector3(0, 0, -25), new Vector3(20, 0, 20));
        var creator = Build<SectionCreator>("Track", c => {
            c.container = new GameObject("Container");
            c.pathContainer = paths;
            c.junctionMeshNames = new[] { "SectionJunction" };
            c.straightMeshNames = new[] { "SectionStraight" };
            c.sky = sky;
            c.shMaterial = new Material((Shader)null);
        });
        var camera = new GameObject("Camera");
        var mover = Build<WorldMoverWaypoints>("Mover", m => { m.creator = creator; m.cameraContainer = camera; m.sectionDuration = 1f; m.steer = 1f; });
        Player.Step();

        Assert.Equal("SectionStraight", GameObject.Find("start0").GetComponent<MeshFilter>().sharedMesh.name);
        Assert.NotNull(GameObject.Find("start0").GetComponent<SHMeshChunk>());
        // The camera starts at the first waypoint of STRAIGHT_LONG.
        Assert.Equal(new Vector3(0, 0, -30), camera.transform.position);
        Assert.Equal(WorldSectionType.Junction, creator.nextSectionInfo.type);

        Player.Run(1.9f);
        // With steer at 1 the mover takes the right exit, and after 1.9 seconds it is in the
        // section named right2.
        Assert.Equal("right2", creator.currentSection.name);
        Assert.Equal(WorldSteerDirection.Right, mover.currentSteer);
        Assert.Equal(45f, camera.transform.eulerAngles.y, 2);
        Vector3 junction = GameObject.Find("straight1").transform.position;
        Vector3 expected = junction + Vector3.Lerp(new Vector3(0, 0, -25), new Vector3(20, 0, 20), mover.sectionProgress);
        // The camera follows a straight blend between the RIGHT path's two waypoints by
        // sectionProgress, offset by the junction's position, within one unit.
        Assert.InRange(Vector3.Distance(expected, camera.transform.position), 0f, 1f);

        Player.Run(0.2f);
        // After the turn, the untaken left section and the start section are removed, and the
        // junction stays.
        Assert.Null(GameObject.Find("left2"));
        Assert.Null(GameObject.Find("start"));
        Assert.NotNull(GameObject.Find("straight1"));
    }

    // A seed whose first step after the start is a junction.
    const int JunctionFirstSeed = 8;

    [Fact]
    public void AJunctionRefusesTheStraightExit() {
        var creator = new GameObject("Track").AddComponent<SectionCreator>();
        // A junction has no straight exit, so asking for one throws a UnityException.
        Assert.Throws<UnityException>(() => creator.offsetForChoice(WorldSectionType.Junction, WorldSectionType.Straight, PathChoice.Straight));
    }
}
