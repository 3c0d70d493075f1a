/*
 * Hides the controller model on Start, then each frame copies the referenced object's world
 * position and rotation onto this object.
 */
using UnityEngine;

public class TortanorCustomController : MonoBehaviour
{
    public GameObject controller;

    private void Start()
    {
        Controller.HideControllerModel();
    }

    private void Update () {
        transform.position = controller.transform.position;
        transform.rotation = controller.transform.rotation;
    }
}
