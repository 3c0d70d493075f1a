using UnityEngine;

/// <summary>
/// Feeds each frame's controller rotation into an angular velocity that decays by drag and spins
/// this object.
/// </summary>
public class PrototypeSpinner : MonoBehaviour {

	public float impulse = 0.25f;
	public float drag = 0.99f;

	Vector3 angularVelocity = new Vector3(0.0f,0.0f,0.0f);
	Quaternion lastControllerOrientation;

	static float quaternionAngle(Quaternion q)
	{
		// Clamping keeps Acos from returning NaN when rounding pushes w past ±1. The result lies
		// in 0..2π.
		float w = Mathf.Clamp(q.w, -1.0f, 1.0f);

		return (2.0f * Mathf.Acos(w));
	}

	static Vector3 quaternionAxis(Quaternion q)
	{
		Vector3 axis = new Vector3(q.x, q.y, q.z);
		// With no rotation the axis is zero and stays zero, so no impulse is added.
		axis.Normalize();

		return (axis);
	}
    // Use this for initialization
    void Start () {

		lastControllerOrientation = GvrController.Orientation;
		
	}
	
	// Update is called once per frame
	void Update () {

		// Rotation from last frame's orientation to this frame's, in the controller's local frame.
		Quaternion differenceRotation = Quaternion.Inverse(lastControllerOrientation) * GvrController.Orientation;
		lastControllerOrientation = GvrController.Orientation;

		float angle = quaternionAngle(differenceRotation);
		Vector3 axis = quaternionAxis(differenceRotation);

		// angleVelocity = axis * angle / dt where dt = 1.0 here so we write it like this.
		Vector3 newAngularVelocity = axis * angle;

		// Steps are per frame. With drag 0.99 the velocity falls to about 37% after 100 frames
		// without input.
		angularVelocity += newAngularVelocity * impulse;

		// Add "drag" by multiplying by a fraction.
		angularVelocity *= drag;

		// Create a quaternion to represent effect of angular velocity on last state
		// of our orientation. NOW we can integrate over the dt here. Assuming that little
		// update steps are dt = 1.0
		Quaternion velocityEffect = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg, angularVelocity.normalized);
		gameObject.transform.localRotation = velocityEffect * gameObject.transform.localRotation;

    }
}
