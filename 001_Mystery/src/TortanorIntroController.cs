/*
 * Plays the intro on a state machine. Play enters Init, which waits sceneEnterDelay and then moves
 * to Active. Active ends on the runes' IntroComplete event or after a 3 second timer, whichever
 * comes first. Done hides the main text and raises Complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MonsterLove.StateMachine;
using UnityEngine;

public class TortanorIntroController : MonoBehaviour
{
    public TortanorMainTextVModel mainText;
    public TortanorChapterRunes runes;

    public float sceneEnterDelay;
    public float duration;

    private Coroutine activeRoutine;

	public event Action Complete;

	public enum States
    {
        Init,
        WaitForClick,
        Active,
        Done
    }

    private StateMachine<States> fsm;

    private void Awake ()
    {
        fsm = StateMachine<States>.Initialize(this);
    }
    
    public void Play()
    {
        fsm.ChangeState(States.Init);
    }

	/// <summary>
	/// Enter methods that return IEnumerator are run as coroutines by the state machine, so the
	/// wait here does not block the frame.
	/// </summary>
	private IEnumerator Init_Enter()
	{
        yield return new WaitForSeconds(sceneEnterDelay);
        fsm.ChangeState(States.Active);
    }

    private void WaitForClick_Enter()
    {
        mainText.SetVisible(true);
        mainText.SetText("Click to start");
    }

    private void WaitForClick_Update()
    {
        if (GvrController.ClickButtonDown)
        {
            fsm.ChangeState(States.Active);
        }
    }

    private void Active_Enter()
    {
        runes.IntroComplete += OnIntroComplete;
        // A fallback timer: Done is reached after 3 s even if the runes never raise IntroComplete.
        DOVirtual.DelayedCall(3.0f, () =>
        {
            fsm.ChangeState(States.Done);
        });
    }

    private void OnIntroComplete()
    {
        runes.IntroComplete -= OnIntroComplete;
        fsm.ChangeState(States.Done);
    }

    private void Done_Enter()
    {
        mainText.SetVisible(false);
		Complete.Dispatch();
    }

}
