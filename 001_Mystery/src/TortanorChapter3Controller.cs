/*
 * Runs chapter three as a single Active state. Entering it shows all five controls at once and
 * binds to model progress, and progress reaching 1.0 moves to Complete, which raises the Complete
 * event. Active_Exit drops the binding on any exit, including End. PlayEnd hides every control,
 * and the debug buttons drive channels 10 to 14.
 */
using System;
using MonsterLove.StateMachine;
using UnityEngine;

public class TortanorChapter3Controller : MonoBehaviour
{
    public TortanorModel model;
    public TortanorMainTextVModel text;
    
    private StateMachine<States> fsm;

    public enum States 
    {
        Idle,
        Active,
        End,
        Complete
    }

	public event Action Complete;

	[InspectorButton("DebugIncrementProgress")]
    public bool debugIncrementProgress;

    [InspectorButton("DebugProgressAll")]
    public bool debugProgressAll;

    private void Awake()
    {
        fsm = StateMachine<States>.Initialize(this);
   }

    public void Play()
    {
        fsm.ChangeState(States.Active);
   }
	
    private void Active_Enter()
    {
        model.controlAVisible.Value = true;
        model.controlBVisible.Value = true;
        model.controlCVisible.Value = true;
        model.controlDVisible.Value = true;
        model.controlEVisible.Value = true;
        
        model.progress.Bind(Active_ProgressChanged);
    }
    
    private void Active_ProgressChanged(float progress)
    {
        if (progress >= 1.0f)
        {
            // The handler is still bound here; leaving Active runs Active_Exit, which unbinds it.
            fsm.ChangeState(States.Complete);
        }
    }

    private void Active_Exit()
    {
        model.progress.Unbind(Active_ProgressChanged);
    }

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
    
    public void DebugIncrementProgress()
    {
        // Picks one channel for each fifth of progress, offset to 10 to 14. For example, progress
        // 0.85 sets channel 14, and at 1.0 or above nothing is set.
        if (model.progress.Value < 0.2f) 
        {
            model.SetChannel(10, 0.5f);
        }
        else if (model.progress.Value < 0.4f)
        {
            model.SetChannel(11, 0.5f);
        }
        else if (model.progress.Value < 0.6f)
        {
            model.SetChannel(12, 0.5f);
        }
        else if (model.progress.Value < 0.8f)
        {
            model.SetChannel(13, 0.5f);
        }
        else if (model.progress.Value < 1.0f)
        {
            model.SetChannel(14, 0.5f);
        } 
    }
    
    /// <summary>
    /// Sets channels 10 to 14 in one call, whatever the current progress.
    /// </summary>
    public void DebugProgressAll()
    {
        model.SetChannel(10, 0.5f);
        model.SetChannel(11, 0.5f);
        model.SetChannel(12, 0.5f);
        model.SetChannel(13, 0.5f);
        model.SetChannel(14, 0.5f);
    }
}
