using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class TortanorTests {
    readonly List<string> log = new List<string>();

    public TortanorTests() {
        Player.Reset();
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
    }

    static void StepUntil(System.Func<bool> done) {
        for (int i = 0; i < 600 && !done(); i++) Player.Step();
        Assert.True(done());
    }

    static float Received(MonoBehaviour patch, object parameter) => Patch.Received(Patch.Of(patch), (uint)parameter).value;

    [Fact]
    public void TheExperienceRunsFromTheIntroThroughEachChapterBackToTheGate() {
        var scene = new TortanorScene();
        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(3f);
        Assert.Equal(TortanorManager.States.Stillness, scene.manager.currentState);

        TortanorScene.PassStillness();
        scene.chapter1.DebugProgressAll();
        Player.Run(0.5f);
        TortanorScene.Click();
        TortanorScene.PassStillness();
        scene.chapter2.DebugProgressAll();
        Player.Run(0.5f);
        TortanorScene.Click();
        TortanorScene.PassStillness();
        scene.chapter3.DebugProgressAll();
        Player.Run(0.5f);
        TortanorScene.Click();

        string[] states = log.Where(l => l.StartsWith("Analytics event tortanorState")).Select(l => l.Split('=')[1].TrimEnd('}')).ToArray();
        Assert.Equal(new[] { "Stillness", "Chapter1", "PostChapter", "Stillness", "Chapter2", "PostChapter",
            "Stillness", "Chapter3", "PostChapter", "Stillness" }, states);
        Assert.True(scene.model.chapterCycleComplete.Value);
        Assert.Equal(TortanorModel.Chapters.Chapter1, scene.model.chapter.Value);
    }

    [Fact]
    public void HoldingStillOnTheTargetOpensTheChapterWithItsColoursAndSound() {
        var scene = new TortanorScene();
        TortanorScene.Point(new Vector3(5f, 0f, 1f));
        GvrController.Gyro = new Vector3(0f, 2f, 0f);
        Player.Run(5f);
        Assert.Equal("point here", scene.targetText.text);
        Assert.Equal(1f, scene.stillnessView.movement.Value);
        Assert.Equal(Color.black, scene.mesh.colors[0]);

        TortanorScene.Point(TortanorScene.TargetAt);
        Player.Run(1f);
        Assert.Equal("point and be still", scene.targetText.text);
        GvrController.Gyro = Vector3.zero;
        StepUntil(() => scene.stillnessView.movement.Value == 0f);
        Assert.True(scene.ring.material.GetFloat("_Alpha") > 0.9f);
        Assert.Equal(1f, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.To_chapter_1));

        StepUntil(() => scene.manager.currentState == TortanorManager.States.Chapter1);
        Assert.Equal(Color.red, scene.mesh.colors[0]);
        Assert.Equal(TortanorFlame.States.Out, scene.flames.flames[0].state.Value);
    }
}
