/*
 * Runs chapter one as three acts on a MonsterLove state machine, which calls methods named
 * State_Enter when that state is entered. Play starts ActA, which shows control A and waits until
 * progress reaches 0.2 and summed channel activity exceeds 1.4. ActB then adds B and C and waits
 * for 0.6, and ActC adds D and E and waits for 1.0. Complete raises the Complete event, and
 * PlayEnd hides every control.
 */
using System;
using MonsterLove.StateMachine;
using UnityEngine;

public class TortanorChapter1Controller : MonoBehaviour
{
    public TortanorModel model;
    public TortanorMainTextVModel text;

	public event Action Complete;

	public enum States 
    {
		Idle,
		ActA,
		ActB,
        ActC,
		End,
        Complete
    }

    public float channelActivity;

    private StateMachine<States> fsm;

    private void Awake()
    {
        // Must run before Play or PlayEnd, since both change state through fsm.
        fsm = StateMachine<States>.Initialize(this);
    }

    public void Play()
    {
        fsm.ChangeState(States.ActA);
    }

    [InspectorButton("DebugIncrementProgress")]
    public bool debugIncrementProgress;

    public void DebugIncrementProgress()
    {
        // Sets one channel for each fifth of progress. For example, progress 0.3 picks channel 1,
        // and at 1.0 or above nothing is set.
        if (model.progress.Value < 0.2f) 
        {
            model.SetChannel(0, 0.5f);
        }
        else if (model.progress.Value < 0.4f)
        {
            model.SetChannel(1, 0.5f);
        }
        else if (model.progress.Value < 0.6f)
        {
            model.SetChannel(2, 0.5f);
        }
        else if (model.progress.Value < 0.8f)
        {
            model.SetChannel(3, 0.5f);
        }
        else if (model.progress.Value < 1.0f)
        {
            model.SetChannel(4, 0.5f);
        } 
    }
    
    [InspectorButton("DebugProgressAll")]
    public bool debugProgressAll;

    /// <summary>
    /// Sets channels 0 to 4 in one call, whatever the current progress.
    /// </summary>
    public void DebugProgressAll()
    {
        model.SetChannel(0, 0.5f);
        model.SetChannel(1, 0.5f);
        model.SetChannel(2, 0.5f);
        model.SetChannel(3, 0.5f);
        model.SetChannel(4, 0.5f);
    }

    // STATES

    private void ActA_Enter()
    {
        model.controlAVisible.Value = true;
        model.controlBVisible.Value = false;
        model.controlCVisible.Value = false;
        model.controlDVisible.Value = false;
        model.controlEVisible.Value = false;

        // Both subscriptions are removed in ActA_ProgressChanged once the act's exit condition
        // holds.
        model.progress.Bind(ActA_ProgressChanged);
        model.ChannelValueChanged += OnChannelActivity;
    }

    private void ActA_ProgressChanged(float progress)
    {
        // The test runs only when progress changes. If activity passes 1.4 while progress stays at
        // 0.2 or more, the act waits for the next progress change.
        if (progress >= 0.2f && channelActivity > 1.4f)
        {
             // Detach before changing state, so later channel values and progress updates no
             // longer reach this act.
             model.ChannelValueChanged -= OnChannelActivity;
            model.progress.Unbind(ActA_ProgressChanged);
            fsm.ChangeState(States.ActB); 
        }
    }

    private void OnChannelActivity(float value)
    {
        // Adds every reported channel value, so channelActivity is a running sum and not the
        // latest value.
        channelActivity += value;
    }

    /// <summary>
    /// Controls shown in earlier acts stay visible; each act only adds to the set.
    /// </summary>
    private void ActB_Enter()
    {
        model.controlBVisible.Value = true;
        model.controlCVisible.Value = true;

        model.progress.Bind(ActB_ProgressChanged);
    }

    private void ActB_ProgressChanged(float progress)
    {
        if (progress >= 0.6f)
        {
            model.progress.Unbind(ActB_ProgressChanged);
            fsm.ChangeState(States.ActC); 
        }
    }

    private void ActC_Enter()
    {
        model.controlDVisible.Value = true;
        model.controlEVisible.Value = true;

        model.progress.Bind(ActC_ProgressChanged);
    }

    private void ActC_ProgressChanged(float progress)
    {
        if (progress >= 1.0f)
        {
            model.progress.Unbind(ActC_ProgressChanged);
            fsm.ChangeState(States.Complete);
        }
    }
    
    /// <summary>
    /// Dispatch is called on the event, so any subscribed handlers are notified that all three acts
    /// are done.
    /// </summary>
    private void Complete_Enter()
    {
        Complete.Dispatch();
    }

    public void PlayEnd()
    {
        fsm.ChangeState(States.End);
    }

    private void End_Enter()
    {
        model.controlAVisible.Value = false;
        model.controlBVisible.Value = false;
        model.controlCVisible.Value = false;
        model.controlDVisible.Value = false;
        model.controlEVisible.Value = false;
    }
}
