/*
 * Checks the GPU boid sources one kind at a time. Each is built on an inactive object with the
 * shared BoidParams, debug particle system and shader, then woken together with the leader, and
 * its float render textures are read back to the CPU and compared. Build maps a kind name to a
 * configured source and Wake activates it with the leader and steps once. Read copies a
 * RenderTexture into floats, four per boid, and Pass reaches a private material by field name
 * through reflection. The last two tests use OutlierScene instead, to check how MultiGPUBoids
 * hands its drawn positions to a new source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class OutlierFlockTests {
    readonly BoidParams boidParams;
    readonly ParticleSystem debug;
    readonly SphericalGPUBoids leader;

    public OutlierFlockTests() {
        Player.Reset();
        boidParams = new GameObject("BoidParams").AddComponent<BoidParams>();
        // 16 boids give the 4 by 4 textures the tests expect: the square root of 16 is 4.
        boidParams.NUM_BOIDS = 16;
        boidParams.WORLD_SIZE = boidParams.SPAWN_SIZE = Vector3.one * 10;
        debug = new GameObject("Debug").AddComponent<ParticleSystem>();
        // The spherical leader is the source that the following and offset flocks read, and many
        // tests pass its textures to SetFromActive.
        leader = Flock<SphericalGPUBoids>();
        leader.sphereRadius = 5;
    }

    T Flock<T>() where T : GPUBoidsSource {
        var go = new GameObject(typeof(T).Name);
        // Inactive until every field below is set, so the source wakes fully wired.
        go.SetActive(false);
        T flock = go.AddComponent<T>();
        flock.boidParams = boidParams;
        flock.debugPSystem = debug;
        flock.childSimulations = new List<GPUBoidsSource>();
        // All three update passes use the one scene shader.
        flock.updatePositionsShader = flock.updateVelocitiesShader = flock.updateNormalsShader = OutlierScene.Shader;
        return flock;
    }

    /// <summary>
    /// The points sit at y 1 and z 2; only x varies between them.
    /// </summary>
    static Transform At(float x) {
        var t = new GameObject("Point").transform;
        t.position = new Vector3(x, 1, 2);
        return t;
    }

    GPUBoidsSource Build(string kind) {
        switch (kind) {
            case "Spherical": return leader;
            case "Curl": return Flock<CurlGPUBoids>();
            case "Grid": return Flock<GridGPUBoids>();
            case "SingleSpiral": { var f = Flock<SingleSpiralGPUBoids>(); return f; }
            case "MultiSpiral": return Flock<MultiSpiralGPUBoids>();
            // Followers read the shared leader, which is why Wake activates it along with them.
            case "Following": { var f = Flock<FollowingGPUBoids>(); f.leaderSystem = leader; return f; }
            case "SphereFollowing": { var f = Flock<SphereFollowingGPUBoids>(); f.leaderSystem = leader; return f; }
            // A path of three points, at x 0, 5 and 10.
            case "Path": { var f = Flock<PathGPUFlockingBoids>(); f.path = new List<Transform> { At(0), At(5), At(10) }; return f; }
            case "Offsetting": { var f = Flock<OffsettingGPUBoids>(); f.sourceBoids = leader; f.offsetTransforms = new List<Transform> { At(0), At(5) }; return f; }
            case "SimpleOffset": { var f = Flock<SimpleOffsetGPUBoids>(); f.sourceBoids = leader; f.offsetTransform = At(3); return f; }
            case "Animated": { var f = Flock<AnimatedGPUBoids>(); f.animationSourceObject = At(1).gameObject; f.historyLength = 2; return f; }
            // Any other name, "Formation" in the tests, builds a grid formation 4 wide, 2 high and
            // 6 deep.
            default: { var f = Flock<BonoboidsFormationGenerator>(); f.formationType = BonoboFormationType.Grid; f.size = new Vector3(4, 2, 6); return f; }
        }
    }

    /// <summary>
    /// ReadPixels copies from RenderTexture.active, so the texture is made active for the copy and
    /// cleared afterwards. The raw RGBAFloat data comes back as four floats per pixel, row by row.
    /// </summary>
    static float[] Read(RenderTexture texture) {
        var t = new Texture2D(texture.width, texture.height, TextureFormat.RGBAFloat, false);
        RenderTexture.active = texture;
        t.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        RenderTexture.active = null;
        return GPUtils.GPUtils.bytesToFloats(t.GetRawTextureData());
    }

    /// <summary>
    /// Reflection on the private field name: renaming the field breaks these tests at run time, not
    /// at compile time.
    /// </summary>
    static Material Pass(GPUBoidsSource flock, string material) =>
        (Material)typeof(GPUBoidsSource).GetField(material, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(flock);

    void Wake(GPUBoidsSource flock) {
        leader.gameObject.SetActive(true);
        flock.gameObject.SetActive(true);
        Player.Step();
    }

    [Theory]
    [InlineData("Spherical")]
    [InlineData("Curl")]
    [InlineData("Grid")]
    [InlineData("SingleSpiral")]
    [InlineData("MultiSpiral")]
    [InlineData("Following")]
    [InlineData("SphereFollowing")]
    [InlineData("Path")]
    [InlineData("Offsetting")]
    [InlineData("SimpleOffset")]
    [InlineData("Animated")]
    [InlineData("Formation")]
    public void EachFlockSourceSeedsItsFloatTexturesAndStepsEachFrame(string kind) {
        GPUBoidsSource flock = Build(kind);
        Wake(flock);

        // A 4 by 4 texture whose contents match getPositionData exactly.
        Assert.Equal(4, flock.positionTexture.width);
        Assert.Equal(flock.getPositionData(), Read(flock.positionTexture));
        RenderTexture seeded = flock.positionTexture;

        flock.UpdateSim(1f);
        // The formation keeps its positions: after the step the temporary texture holds the same
        // values as the seeded one.
        if (kind == "Formation") {
            Assert.Equal(Read(seeded), Read((RenderTexture)typeof(GPUBoidsSource).GetField("positionTextureTemp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(flock)));
        } else {
            // Other kinds swap to a second texture of the same size, and a 1 s step reaches the
            // position pass as a normalised delta time of 1.
            Assert.NotSame(seeded, flock.positionTexture);
            Assert.Equal(seeded.width, flock.positionTexture.width);
            Assert.Equal(1f, Pass(flock, "updatePositionsMaterial").GetFloat("_NormalisedDeltaTime"));
        }
    }

    [Theory]
    [InlineData("Grid", true)]
    [InlineData("Animated", true)]
    [InlineData("Spherical", false)]
    [InlineData("Curl", false)]
    [InlineData("SingleSpiral", false)]
    [InlineData("Following", false)]
    [InlineData("Offsetting", false)]
    public void HeadingsTurnFromTheLastPositionsTowardTheNext(string kind, bool movesFirst) {
        GPUBoidsSource flock = Build(kind);
        Wake(flock);
        RenderTexture before = flock.positionTexture;
        float[] start = Read(before);

        flock.UpdateSim(1f);
        Material normals = Pass(flock, "updateNormalsMaterial");
        // For Grid and Animated the normals pass turns from the pre-step texture toward the new
        // one. For the other kinds, _LastPositions is the current texture, whose contents still
        // equal the start positions, and _NextPositions is the texture that was current before the
        // step.
        Assert.Same(movesFirst ? before : flock.positionTexture, normals.GetTexture("_LastPositions"));
        Assert.Same(movesFirst ? flock.positionTexture : before, normals.GetTexture("_NextPositions"));
        if (!movesFirst) Assert.Equal(start, Read((RenderTexture)normals.GetTexture("_LastPositions")));
    }

    [Theory]
    [InlineData("Spherical")]
    [InlineData("SingleSpiral")]
    [InlineData("MultiSpiral")]
    [InlineData("Path")]
    [InlineData("Offsetting")]
    public void FlocksRemapTheirSimulatedBoidsWhenTheCountIsNotSquare(string kind) {
        // 20 is not a square number.
        boidParams.NUM_BOIDS = 20;
        GPUBoidsSource flock = Build(kind);
        Wake(flock);

        flock.SetFromActive(leader.positionTexture, leader.veloctityTexture);
        // SetFromActive must still leave the source initialised.
        Assert.True(flock.initialised);
    }

    [Fact]
    public void DebugParticlesShowEachSimulatedBoidWhenTheCountIsNotSquare() {
        // With 20 boids, only 16 of the 20 particle slots are alive after one update: 4 × 4.
        boidParams.NUM_BOIDS = 20;
        var formation = (BonoboidsFormationGenerator)Build("Formation");
        formation.DEBUG_MODE = true;
        Wake(formation);

        formation.UpdateSim(1f);
        var particles = new ParticleSystem.Particle[20];
        debug.GetParticles(particles);
        Assert.Equal(16, particles.Count(p => p.remainingLifetime > 0));
    }

    [Fact]
    public void LargeFlocksAreDrawnWithThirtyTwoBitIndices() {
        boidParams.NUM_BOIDS = 4900;
        var boids = new GameObject("Boids").AddComponent<BonoboidsGPU>();
        boids.boidParams = boidParams;
        boids.shader = OutlierScene.Shader;
        Player.Step();

        Mesh mesh = boids.GetComponent<MeshFilter>().sharedMesh;
        // 4900 boids × 14 vertices = 68,600, more than the 65,535 a 16-bit index can address, so
        // the mesh must use UInt32 indices.
        Assert.Equal(4900 * 14, mesh.vertexCount);
        Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, mesh.indexFormat);
    }

    [Fact]
    public void PathFlocksStartAlongTheirPathFacingUp() {
        var path = (PathGPUFlockingBoids)Build("Path");
        Wake(path);

        float[] positions = Read(path.positionTexture), normals = Read(path.normalsTexture);
        for (int i = 0; i < 16; i++) {
            // Boid i starts at path point i * 3 / 16 in integer division: boids 0 to 5 at point 0,
            // 6 to 10 at point 1 and 11 to 15 at point 2. Its w holds i / 16 and its normal points
            // straight up.
            Assert.Equal(path.path[i * 3 / 16].position.x, positions[i * 4]);
            Assert.Equal(i / 16f, positions[i * 4 + 3]);
            Assert.Equal(new[] { 0f, 1f, 0f }, normals.Skip(i * 4).Take(3));
        }
    }

    [Fact]
    public void PathFlocksFollowTheirPathWhereItNowIs() {
        var path = (PathGPUFlockingBoids)Build("Path");
        Wake(path);

        // Moving the last path point to x 20 after waking must reach the shaders once
        // SetFromActive runs again.
        path.path[2].position = new Vector3(20, 1, 2);
        path.SetFromActive(leader.positionTexture, leader.veloctityTexture);
        var positions = (Texture2D)Pass(path, "updatePositionsMaterial").GetTexture("_PathPositions");
        // Pixel x 2 is the third path point. The same path texture feeds the velocity pass, and
        // the normals pass gets pathNormalsTexture.
        Assert.Equal(20f, positions.GetPixel(2, 0).r);
        Assert.Same(positions, Pass(path, "updateVelocitiesMaterial").GetTexture("_PathPositions"));
        Assert.Same(path.pathNormalsTexture, Pass(path, "updateNormalsMaterial").GetTexture("_PathNormals"));
    }

    [Fact]
    public void FormationsComeOutWithinTheirSize() {
        var formation = (BonoboidsFormationGenerator)Build("Formation");
        Wake(formation);

        float[] positions = Read(formation.positionTexture);
        for (int i = 0; i < 16; i++) {
            // A size of (4, 2, 6) keeps x within ±2 and z within ±3; w is 1 for every boid.
            Assert.InRange(positions[i * 4], -2f, 2f);
            Assert.InRange(positions[i * 4 + 2], -3f, 3f);
            Assert.Equal(1f, positions[i * 4 + 3]);
        }
    }

    [Fact]
    public void AnimatedFlocksSettleOnTheirHomeGrid() {
        var animated = (AnimatedGPUBoids)Build("Animated");
        // With feathering off, after 0.1 s and one update every home position's x, y and z must
        // lie within ±1.
        animated.clusterFeather = 0f;
        Wake(animated);
        Player.Run(0.1f);

        animated.UpdateSim(1f);
        Texture home = Pass(animated, "updatePositionsMaterial").GetTexture("_homePositions");
        float[] homes = GPUtils.GPUtils.bytesToFloats(((Texture2D)home).GetRawTextureData());
        Assert.All(homes.Where((v, i) => i % 4 < 3), v => Assert.InRange(v, -1f, 1f));
    }

    [Theory]
    [InlineData(OffsettingGPUBoids.MappingMode.WorldPosition)]
    [InlineData(OffsettingGPUBoids.MappingMode.Decimation)]
    public void EachBoidIsCopiedThroughOneOfTheOffsets(OffsettingGPUBoids.MappingMode mode) {
        var offsetting = (OffsettingGPUBoids)Build("Offsetting");
        offsetting.mappingMode = mode;
        Wake(offsetting);

        float[] mapping = GPUtils.GPUtils.bytesToFloats(offsetting.offsetMappingTexture.GetRawTextureData());
        // The red channel picks the offset. With two offset transforms only 0 and 0.5 occur in
        // either mapping mode, which matches index divided by count: 0/2 and 1/2.
        float[] offsets = mapping.Where((v, i) => i % 4 == 0).Distinct().OrderBy(v => v).ToArray();
        Assert.Equal(new[] { 0f, 0.5f }, offsets);
    }

    [Fact]
    public void AnOddNumberOfPetalsIsSpreadAcrossTheSpawnArea() {
        var offsetting = (OffsettingGPUBoids)Build("Offsetting");
        // A third transform makes the petal count odd.
        offsetting.offsetTransforms.Add(At(0));
        Wake(offsetting);

        offsetting.SetFromActive(leader.positionTexture, leader.veloctityTexture);
        float[] x = offsetting.offsetTransforms.Select(t => t.position.x).ToArray();
        // The three petals end at x −20/3, 0 and 20/3, evenly spaced 20/3 apart, checked to four
        // decimal places.
        Assert.Equal(-20.0 / 3, x[0], 4);
        Assert.Equal(0.0, x[1], 4);
        Assert.Equal(20.0 / 3, x[2], 4);
    }

    [Fact]
    public void MultiSpiralBoidsTakeTheNearestFreeSlot() {
        var spiral = (MultiSpiralGPUBoids)Build("MultiSpiral");
        Wake(spiral);
        spiral.UpdateSim(1f);

        // Boid i flies above and beside slot 15 - i, out of the slots' line.
        float[] boids = new float[64];
        // Boid i sits at x = −10 + (15 − i) × 1.25, so boid 0 is at 8.75 and boid 15 at −10; all
        // sit at y and z 8.
        for (int i = 0; i < 16; i++) { boids[i * 4] = -10 + (15 - i) * 1.25f; boids[i * 4 + 1] = boids[i * 4 + 2] = 8; }
        Texture2D active = GPUtils.GPUtils.createFloatingPointTextureFromData(4, 4, boids);
        spiral.SetFromActive(active, active);
        float[] mapping = GPUtils.GPUtils.bytesToFloats(spiral.mappingTexture.GetRawTextureData());
        // Mapping red is 0.5 + x / 20: boid 0 maps to 0.9375 and boid 15 to 0.
        for (int i = 0; i < 16; i++) Assert.Equal(0.5 + boids[i * 4] / 20, mapping[i * 4], 4);
    }

    [Theory]
    [InlineData("Spherical")]
    [InlineData("SingleSpiral")]
    [InlineData("Path")]
    [InlineData("Offsetting")]
    [InlineData("Animated")]
    public void FlocksRemapFromThePositionsTheyTakeOver(string kind) {
        GPUBoidsSource flock = Build(kind);
        Wake(flock);

        // The values 0 to 63 fill the four channels of all 16 boids; after SetFromActive the
        // flock's positions must equal them exactly.
        float[] active = Enumerable.Range(0, 64).Select(i => (float)i).ToArray();
        Texture2D positions = GPUtils.GPUtils.createFloatingPointTextureFromData(4, 4, active);
        flock.SetFromActive(positions, positions);
        Assert.Equal(active, flock.getPositionData());
    }

    [Fact]
    public void TheDrawnFlockTakesOverANewSourceFromWhereTheBoidsAre() {
        // The whole scene, woken and started.
        var s = new OutlierScene().Start();
        Player.Step();
        float[] boids = Read(s.boids.positionTexture);

        // Switching source A to the rave source copies the drawn boid positions into it, enables
        // its simulation and disables the flocking one; the next step swaps its texture.
        s.boids.SetSourceA(MultiGPUBoids.SourceType.RaveSpherical);
        Assert.Same(s.rave, s.boids.sourceA);
        Assert.Equal(boids, Read(s.rave.positionTexture));
        Assert.True(s.rave.simulationEnabled);
        Assert.False(s.flocking.simulationEnabled);
        RenderTexture rave = s.rave.positionTexture;
        Player.Step();
        Assert.NotSame(rave, s.rave.positionTexture);
    }

    [Fact]
    public void TheDrawnFlockTurnsItsBoidsTowardWhereTheyNowAre() {
        var s = new OutlierScene().Start();
        RenderTexture now = s.boids.positionTexture;

        // After one step the normals pass reads the pre-step texture as _NextPositions and the new
        // current texture as _LastPositions.
        Player.Step();
        Material normals = Pass(s.boids, "updateNormalsMaterial");
        Assert.Same(now, normals.GetTexture("_NextPositions"));
        Assert.Same(s.boids.positionTexture, normals.GetTexture("_LastPositions"));
    }
}
