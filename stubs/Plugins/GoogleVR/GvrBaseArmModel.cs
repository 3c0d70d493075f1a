// Stand-in for the Google VR SDK: the base of the arm models that place the controller; the
// project names only the type.
using UnityEngine;

public abstract class GvrBaseArmModel : MonoBehaviour { }
