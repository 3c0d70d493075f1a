using UnityEngine;

public class TestListener : MonoBehaviour {

	public Hv_horizons_car_AudioLib wrapper;

    public void onMessageReceived(Hv_horizons_car_AudioLib.FloatMessage message)
    {
		// Turns the main camera 10 degrees about Y each time the drum_play receiver gets value 0.
		if (message.receiverName == "drum_play") {
			if (message.value == 0) {
				Camera.main.transform.Rotate (new Vector3 (0, 10, 0));
			}
		}

    }

	// Use this for initialization
	void Start () {
		// Subscribed in Start and never removed.
		wrapper.FloatReceivedCallback += onMessageReceived;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
