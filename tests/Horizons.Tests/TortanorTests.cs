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

    // Runs the intro and the first gate, to the start of chapter 1.
    static TortanorScene ChapterOne() {
        var scene = new TortanorScene();
        Player.Run(3f);
        TortanorScene.PassStillness();
        return scene;
    }

    bool[] Shown(TortanorScene scene, int chapter) =>
        Enumerable.Range(0, 5).Select(i => scene.panels[chapter - 1, i]).Where(p => p != null).Select(p => p.gameObject.activeSelf).ToArray();

    [Fact]
    public void ChapterOneRevealsItsControlsInThreeActsAndCompletesWithAllFive() {
        TortanorScene scene = ChapterOne();
        var view = scene.views[0];
        Player.Run(3.5f);
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene, 1));

        view.OnHotspot1Changed(new Vector2(0f, 0.5f));
        view.OnHotspot1Changed(new Vector2(0f, 0.1f));
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene, 1));
        view.OnHotspot1Changed(new Vector2(0f, 0.9f));
        Assert.Equal(new[] { true, true, true, false, false }, Shown(scene, 1));

        view.OnHotspot2Changed(new Vector2(0.5f, 0f));
        view.OnHotspot3Changed(new Vector2(0f, 0.5f));
        Assert.Equal(new[] { true, true, true, true, true }, Shown(scene, 1));
        view.OnHotspot4Changed(new Vector2(0.5f, 0f));
        Assert.Equal(TortanorManager.States.Chapter1, scene.manager.currentState);
        view.OnHotspot5Changed(new Vector2(0f, 0.5f));
        Player.Step();
        Assert.Equal(TortanorManager.States.PostChapter, scene.manager.currentState);
    }

    [Fact]
    public void ChaptersTwoAndThreeShowTheirControlsAndCompleteWithAllFiveChannels() {
        var scene = new TortanorScene();
        scene.manager.enabled = false;
        int completed = 0;
        scene.chapter2.Complete += () => completed++;
        scene.chapter3.Complete += () => completed++;

        scene.model.SetChapter(TortanorModel.Chapters.Chapter2);
        scene.chapter2.Play();
        Player.Run(3.5f);
        Assert.Equal(new[] { true, true, true, false }, Shown(scene, 2));
        scene.views[1].OnHotspot1Changed(Vector2.one);
        scene.views[1].OnHotspot2Changed(Vector2.one);
        scene.views[1].OnHotspot3Changed(Vector2.one);
        Assert.Equal(new[] { true, true, true, true }, Shown(scene, 2));
        scene.views[1].OnHotspot4Changed(Vector2.one);
        Assert.Equal(1, completed);

        scene.chapter2.PlayEnd();
        scene.model.SetChapter(TortanorModel.Chapters.Chapter3);
        scene.chapter3.Play();
        Player.Run(3.5f);
        Assert.Equal(new[] { true, true, true, true, true }, Shown(scene, 3));
        Assert.Equal(new[] { false, false, false, false }, Shown(scene, 2));
        scene.views[2].OnHotspot1Changed(Vector2.one);
        scene.views[2].OnHotspot2Changed(Vector2.one);
        Assert.Equal(1, completed);
        scene.views[2].OnHotspot3Changed(Vector2.one);
        Assert.Equal(2, completed);
    }

    [Fact]
    public void AFlameCarriedToAPanelFliesInAndLightsIt() {
        TortanorScene scene = ChapterOne();
        TortanorFlame flame = scene.flames.flames[0];
        TortanorTrigger trigger = scene.Trigger(1, 1);
        var states = new List<TortanorFlame.States>();
        flame.state.Bind(states.Add);

        scene.Ignite(1, 1);

        Assert.Equal(new[] { TortanorFlame.States.Out, TortanorFlame.States.Over, TortanorFlame.States.Selected,
            TortanorFlame.States.Caught, TortanorFlame.States.Consumed }, states.Distinct());
        Assert.True((flame.transform.position - trigger.transform.position).magnitude < 0.1f);
        Assert.Equal(TortanorTrigger.States.Out, trigger.state.Value);
        Assert.True(trigger.pxLit.gameObject.activeSelf);
        Assert.True(scene.model.channel0.Value > 0.8f);
        Assert.Equal(0.2f, scene.model.progress.Value);
        Assert.Equal(0f, flame.GetComponentInChildren<TrailRenderer>().time);
    }

    [Fact]
    public void DraggingALitPanelSetsItsChannelInTheModelAndThePatch() {
        TortanorScene scene = ChapterOne();
        scene.Ignite(1, 1);
        TortanorTrigger trigger = scene.Trigger(1, 1);
        Transform panel = scene.panels[0, 0].transform;

        TortanorScene.Drag(trigger, panel.position - panel.up);
        Assert.Equal(0f, scene.model.channel0.Value, 2);
        Assert.Equal(scene.model.channel0.Value, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.Control_0));
        TortanorScene.Drag(trigger, panel.position + 0.1f * panel.up);
        Assert.Equal(0.6f, scene.model.channel0.Value, 1);
        Assert.Equal(scene.model.channel0.Value, Received(scene.music, Hv_horizons_tortanor_AudioLib.Parameter.Control_0));
        Assert.Equal(0.2f, scene.model.progress.Value);
    }
}
