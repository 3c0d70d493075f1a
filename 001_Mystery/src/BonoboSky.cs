using UnityEngine;
using DG.Tweening;

/// <summary>
/// Empty component kept as a scene marker.
/// </summary>
public class BonoboSky : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
