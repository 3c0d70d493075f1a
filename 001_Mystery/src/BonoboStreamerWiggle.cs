/*
 * Slides the object along local X as a sine of a phase that grows by wiggleSpeed per second;
 * amplitude and speed are static, so every instance shares them, and enabling or Reset recentres
 * it.
 */
using UnityEngine;

public class BonoboStreamerWiggle : MonoBehaviour {

	public static float wiggleAmplitude = 5.0f;
    public static float wiggleSpeed = 10.0f;
    private float wiggleIndex = 0f;

	// Use this for initialization
	void Start () {	}

    private void OnEnable()
    {
        transform.localPosition = Vector3.zero;
    }

    public void Reset()
    {
        transform.localPosition = Vector3.zero;
    }


	// Update is called once per frame
	void Update () {
        wiggleIndex += wiggleSpeed *Time.deltaTime;
        transform.localPosition = new Vector3( Mathf.Sin(wiggleIndex) * wiggleAmplitude, 0, 0);
	}
}
