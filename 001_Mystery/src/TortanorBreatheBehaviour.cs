using System.Collections.Generic;
using MonsterLove.Data;
using MonsterLove.StateMachine;
using UnityEngine;

/// <summary>
/// Holds tuning values and state for tracking breath from altitude samples as exhale and inhale.
/// </summary>
public class TortanorBreatheBehaviour : MonoBehaviour
{
	/// <summary>
	/// Root driver.
	/// </summary>
	public TortanorManager main;
	
	/// <summary>
	/// Peak threshold.
	/// </summary>
	public float peakThreshold;
	
	/// <summary>
	/// Trough threshold.
	/// </summary>
	public float troughThreshold;
	
	/// <summary>
	/// Decay threshold.
	/// </summary>
	public float decayThreshold;
	
	/// <summary>
	/// Attack velocity scalar.
	/// </summary>
	public float velAttack;

	/// <summary>
	/// Release velocity scalar.
	/// </summary>
	public float velRelease;

	/// <summary>
	/// The velocity minimum.
	/// </summary>
	public float velMin;

	/// <summary>
	/// The velocity max.
	/// </summary>
	public float velMax;

	/// <summary>
	/// The breath sample window.
	/// </summary>
	public int breathSampleWindow;
	
	// Peak and trough altitudes.
	private float peakAltitude;
	/// <summary>
	/// Peak and trough altitudes of the current breath, compared against peakThreshold and
	/// troughThreshold.
	/// </summary>
	private float troughAltitude;
	
	/// <summary>
	/// Bindable so listeners can react when exhaling starts or stops.
	/// </summary>
	public PropertyStore<bool> isExhaling = new PropertyStore<bool>(false);

	private MoveData sample;
	private MoveData prev;

	private bool firstRun;

	/// <summary>
	/// Recent breath values, meant to be bounded by breathSampleWindow.
	/// </summary>
	private LinkedList<float> breathHistory = new LinkedList<float>();

	private int breathCount;
	
	public enum States {
		Start,
		Exhale,
		Inhale		
	}

	/// <summary>
	/// One sample of motion: altitude and its displacement, velocity and acceleration at a time.
	/// </summary>
	private struct MoveData {
		public float altitude;
		public float disp;
		public float velocity;
		public float accel;
		public float time;
	}
	
	/// <summary>
	/// The fsm.
	/// </summary>
	private StateMachine<States> fsm;
}
