using UnityEngine;

/// <summary>
/// Marks the solid tunnel object that a stage rotates; the scene holds it.
/// </summary>
public class RotateEffect : MonoBehaviour
{
}
