using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class DebugCommands : MonoBehaviour {

	public List<AudioSource>  mutingGroups;
	public bool muted = true;
    public string muteKey = "f";

	// Use this for initialization
	void Start () {
		// The mute state is applied only once, at start. Changing muted afterwards does not
		// re-apply it.
		for (int i =0; i < mutingGroups.Count; i++){
			mutingGroups[i].mute = muted;
		}
	}


	// Update is called once per frame
	void Update () {
		
	}



}
