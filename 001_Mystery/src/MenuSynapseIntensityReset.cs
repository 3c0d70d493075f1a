/*
 * On wake, sets intensity on this object's MenuSynapseManager to defaultIntensity.
 */
using UnityEngine;

public class MenuSynapseIntensityReset : MonoBehaviour {
	
	public float defaultIntensity;
	
	void Awake() {
		GetComponent<MenuSynapseManager>().intensity = defaultIntensity;
	}
}
