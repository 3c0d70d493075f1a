using UnityEngine;

/// <summary>
/// An empty behaviour. Adding it has no effect.
/// </summary>
public class RalsalixLiquidCave : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
