/*
 * Runs chapter two with one Active state. Play enters it, showing controls A to C and binding to
 * progress. Control D is revealed at 0.6 progress, and reaching 1.0 moves to Complete, which
 * raises the Complete event. The progress binding is removed in Active_Exit, so it is released
 * whichever state follows Active, Complete or End. The debug buttons drive channels 5 to 9.
 */
using System;
using MonsterLove.StateMachine;
using UnityEngine;

public class TortanorChapter2Controller : MonoBehaviour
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
        model.controlDVisible.Value = false;
        model.controlEVisible.Value = false;
        
        model.progress.Bind(Active_ProgressChanged);
    }
    
    private void Active_ProgressChanged(float progress)
    {
        // Control D appears once, when progress reaches 0.6.
        if (progress >= 0.6f && !model.controlDVisible.Value)
        {
            model.controlDVisible.Value = true;
        }

        // Both checks run on the same callback, so a jump straight to 1.0 shows D and then
        // completes.
        if (progress >= 1.0f)
        {
            // No unbind here; leaving Active triggers Active_Exit, which does it.
            fsm.ChangeState(States.Complete);
        }
    }

    /// <summary>
    /// Also runs when PlayEnd is called mid-chapter, so the handler never outlives the Active
    /// state.
    /// </summary>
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
        // Same banding as chapter one, offset to channels 5 to 9. For example, progress 0.5 sets
        // channel 7.
        if (model.progress.Value < 0.2f) 
        {
            model.SetChannel(5, 0.5f);
        }
        else if (model.progress.Value < 0.4f)
        {
            model.SetChannel(6, 0.5f);
        }
        else if (model.progress.Value < 0.6f)
        {
            model.SetChannel(7, 0.5f);
        }
        else if (model.progress.Value < 0.8f)
        {
            model.SetChannel(8, 0.5f);
        }
        else if (model.progress.Value < 1.0f)
        {
            model.SetChannel(9, 0.5f);
        } 
    }
    
    /// <summary>
    /// Sets channels 5 to 9 in one call, whatever the current progress.
    /// </summary>
    public void DebugProgressAll()
    {
        model.SetChannel(5, 0.5f);
        model.SetChannel(6, 0.5f);
        model.SetChannel(7, 0.5f);
        model.SetChannel(8, 0.5f);
        model.SetChannel(9, 0.5f);
    }
}
