using UnityEngine;

/// <summary>
/// Holds a reference to the car audio library wrapper for assignment in the inspector.
/// </summary>
public class CarAudioController : MonoBehaviour {
	public Hv_horizons_car_AudioLib wrapper;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
