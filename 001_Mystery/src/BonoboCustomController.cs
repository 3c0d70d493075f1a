/*
 * Keeps this object attached to a tracked controller object each frame, copying its rotation and
 * adding a fixed position offset. It also switches the child illuminator between underwater and
 * pole lights according to main.cameraIsUnderwater. Hide ends the following and moves the object
 * far away instead of disabling it.
 */
using UnityEngine;

public class BonoboCustomController : MonoBehaviour
{

    public GameObject controller;
    public Vector3 offset;
    private BonoboIlluminated illuminator;
    public BonoboMain main;

    public BonoboNormalColourSettings normalColourSettings;
    private Material material;

    private bool tracking = true;

    // Start is called before the first frame update
    void Start()
    {
        Controller.HideControllerModel();
        illuminator = GetComponentInChildren<BonoboIlluminated>();
        material = GetComponentInChildren<MeshRenderer>().material;
        material.SetMatrix("_NormalColourMatrix", normalColourSettings.getMatrix());
    }

    public void Hide() {
        tracking = false;
        // Nothing sets tracking back to true, so the object stays 100000 units off along -x from
        // then on.
        transform.position += Vector3.left * 100000.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if(!tracking) { return; }
        transform.position = controller.transform.position + offset;
        transform.rotation = controller.transform.rotation;
        if(main.cameraIsUnderwater) {
            illuminator.lightSet = BonoboLights.LightSet.UNDERWATER_LIGHTS;
        }
        else {
            illuminator.lightSet = BonoboLights.LightSet.POLE_LIGHTS;
        }
    }

}
