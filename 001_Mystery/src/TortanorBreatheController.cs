/*
 * Declares tuning fields, an ease curve for breath timing, and two state machine fields: one over
 * the top-level phases (Init, Breathing, Slower) and one over the stages of a single breath cycle,
 * next to a reference to the breathing behaviour.
 */
using MonsterLove.StateMachine;
using UnityEngine;

public class TortanorBreatheController : MonoBehaviour
{
	/// <summary>
	/// Root driver.
	/// </summary>
	public TortanorManager main;

	public int initBreathThreshold;
	public float fastThreshold;
	public float breathingEnterTimeout;
	public float slowEnterTimeout;
	public float breathDuration;
	
	public AnimationCurve breathEase;

	private TortanorBreatheBehaviour behaviour;
		
	public enum States {
		Init,
		Breathing,
		Slower
	}

	public enum Breathing {
		BInit,
		BInhale,
		BPeak,
		BExhale,
		BTrough,
		BIdle
	}



	/// <summary>
	/// The fsm.
	/// </summary>
	private StateMachine<States> fsm;
	
	/// <summary>
	/// The breathing fsm.
	/// </summary>
	private StateMachine<Breathing> breathSM;
}
