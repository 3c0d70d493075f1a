/*
 * Tests the input and debug tools one component at a time. Each test builds its components through
 * Build, sets GvrController's static fields to pose the controller, steps the Player and then
 * checks what came out. The OSC tests bind a loopback UDP socket, point OSCHandler's Pd host and
 * port at it, and parse each datagram back into an address and a float. The touch-pad tests record
 * the hover and change callbacks into the hovers and changes lists in the order they fire.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mystery.Graphing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ToolsTests : IDisposable {
    /// <summary>
    /// Callback records as (index, on) pairs. xUnit makes a fresh instance for each test, so both
    /// lists start empty every time.
    /// </summary>
    readonly List<(int, bool)> hovers = new List<(int, bool)>(), changes = new List<(int, bool)>();

    /// <summary>
    /// Runs before each test, because the tests share static settings such as those on
    /// GvrController and OSCHandler.
    /// </summary>
    public ToolsTests() { Player.Reset(); }

    /// <summary>
    /// The component is added to an inactive GameObject and setup runs before activation. The
    /// fields setup assigns are therefore in place when Unity runs Awake and OnEnable on
    /// activation.
    /// </summary>
    static T Build<T>(string name, Action<T> setup) where T : Component {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    // ---- the OSC controller stream ----
    UdpClient pd;

    /// <summary>
    /// pd is only opened by ListenAsPd. Tests that never listen leave it null, and the ?. skips the
    /// close.
    /// </summary>
    public void Dispose() { pd?.Close(); }

    // A Pd listener on this machine, where the "Pd" client sends.
    void ListenAsPd() {
        // Port 0 lets the OS pick a free loopback port, and the 2000 ms timeout keeps a Receive
        // from blocking forever. The chosen port is read back and given to OSCHandler along with
        // the host.
        pd = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        pd.Client.ReceiveTimeout = 2000;
        OSCHandler.PdHost = IPAddress.Loopback.ToString();
        OSCHandler.PdPort = ((IPEndPoint)pd.Client.LocalEndPoint).Port;
    }

    // The frame's OSC messages: each address with its one float, rounded.
    List<(string, float)> Received() {
        // The 50 ms pause gives datagrams sent during the last step time to arrive before
        // Available is polled. The loop then drains every queued packet.
        Thread.Sleep(50);
        var messages = new List<(string, float)>();
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (pd.Available > 0) {
            byte[] p = pd.Receive(ref from);
            int n = p.Length;
            // Each packet is read as an OSC message with one float. The address is the bytes
            // before the first zero byte, and the argument is the last four bytes, assembled
            // big-endian as OSC requires. The value is rounded to 4 places so the expected floats
            // compare exactly.
            messages.Add((Encoding.ASCII.GetString(p, 0, Array.IndexOf(p, (byte)0)),
                (float)Math.Round(BitConverter.Int32BitsToSingle(p[n - 4] << 24 | p[n - 3] << 16 | p[n - 2] << 8 | p[n - 1]), 4)));
        }
        return messages;
    }

    [Fact]
    public void ConnectedControllerStreamsToPdEachFrame() {
        ListenAsPd();
        // DebugUserInput needs no fields set here.
        Build<DebugUserInput>("DebugInput", d => { });
        GvrController.State = GvrConnectionState.Connected;
        GvrController.Orientation = Quaternion.Euler(45, 270, 0);
        GvrController.IsTouching = true;
        GvrController.TouchPos = new Vector2(0.75f, 0.25f);
        GvrController.ClickButton = true;
        Player.Step();

        // Euler(45, 270, 0) and a touch at (0.75, 0.25) must arrive in one frame as pitch -0.5,
        // yaw 0.5 and both pad axes 0.5, in exactly this address order.
        Assert.Equal(new[] { ("/pitch", -0.5f), ("/roll", 0f), ("/yaw", 0.5f), ("/pad_x", 0.5f), ("/pad_y", 0.5f),
            ("/pad_touched", 1f), ("/pad_clicked", 1f) }, Received());
    }

    [Fact]
    public void NothingIsSentWhileDisconnectedAndNoPadPositionWithoutATouch() {
        ListenAsPd();
        Build<DebugUserInput>("DebugInput", d => { });
        // While the controller is not marked Connected, the step must send nothing at all.
        Player.Step();
        Assert.Empty(Received());

        GvrController.State = GvrConnectionState.Connected;
        Player.Step();
        // Once connected, a zero orientation and no touch give zeros for the angles and flags, and
        // /pad_x and /pad_y are left out entirely.
        Assert.Equal(new[] { ("/pitch", 0f), ("/roll", 0f), ("/yaw", 0f), ("/pad_touched", 0f), ("/pad_clicked", 0f) }, Received());
    }

    // ---- debug mute and graphs ----
    [Fact]
    public void DebugMuteSilencesTheListedSources() {
        var sources = new List<AudioSource> { new GameObject("A").AddComponent<AudioSource>(), new GameObject("B").AddComponent<AudioSource>() };
        // Only one step is taken before the check, so the listed sources are muted within the
        // first frame.
        Build<DebugCommands>("Debug", d => d.mutingGroups = sources);
        Player.Step();
        Assert.All(sources, s => Assert.True(s.mute));
    }

    [Fact]
    public void GraphRenderersLoadTheAssignedGraphOrDebugGraphsGraphByName() {
        var console = ScriptableObject.CreateInstance<GraphConsole>();
        // This is logged before any renderer exists. The DebugGraphRenderer with no GraphName set
        // is expected to find the graph under the name Double, with 2 as its latest point.
        DebugGraph.Log(2f, Color.white);
        var assigned = Build<GraphRenderer>("Graph", g => g.GraphConsole = console);
        var named = Build<DebugGraphRenderer>("DebugGraph", g => { });
        // A name with nothing logged under it leaves Graph null.
        var missing = Build<DebugGraphRenderer>("Missing", g => g.GraphName = "nothing logged");
        Player.Step();

        Assert.Same(console, assigned.Graph);
        Assert.Equal("Double", named.Graph.Name);
        Assert.Equal(2f, named.Graph.Points[named.Graph.Points.Count - 1].value);
        Assert.Null(missing.Graph);
    }

    // ---- tool selection on the touch pad ----
    static List<GameObject> Indicators() => new List<GameObject> { new GameObject("Tool0"), new GameObject("Tool1") };

    // The pad's touch at a point of PadXY (y up).
    static void Touch(float x, float y) {
        // Touch also marks the controller connected. y is flipped so callers give positions with y
        // up: Touch(0.5, 0.9) sets TouchPos to (0.5, 0.1).
        GvrController.State = GvrConnectionState.Connected;
        GvrController.IsTouching = true;
        GvrController.TouchPos = new Vector2(x, 1f - y);
    }

    /// <summary>
    /// Two indicators, both tools off, and the given hotspots in the same y-up coordinates that
    /// Touch takes.
    /// </summary>
    ToolSelector Selector(params Vector2[] hotspots) => Build<ToolSelector>("Tools", t => {
        t.ToolIndicators = Indicators();
        t.PadHotspots = new List<Vector2>(hotspots);
        t.ToolStatus = new List<bool> { false, false };
        t.OnToolHover = (i, on) => hovers.Add((i, on));
        t.OnToolChange = (i, on) => changes.Add((i, on));
    });

    [Fact]
    public void HoveringAndClickingAToolRaisesItsEventsAndScalesItsIndicator() {
        var tools = Selector(new Vector2(0.5f, 0.9f), new Vector2(0.9f, 0.5f));
        Touch(0.5f, 0.9f);
        Player.Step();
        // A touch exactly on hotspot 0 hovers only tool 0. Its indicator is scaled to 10 and the
        // other's to zero.
        Assert.Equal(new[] { (0, true) }, hovers);
        Assert.Equal(new Vector3(10, 10, 10), tools.ToolIndicators[0].transform.localScale);
        Assert.Equal(Vector3.zero, tools.ToolIndicators[1].transform.localScale);

        // Clicking while hovering switches tool 0 on and makes it the active tool, and tool 1 is
        // never switched on.
        GvrController.ClickButton = true;
        Player.Step();
        Assert.Contains((0, true), changes);
        Assert.DoesNotContain((1, true), changes);
        Assert.Equal(0, tools.CurrentActiveTool);
    }

    [Fact]
    public void LiftingTheTouchTurnsEveryHoveredToolOff() {
        // The hotspots are 0.1 apart, and the touch at 0.55 is 0.05 from each, so both tools are
        // hovered at once.
        Selector(new Vector2(0.5f, 0.5f), new Vector2(0.6f, 0.5f));
        Touch(0.55f, 0.5f);
        Player.Step();
        // Drops the hover-on events so that only those raised by lifting the touch remain,
        // expected in tool order.
        hovers.Clear();
        GvrController.IsTouching = false;
        Player.Step();
        Assert.Equal(new[] { (0, false), (1, false) }, hovers);
    }

    [Fact]
    public void SlidingToAnotherEffectWhileClickedSwitchesThePreviousOneOff() {
        var fx = Build<ToolIndicator>("Fx", t => {
            t.FxIndicators = Indicators();
            t.PadHotspots = new List<Vector2> { new Vector2(0.5f, 0.9f), new Vector2(0.9f, 0.5f) };
            t.FxStatus = new List<bool> { false, false };
            t.OnFxChange = (i, on) => changes.Add((i, on));
        });
        Touch(0.5f, 0.9f);
        GvrController.ClickButton = true;
        Player.Step();
        // Still pressed after clicking effect 0, sliding to effect 1 must switch 0 off and 1 on.
        // Releasing then switches 1 off, which gives the four events in that order.
        Touch(0.9f, 0.5f);
        Player.Step();
        Assert.Equal(new Vector3(10, 10, 10), fx.FxIndicators[1].transform.localScale);
        GvrController.ClickButton = false;
        Player.Step();
        Assert.Equal(new[] { (0, true), (0, false), (1, true), (1, false) }, changes);
    }

    // ---- symbol forming ----
    [Fact]
    public void SymbolsGatherTheElementsAndFadeThemInAndScatterThrowsThemOutAndFades() {
        var star = new GameObject("star");
        // Two points, each turned 90° about y, form the star symbol. Their world positions and
        // rotations are where elements should come to rest.
        foreach (Vector3 p in new[] { new Vector3(1, 2, 3), new Vector3(-1, 0, 5) }) {
            var point = new GameObject("point");
            point.transform.SetParent(star.transform, false);
            point.transform.localPosition = p;
            point.transform.localRotation = Quaternion.Euler(0, 90, 0);
        }
        var element = new GameObject("Element");
        // The source element is inactive, and its material is made from a null shader. Only its
        // _BaseColor is read back.
        element.SetActive(false);
        element.AddComponent<MeshRenderer>().material = new Material((Shader)null);
        var symbols = Build<SymbolController>("Symbols", s => {
            s.symbolLibrary = new List<GameObject> { star };
            s.sourceElement = element;
            s.symbolContainer = new GameObject("Container");
            // Two elements, one per point. currentColor starts transparent, and gathered elements
            // end at baseColor.
            s.numElements = 2;
            s.baseColor = Color.white;
            s.transparentColor = s.currentColor = new Color(1, 1, 1, 0);
        });
        Player.Step();
        Func<int, Color> color = i => symbols.elements[i].GetComponent<MeshRenderer>().material.GetColor("_BaseColor");

        // After 1.1 of play, element 1 stands on the second point (-1, 0, 5), turned 90° about y,
        // and is fully white.
        symbols.selectSymbol("star");
        Player.Run(1.1f);
        Assert.Equal(0f, Vector3.Distance(new Vector3(-1, 0, 5), symbols.elements[1].transform.position), 3);
        Assert.Equal(90f, symbols.elements[1].transform.eulerAngles.y, 2);
        Assert.Equal(Color.white, color(1));

        // One step after scatter, the alpha is part way down, between 0.5 and 0.99. After a
        // further 1.1 it is 0, and element 0 sits 100 units from the origin.
        symbols.scatter();
        Player.Step();
        Assert.InRange(color(0).a, 0.5f, 0.99f);
        Player.Run(1.1f);
        Assert.Equal(0f, color(0).a);
        Assert.Equal(100f, symbols.elements[0].transform.position.magnitude, 2);
    }

    // ---- the spinner and the camera helpers ----
    [Fact]
    public void SpinnerTakesTheControllersTurnAndSlowsByDrag() {
        var spinner = Build<PrototypeSpinner>("Spinner", s => { });
        Player.Step();
        // The controller turns 10° about y between steps. The first step rotates the spinner 10 ×
        // 0.25 × 0.99 = 2.475°. The next step has no further turn and adds 0.99 of that again, so
        // the total is 2.475 × 1.99 ≈ 4.925°.
        GvrController.Orientation = Quaternion.Euler(0, 10, 0);
        Player.Step();
        Assert.Equal(10f * 0.25f * 0.99f, spinner.transform.eulerAngles.y, 3);
        Player.Step();
        Assert.Equal(10f * 0.25f * 0.99f * 1.99f, spinner.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void CameraHelpersSetTheDepthModeAndFarPlane() {
        var camera = Build<Camera>("Camera", c => {
            c.gameObject.AddComponent<EnableCameraDepthInForward>();
            c.gameObject.AddComponent<CameraFarReset>().defaultFarClipPlane = 300f;
        });
        // The far plane is checked before any step, so CameraFarReset must apply the 300 during
        // activation. The depth mode is only expected after a step.
        Assert.Equal(300f, camera.farClipPlane);
        Player.Step();
        Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);
    }
}
