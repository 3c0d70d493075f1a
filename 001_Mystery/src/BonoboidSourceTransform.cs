/*
 * Rotates its transform by rotationSpeed degrees on each axis every frame; while that speed is
 * zero, it eases the rotation 10% of the way back to identity each frame.
 */
using UnityEngine;

public class BonoboidSourceTransform : MonoBehaviour
{
    public Vector3 rotationSpeed = Vector3.zero;

    void Start()
    {

    }

    public void Reset()
    {
        rotationSpeed = Vector3.zero;
        transform.localScale = Vector3.one;
    }

    void Update()
    {
        transform.Rotate(rotationSpeed);

        if (rotationSpeed.magnitude == 0)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 0.1f);
        }
    }
}
