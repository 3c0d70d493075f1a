/*
 * Link between two MenuSynapse nodes, placed at their midpoint. When fired, it shows its own line
 * instance, which thins and fades out over duration seconds, then goes back to Idle. The state
 * machine calls Fired_Enter, Fired_Update and Fired_Exit by name as the Fired state is entered,
 * updated and left.
 */
using UnityEngine;
using MonsterLove.StateMachine;

public class MenuSynapseEdge : MonoBehaviour {

	public GameObject linePrefab;
	public MenuSynapse nodeA, nodeB;
	public float duration;

	private LineRenderer line;

	private float fireStartTime;

	public float startWidth;

	public enum States {
		Idle,
		Fired
	}

	StateMachine<States> fsm;

	void Awake() {
		transform.position = Vector3.Lerp(nodeA.transform.position, nodeB.transform.position, 0.5f);

		if(line == null) {
			GameObject virtualLine = Instantiate(linePrefab);
			line = virtualLine.GetComponent<LineRenderer>();
		}

		fsm = StateMachine<States>.Initialize(this, States.Idle);
	}

	
	void OnDrawGizmosSelected() {
		Gizmos.DrawLine(nodeA.transform.position, nodeB.transform.position);
	}

	public void Fire() {
		fsm.ChangeState(States.Fired);
	}

	void Fired_Enter(){
		line.gameObject.SetActive(true);
		line.SetPosition(0, nodeA.transform.position);
		line.SetPosition(1, nodeB.transform.position);

		fireStartTime = Time.time;
	}

	void Fired_Update(){
		// With duration 2, one second after firing t is 0.5, so the width is startWidth / 2 and
		// alpha is 0.5. After the switch to Idle the rest of the method still runs, and Lerp
		// clamps t, giving width 0.
		float t = (Time.time - fireStartTime) / duration;
		if(t > 1f) { // fire done
			fsm.ChangeState(States.Idle);
		}

		float width = Mathf.Lerp(startWidth, 0f, t);
		line.SetWidth(width, width);
		Color c = Color.white;
		c.a = Mathf.Lerp(1f, 0f, t);
		line.SetColors(c, c);
		line.SetPosition(0, nodeA.transform.position);
		line.SetPosition(1, nodeB.transform.position);
	}

	void Fired_Exit(){
		line.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reports false before Awake has created the state machine.
	/// </summary>
	public bool IsFired { get { return fsm == null ? false : fsm.State == States.Fired; } }
}
