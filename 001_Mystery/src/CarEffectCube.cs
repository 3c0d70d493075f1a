/*
 * Drives one selectable cube. Entering a trigger named ControllerCollider disables its collider,
 * replaces its tweens with an endless one-second spin about Y, and dispatches its id through
 * collided. The other methods animate it toward selection or away, and the away animations destroy
 * the object at the end.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CarEffectCube : MonoBehaviour {

	public Action<int> collided;
	public int id;

	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter(Collision col) {
		Debug.Log ("OnCollisionEnter! : ");
	}

	private void OnTriggerEnter(Collider other) {
		Debug.Log ("collide! : " + other.name);
		if (other.name == "ControllerCollider") {
			gameObject.GetComponent<Collider> ().enabled = false;
			DOTween.Kill(transform, false);
			transform.DOLocalRotate (new Vector3 (0, transform.localRotation.eulerAngles.y + 360, 0), 1.0f, RotateMode.FastBeyond360).SetEase (Ease.Linear).SetLoops (-1);
			collided.Dispatch (id);
		}
	}

	public void AnimateSelect() {
		// Half of 0.0675, about 0.034 per axis, while the cube also slides to local x and z of 0
		// over the same 0.5 s.
		float targetScale = (0.0675f / 2.00f);
		transform.DOScale (new Vector3(targetScale, targetScale, targetScale), 0.5f);
		transform.DOLocalMoveX (0, 0.5f);
		transform.DOLocalMoveZ (0, 0.5f);
	}

	public void ScaleDownToPoint(Vector3 point) {
		transform.DOScale (new Vector3 (0, 0, 0), 0.5f);
		transform.DOMove (point, 1.0f).OnComplete (() => {
			Destroy (gameObject);
		});
	}

	public void AnimateHide() {
		transform.DOScale (new Vector3 (0, 0, 0), 0.5f).OnComplete (() => {
			Destroy (gameObject);
		});
	}

}
