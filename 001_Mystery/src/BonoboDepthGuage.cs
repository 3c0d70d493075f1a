using UnityEngine;

/// <summary>
/// Moves the gauge up in proportion to the camera group's height; a height of 200 gives 1 unit.
/// </summary>
public class BonoboDepthGuage : MonoBehaviour
{

    public GameObject cameraGroup;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.localPosition = Vector3.up * cameraGroup.transform.localPosition.y * 0.005f;
    }
}
